/*
 * Line drawing tool with a two-state cycle. While idle, MouseMove keeps both endpoints on the
 * snapped cursor. LeftButtonDown fixes the start, marks the tool active and enters DraggingLine,
 * after which MouseMove moves only the end. LeftButtonUp fixes the end, adds a LineLayer with the
 * tool's stroke settings to the layout and returns to idle; Cancel returns to idle without adding
 * one. The endpoints live in the LineTool model and are read and written through the property
 * collection Init builds over it.
 */
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;


using Velmetix.Core;
using Velmetix.Core.Undo;


namespace Cocktail.ViewModel.LayoutEditor
{
    public class LineToolViewModel : ToolViewModel
    {
        #region Constructor
        public LineToolViewModel(LayoutViewModel layout)
            : base(layout)
        {
            
        }
        #endregion

        #region Initialization
        protected override void Init()
        {
            ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F5, System.Windows.Input.ModifierKeys.None, "]");
            Name = "Line";
            Description = "Creates a line on the layout.  Keyboard Shortcut: " + ShortcutKey.DisplayString;
            Icon = System.Windows.Application.Current.Resources["LineToolPath"] as System.Windows.Media.Geometry;
            Model = new LineTool();

            // X1 to Y2 below go through this collection, so Init must have run before any mouse
            // handler.
            Properties = new PropertyCollection(Model, UndoManager.NullContext);
        }
        #endregion

        #region States
        LineToolState toolState;

        /// <summary>
        /// Raises PropertyChanged on each set so that bindings see the state change.
        /// </summary>
        public LineToolState ToolState
        {
            get => toolState;
            protected set
            {
                toolState = value;
                OnPropertyChanged("ToolState");
            }
        }
        #endregion


        protected double m_top;
        protected double m_left;
        protected double m_width;
        protected double m_height;

        protected double Y1 { get => (double)Properties["Y1"].Value; set => Properties["Y1"].Value = value; }

        protected double X1 { get => (double)Properties["X1"].Value; set => Properties["X1"].Value = value; }

        protected double X2 { get => (double)Properties["X2"].Value; set => Properties["X2"].Value = value; }

        protected double Y2 { get => (double)Properties["Y2"].Value; set => Properties["Y2"].Value = value; }

        #region LeftButtonDown
        public override void LeftButtonDown(System.Windows.Point point)
        {
            switch (ToolState)
            {
                // A press made while already in DraggingLine is ignored.
                case LineToolState.None:
                    {
                        System.Windows.Point snappedStartPoint = SnapPoint(point);
                        // Both ends start on the snapped press point, giving a zero-length line
                        // until the mouse moves.
                        X1 = snappedStartPoint.X;
                        Y1 = snappedStartPoint.Y;
                        X2 = snappedStartPoint.X;
                        Y2 = snappedStartPoint.Y;
                        IsActive = true;

                        ToolState = LineToolState.DraggingLine;
                    }
                    break;
            }
        }

        #endregion

        #region LeftButtonUp
        public override void LeftButtonUp(System.Windows.Point point)
        {
            switch (ToolState)
            {
                case LineToolState.DraggingLine:
                    {
                        // The final end is set before the layer is built, because the LineLayer
                        // constructor takes X1 to Y2.
                        System.Windows.Point snappedEndPoint = SnapPoint(point);
                        X2 = snappedEndPoint.X;
                        Y2 = snappedEndPoint.Y;
                        IsActive = false;

                        ToolState = LineToolState.None;

                        LineLayer layer = new LineLayer(X1, Y1, X2, Y2);
                        // Cast to DataLink<double>. The layer's brush is a Clone of the tool's
                        // stroke rather than the tool's own BrushHolder.
                        layer.StrokeThickness = (DataLink<double>)Model.StrokeThickness;
                        BrushHolder brushHolder = (BrushHolder)Model.Stroke.Brush.Clone();
                        layer.Stroke = brushHolder;
                        m_layout.AddLayer(layer);
                        layer = null;
                    }
                    // Collapses the end onto the start only after the layer is made, so the tool's
                    // own line is zero-length again.
                    X2 = X1;
                    Y2 = Y1;
                    break;
            }
        }

        #endregion

        #region MouseMove
        public override void MouseMove(System.Windows.Point point)
        {
            switch (ToolState)
            {
                case LineToolState.DraggingLine:
                    {
                        System.Windows.Point snappedEndPoint = SnapPoint(point);
                        X2 = snappedEndPoint.X;
                        Y2 = snappedEndPoint.Y;
                    }
                    break;
                // While idle, both endpoints follow the snapped cursor.
                default:
                    {
                        System.Windows.Point snappedEndPoint = SnapPoint(point);
                        X1 = snappedEndPoint.X;
                        Y1 = snappedEndPoint.Y;
                        X2 = snappedEndPoint.X;
                        Y2 = snappedEndPoint.Y;
                    }
                    break;
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Leaves the start where it is and collapses the end onto it; no layer is added.
        /// </summary>
        public override void Cancel()
        {
            ToolState = LineToolState.None;
            IsActive = false;
            X2 = X1;
            Y2 = Y1;
        }
        #endregion

        #region Attributes
        LineTool model;

        /// <summary>
        /// Set only in Init.
        /// </summary>
        public LineTool Model { get => model; private set => model = value; }
        #endregion

    }
}
