/*
 * A drag-to-draw rectangle tool whose Left, Top, Width and Height live in a PropertyCollection
 * around a tool model that also holds the stroke and fill. Mouse down fixes an anchor and enters
 * DraggingRectangle. Each move and the final release route the cursor through UpdateRectangle,
 * which can lock an aspect ratio while Shift is held and then normalizes the points to a top-left
 * corner and a positive size. On release a non-empty rectangle becomes a new, selected layer.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Velmetix.Core;
using Velmetix.Core.Undo;

using Cocktail.Model.Tools;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.Model.BrushModel;

namespace App.Views
{
    public class RectangleTool : ToolBase
    {
        /// <summary>
        /// Top and Left are stored only in the Properties entries of the same name, not in fields.
        /// </summary>
        protected double Top
        {
            get { return (double)Properties[nameof(Top)].Value; }
            set => Properties[nameof(Top)].Value = value;
        }
        protected double Left 
        {
            get { return (double)Properties[nameof(Left)].Value; }
            set => Properties[nameof(Left)].Value = value;
        }
        /// <summary>
        /// Width and Height are read and written through the "Width" and "Height" entries;
        /// UpdateRectangle stores them as a distance between coordinates, so it writes no negative
        /// sizes.
        /// </summary>
        protected double GetHeight()
        {
            return (double)Properties["Height"].Value;
        }
        protected void SetHeight(double value)
        {
            Properties["Height"].Value = value;
        }
        protected double GetWidth()
        {
            return (double)Properties["Width"].Value;
        }
        protected void SetWidth(double value)
        {
            Properties["Width"].Value = value;
        }
        public ToolStateType ToolState
        {
            get => toolState;
            protected set
            {
                toolState = value;
                OnPropertyChanged(nameof(ToolState));
            }
        }
    protected double LastLeft;
    protected double LastTop;
    protected double LastWidth;
    protected double LastHeight;
    /// <summary>
    /// StartPoint is the drag anchor, or the hover point between drags; EndPoint is the cursor,
    /// possibly moved by the aspect constraint.
    /// </summary>
    protected Point StartPoint, EndPoint;
    private ToolStateType toolState;
    private Cocktail.Model.Tools.RectangleTool model;
    /// <summary>
    /// Width/height and height/width of the rectangle at the moment Shift went down; both are 1 at
    /// the start of each drag.
    /// </summary>
    private double aspectRatio;
    private double invAspectRatio;
    /// <summary>
    /// Shift state at the previous update or at mouse down, used to spot the update where Shift is
    /// first pressed.
    /// </summary>
    protected bool ConstrainAspect;

    public RectangleTool(LayoutViewModel wvm) : base(wvm)
    {
    }

    protected override void Initialize()
    {
        Name = "Rectangle Tool";
        Description = "Creates a new rectangle layer.";
        Icon = Application.Current.Resources["RectangleIcon"] as System.Windows.Media.Geometry;
        
        model = new Cocktail.Model.Tools.RectangleTool();
        Properties = new PropertyCollection(model, UndoManager.NullContext);
    }
        public override void OnMouseDown(Point mp)
        {
            // A mouse down during a drag is ignored.
            if (ToolState != ToolStateType.None) return;
            IsActive = true;
            StartPoint = GetPoint(mp);
            ToolState = ToolStateType.DraggingRectangle;
            // Starting at 1 means that if Shift is already held here, ConstrainAspect is true, the
            // ratio is not recomputed while Shift stays down, and the drag stays square.
            aspectRatio = 1;
            invAspectRatio = 1;
            ConstrainAspect = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
        public override void OnMouseUp(Point p)
        {
            if (ToolState == ToolStateType.DraggingRectangle)
            {
                EndPoint = GetPoint(p);
                UpdateRectangle();
                IsActive = false;
                ToolState = ToolStateType.None;
                // A click without movement, or a purely horizontal or vertical drag, gives a zero
                // size and adds no layer.
                if (GetWidth() > 0 && GetHeight() > 0)
                {
                    BaseRectangleLayer newRect = GetNewLayerModel();
                    Layout.Layers.Add(newRect);
                    // Selects the Layout.Layers entry whose Model is the new rectangle.
                    Layout.Layers.FirstOrDefault(x => x.Model == newRect).IsSelected = true;
                    // Snap width/height back to 0.
                    SetWidth(0);
                    SetHeight(0);
                }
            }
        }

        public override void OnMouseMove(Point p)
        {
            if (ToolState == ToolStateType.DraggingRectangle)
            {
                EndPoint = GetPoint(p);
                UpdateRectangle();
                return;
            }
            // Between drags the anchor follows the cursor and is mirrored into Left and Top.
            StartPoint = GetPoint(p);
            Left = StartPoint.X;
            Top = StartPoint.Y;
        }

        public override void Reset()
        {
            ToolState = ToolStateType.None;
            IsActive = false;
        }

        public void UpdateRectangle()
        {
            //Capture if we're holding shift.
            bool holdingThisUpdate = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
            // If we're holding shift, we respect the aspect ratio.
            
            if (holdingThisUpdate)
            {
                // Only calculate the aspect ratio if we JUST pressed shift. Otherwise, it skews too much.
                if (!ConstrainAspect)
                {
                    // Shift was just pressed, so take the ratio from the current size, falling
                    // back to 1 (square) when either side is zero and a division would give no
                    // usable ratio.
                    if (GetWidth() > 0 && GetHeight() > 0)
                    {
                        aspectRatio = GetWidth() / GetHeight();
                        invAspectRatio = GetHeight() / GetWidth();
                    }
                    else
                    {
                        aspectRatio = 1;
                        invAspectRatio = 1;
                    }
                }
                // Each quadrant block compares the height the ratio demands with the actual
                // vertical drag and pulls in whichever side overshoots. With ratio 2 (inverse
                // 0.5), start (0,0) and end (300,200): 300*0.5 = 150 < 200, so EndPoint.Y becomes
                // 150, giving 300x150; with end (300,100), 150 is not below 100, so EndPoint.X
                // becomes 100*2 = 200, giving 200x100. An end point level with the start on either
                // axis matches no block and is left as is.
                double lenToUse, otherLen, oppLeg, adjLeg;
                // Dragging cursor top right.
                if (EndPoint.X > StartPoint.X && EndPoint.Y < StartPoint.Y)
                {
                    double tooLarge = StartPoint.Y - EndPoint.Y;
                    lenToUse = (EndPoint.X - StartPoint.X) * invAspectRatio;
                    otherLen = (StartPoint.Y - EndPoint.Y) * aspectRatio;
                    if (lenToUse < tooLarge) EndPoint.Y = StartPoint.Y - lenToUse;
                    else EndPoint.X = StartPoint.X + otherLen;
                }
                // Dragging cursor bottom right.
                if (EndPoint.X > StartPoint.X && EndPoint.Y > StartPoint.Y)
                {
                    double tooLarge = EndPoint.Y - StartPoint.Y;
                    lenToUse = (EndPoint.X - StartPoint.X) * invAspectRatio;
                    otherLen = (EndPoint.Y - StartPoint.Y) * aspectRatio;
                    if (lenToUse < tooLarge) EndPoint.Y = StartPoint.Y + lenToUse;
                    else EndPoint.X = StartPoint.X + otherLen;
                }
                // Dragging cursor bottom left
                if (EndPoint.X < StartPoint.X && EndPoint.Y > StartPoint.Y)
                {
                    double tooLarge = EndPoint.Y - StartPoint.Y;
                    oppLeg = (StartPoint.X - EndPoint.X) * invAspectRatio;
                    otherLen = (EndPoint.Y - StartPoint.Y) * aspectRatio;
                    if (oppLeg < tooLarge) EndPoint.Y = StartPoint.Y + oppLeg;
                    else EndPoint.X = StartPoint.X - otherLen;
                }
                // Dragging cursor top left
                if (EndPoint.X < StartPoint.X && EndPoint.Y < StartPoint.Y)
                {
                    double tooLarge = StartPoint.Y - EndPoint.Y;
                    oppLeg = (StartPoint.X - EndPoint.X) * invAspectRatio;
                    adjLeg = (StartPoint.Y - EndPoint.Y) * aspectRatio;
                    if (oppLeg < tooLarge) EndPoint.Y = StartPoint.Y - oppLeg;
                    else EndPoint.X = StartPoint.X - adjLeg;
                }
            }
            
            // Stored for the next call so the ratio is captured only on the update where Shift
            // goes from up to down.
            ConstrainAspect = holdingThisUpdate;
            // Set the PROPERTIES, not the real values. and update them.
            // Notice how despite the changes above, our "Properties" is still not the true top left.
            if (StartPoint.X < EndPoint.X)
            {
                Left = StartPoint.X;
                SetWidth(EndPoint.X - StartPoint.X);
            }
            else
            {
                Left = EndPoint.X;
                SetWidth(StartPoint.X - EndPoint.X);
            }
            if (StartPoint.Y < EndPoint.Y)
            {
                Top = StartPoint.Y;
                SetHeight(EndPoint.Y - StartPoint.Y);
            }
            else
            {
                Top = EndPoint.Y;
                SetHeight(StartPoint.Y - EndPoint.Y);

            }
        }
        /// <summary>
        /// Builds the layer from the current Properties values and the model's stroke thickness,
        /// giving it clones of the model's stroke and fill brushes instead of the brush objects
        /// themselves; a derived tool can override this to return another BaseRectangleLayer.
        /// </summary>
        protected virtual BaseRectangleLayer GetNewLayerModel()
        {
            RectangleLayer result = new RectangleLayer()
            {
                Left = Left,
                Top = Top,
                Width = GetWidth(),
                Height = GetHeight(),
                StrokeThickness = model.StrokeThickness
            };
            var clone = (BrushHolder)model.Stroke.Brush.Clone();
            result.Stroke = clone;
            clone = (BrushHolder)model.Fill.Brush.Clone();
            result.Fill = clone;
            return result;
        }
    }
}
