using System.Windows;
using System.Windows.Media;
using Cocktail.Model.Layers;
using Cocktail.Model.BrushModel;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Linq;

namespace App.Views
{
    /// <summary>
    /// Tool that draws lines on a canvas
    /// </summary>
    public sealed class LineTool : ToolBase
    {
        #region Fields

        private ToolPhase _toolState;

        protected double dragOriginX = 0;
        protected double dragOriginY = 0;
        protected double dragCurrentX = 0;
        protected double dragCurrentY = 0;

        private Cocktail.Model.Tools.LineTool _model;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public LineTool(LayoutViewModel project) : base(project)
        {

        }

        protected override void InitializeTool()
        {
            Name = StringTable.LineToolTitle;
            Description = StringTable.LineToolDescription;
            Icon = Application.Current.Resources[AppResources.ImageKey.LineToolImage] as Geometry;
            Model = new Cocktail.Model.Tools.LineTool();
            // The tool's properties use NullContext rather than the project's undo context. The
            // Left, Top, Right and Bottom writes made while hovering and dragging are therefore
            // kept apart from it.
            Properties = new PropertyCollection(Model, UndoManager.NullContext);
        }

        /// <summary>
        /// Gets or sets the state of the tool
        /// </summary>
        public ToolPhase ToolState
        {
            get => _toolState;
            protected set
            {
                _toolState = value;
                OnPropertyChanged(nameof(ToolState));
            }
        }

        /// <summary>
        /// Gets the start y of the line
        /// </summary>
        protected double GetStartY()
        {
            // Left and Top hold the line's start, and Right and Bottom hold its end. They are not
            // ordered, so dragging leftwards leaves Right smaller than Left.
            return (double)Properties[nameof(Model.Top)].Value;
        }

        /// <summary>
        /// Sets the start y of the line
        /// </summary>
        protected void SetStartY(double value)
        {
            Properties[nameof(Model.Top)].Value = value;
        }

        /// <summary>
        /// Gets the start x of the line
        /// </summary>
        protected double GetStartX()
        {
            return (double)Properties[nameof(Model.Left)].Value;
        }

        /// <summary>
        /// Sets the start x of the line
        /// </summary>
        protected void SetStartX(double value)
        {
            Properties[nameof(Model.Left)].Value = value;
        }

        /// <summary>
        /// Gets the end x of the line
        /// </summary>
        protected double GetEndX()
        {
            return (double)Properties[nameof(Model.Right)].Value;
        }

        /// <summary>
        /// Sets the end x of the line
        /// </summary>
        protected void SetEndX(double value)
        {
            Properties[nameof(Model.Right)].Value = value;
        }

        /// <summary>
        /// Gets the end y of the line
        /// </summary>
        protected double GetEndY()
        {
            return (double)Properties[nameof(Model.Bottom)].Value;
        }

        /// <summary>
        /// Sets the end y of the line
        /// </summary>
        protected void SetEndY(double value)
        {
            Properties[nameof(Model.Bottom)].Value = value;
        }

        /// <summary>
        /// A handler for a pointer pressed event
        /// </summary>
        /// <param name="p">the current point</param>
        public override void OnPointerPressed(Point p)
        {
            // A press only starts a line from the None phase. Start and end both take the same
            // preview point, so the line begins with zero length.
            if (ToolState == ToolPhase.None)
            {
                IsActive = true;
                Point newPoint = GetPreviewPoint(p);
                SetStartX(newPoint.X);
                SetStartY(newPoint.Y);
                SetEndX(newPoint.X);
                SetEndY(newPoint.Y);
                ToolState = ToolPhase.DraggingLine;
            }
        }

        /// <summary>
        /// A handler for a pointer released event
        /// </summary>
        /// <param name="p">the current point</param>
        public override void OnPointerReleased(Point p)
        {
            // A release outside a drag does nothing.
            if (ToolState == ToolPhase.DraggingLine)
            {
                Point newPoint = GetPreviewPoint(p);
                SetEndX(newPoint.X);
                SetEndY(newPoint.Y);
                // Release the tool back since the mouse is up.
                IsActive = false;
                ToolState = ToolPhase.None;

                // Create the new line
                LineLayer newLine = new LineLayer(GetStartX(), GetStartY(), GetEndX(), GetEndY())
                {
                    StrokeThickness = Model.StrokeThickness
                };
                // The tool's stroke is cloned for the new line instead of being assigned directly.
                BrushHolder stroke = (BrushHolder)Model.Stroke.Brush.Clone();
                newLine.Stroke = stroke;
                // Add the new line to the layers
                Project.Layers.Add(newLine);
                // Select the new line
                Project.Layers.FirstOrDefault(l => l.Model == newLine).IsSelected = true;
                
                // After the layer is added, the end is reset to 0,0, while the start keeps
                // following the pointer through OnPointerMoved.
                SetEndX(0);
                SetEndY(0);
            }
        }

        /// <summary>
        /// A handler for a pointer moved event
        /// </summary>
        /// <param name="p">the current point</param>
        public override void OnPointerMoved(Point p)
        {
            // While dragging, only the end follows the pointer, and the start stays at the press
            // point.
            if (ToolState == ToolPhase.DraggingLine)
            {
                Point newPoint = GetPreviewPoint(p);
                SetEndX(newPoint.X);
                SetEndY(newPoint.Y);
                return;
            }

            // Outside a drag, moving the pointer moves the start, which previews where the next
            // line will begin.
            Point startPoint = GetPreviewPoint(p);
            SetStartX(startPoint.X);
            SetStartY(startPoint.Y);
        }

        /// <summary>
        /// Releases control of mousing events
        /// </summary>
        public override void Reset()
        {
            // Reset drops a drag in progress without creating a layer and leaves the start and end
            // values as they are.
            ToolState = ToolPhase.None;

            IsActive = false;
        }

        /// <summary>
        /// Gets the model of the tool
        /// </summary>
        public Cocktail.Model.Tools.LineTool Model
        {
            get { return _model; }
            private set { _model = value; }
        }
    }
}
