/*
 * Turns pointer drags on a layer's handles into new values for its Left, Top, Width, Height and
 * Rotation properties, each read and written under one looked-up key. BeginDrag records the
 * starting size, converts the aligned Left/Top into edge positions and opens an atomic undo
 * operation. Each Drag call maps the pointer into the box's unrotated frame and computes new edges
 * for the active handle, keeping the opposite side fixed on screen. WriteProperties then converts
 * those edges back to aligned values. EndDrag writes back the saved sizes for some handles and
 * closes the undo operation, so the three calls must come in that order.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Cocktail.Model.Layers;
using Velmetix.Core;

namespace App.Views;

/// <summary>A rotation and resizing manipulator for visual elements.</summary>
public sealed class BoundsDragManipulator : CanvasItemContext
{
    /// <summary>
    /// These property references must be set before a drag starts; ClearBindings nulls them again.
    /// </summary>
    private Property topProperty;

    private Property leftProperty;

    private Property widthProperty;

    private Property heightProperty;

    private Property rotationProperty;

    /// <summary>
    /// Box edges in plain left/top coordinates, not the alignment-adjusted values stored in the
    /// properties; set by BeginDrag and replaced by every resizing or moving Drag call.
    /// </summary>
    protected double left;

    protected double right;

    protected double top;

    protected double bottom;

    protected Vector offset;

    /// <summary>
    /// GetDelta result from the previous call, so a Center drag moves the box only by the increment
    /// since then.
    /// </summary>
    private Point positionChange;

    /// <summary>
    /// Width divided by height, with aspectInv its inverse; both fall back to 1 when either side is
    /// zero.
    /// </summary>
    private double aspect;

    private double aspectInv;

    /// <summary>
    /// Sizes that EndDrag writes back; a Shift-held edge drag overwrites the one for the axis it
    /// scales proportionally.
    /// </summary>
    protected double initialWidth;

    protected double initialHeight;

    /// <summary>
    /// Shift state seen at the last call, so the aspect ratio is re-captured only when Shift is
    /// newly pressed.
    /// </summary>
    protected bool keepAspect;

    public Property TopProperty
    {
        get
        {
            return topProperty;
        }
        set
        {
            topProperty = value;
        }
    }

    public Property LeftProperty
    {
        get
        {
            return leftProperty;
        }
        set
        {
            leftProperty = value;
        }
    }

    public Property WidthProperty
    {
        get
        {
            return widthProperty;
        }
        set
        {
            widthProperty = value;
        }
    }

    public Property HeightProperty
    {
        get
        {
            return heightProperty;
        }
        set
        {
            heightProperty = value;
        }
    }

    public Property RotationProperty
    {
        get
        {
            return rotationProperty;
        }
        set
        {
            rotationProperty = value;
        }
    }

    public BoundsDragManipulator(LayerEditor layer, LayoutViewModel parent) : base(layer, parent)
    {
    }

    public override void ClearBindings()
    {
        TopProperty = null;
        LeftProperty = null;
        WidthProperty = null;
        HeightProperty = null;
        RotationProperty = null;
        base.ClearBindings();
    }

    public override void BeginDrag(DraggingHandle draggingHandle, Point position, Rect viewport)
    {
        DraggingHandle = draggingHandle;
        // These may be NaN for an auto-sized layer, and EndDrag writes the saved values back as
        // they are.
        initialWidth = (double)WidthProperty[ResourceStrings.Lookup(66519147)].Value;
        initialHeight = (double)HeightProperty[ResourceStrings.Lookup(66519147)].Value;
        // Every property write from here until EndDrag belongs to one atomic undo operation.
        Layout.UndoContext.StartAtomicOperation();
        // double.Equals treats NaN as equal to NaN, unlike ==, so this test detects an unset size.
        // The element's actual size is then written, giving the geometry below real numbers.
        if (initialWidth.Equals(double.NaN))
        {
            if (Layer.Model.Visual is FrameworkElement visual)
            {
                WidthProperty[ResourceStrings.Lookup(66519147)].Value = visual.ActualWidth;
            }
        }
        if (initialHeight.Equals(double.NaN))
        {
            if (Layer.Model.Visual is FrameworkElement visual2)
            {
                HeightProperty[ResourceStrings.Lookup(66519147)].Value = visual2.ActualHeight;
            }
        }
        // These are read again because the NaN handling above may have replaced the stored values.
        double num = (double)WidthProperty[ResourceStrings.Lookup(66519147)].Value;
        double num2 = (double)HeightProperty[ResourceStrings.Lookup(66519147)].Value;
        // Converts the stored aligned offset into an edge using the layer's design size; for
        // example, a centred layer with Left 60 and width 80 gives a left edge of 20.
        left = AlignLeft((double)LeftProperty[ResourceStrings.Lookup(66519147)].Value);
        top = AlignTop((double)TopProperty[ResourceStrings.Lookup(66519147)].Value);
        right = left + num;
        bottom = top + num2;
        positionChange = GetDelta(position);
        // This guard avoids dividing by zero when the box is flat in either direction.
        if (num2 == 0.0 || num == 0.0)
        {
            aspect = 1.0;
            aspectInv = 1.0;
        }
        else
        {
            aspect = num / num2;
            aspectInv = num2 / num;
        }
        // keepAspect is seeded from Shift at the start, so Drag re-captures the ratio only if
        // Shift goes down later.
        keepAspect = (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift));
    }

    public override void EndDrag(Point position, Rect viewport)
    {
        // Returns without closing the undo operation when no handle is active.
        if (DraggingHandle == DraggingHandle.None)
        {
            return;
        }
        // A move or rotation writes both saved sizes back, so a size that was NaN (auto) before
        // the drag becomes NaN again.
        if (DraggingHandle == DraggingHandle.Center || DraggingHandle == DraggingHandle.Rotation)
        {
            WidthProperty[ResourceStrings.Lookup(66519147)].Value = initialWidth;
            HeightProperty[ResourceStrings.Lookup(66519147)].Value = initialHeight;
        }
        else if (DraggingHandle == DraggingHandle.Left || DraggingHandle == DraggingHandle.Right)
        {
            // A horizontal edge drag writes back only the height; with Shift held, Drag has
            // already set initialHeight to the proportional height.
            HeightProperty[ResourceStrings.Lookup(66519147)].Value = initialHeight;
        }
        else if (DraggingHandle == DraggingHandle.Top || DraggingHandle == DraggingHandle.Bottom)
        {
            // Corner handles fall through every branch, so the sizes they produced stay as
            // written.
            WidthProperty[ResourceStrings.Lookup(66519147)].Value = initialWidth;
        }
        DraggingHandle = DraggingHandle.None;
        // Closes the operation opened in BeginDrag.
        Layout.UndoContext.EndAtomicOperation();
    }

    public override void Drag(Point position, Rect viewport)
    {
        // The pointer is shifted into the layer's alignment frame and then rotated by minus the
        // layer's rotation around its current centre, so the code below can work with an unrotated
        // box.
        Point point = GetDelta(position);
        point = UnrotatePoint(point, viewport);
        point = UnrotatePosition(point);
        // Current size, edge position and rotation are read fresh from the properties each call,
        // because the previous call wrote them.
        double num = (double)WidthProperty[ResourceStrings.Lookup(66519147)].Value;
        double num2 = (double)HeightProperty[ResourceStrings.Lookup(66519147)].Value;
        double num3 = AlignLeft((double)LeftProperty[ResourceStrings.Lookup(66519147)].Value);
        double num4 = AlignTop((double)TopProperty[ResourceStrings.Lookup(66519147)].Value);
        double num5 = (double)RotationProperty[ResourceStrings.Lookup(66519147)].Value;
        bool flag = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        // On the call where Shift goes down, the ratio is taken from the current size rather than
        // from the size at the start of the drag.
        if (flag && !keepAspect)
        {
            aspect = num / num2;
            aspectInv = num2 / num;
        }
        keepAspect = flag;
        switch (DraggingHandle)
        {
            default:
                {
                    return;
                }
            case DraggingHandle.Left:
                {
                    // Distance of the pointer from the left edge; positive shrinks the box.
                    // Example: width 100, left 0, pointer X 20 gives width 80 and left 20.
                    double num15 = point.X - left;
                    double value = 0.0;
                    if (flag)
                    {
                        // With Shift, moving left (negative delta) adds aspectInv times the
                        // distance to the height, growing it around the unchanged vertical centre.
                        value = aspectInv * (0.0 - num15);
                    }
                    double num16 = num3 + num15;
                    double num17 = num * 0.5 + num3;
                    double num18 = num2 * 0.5 + num4;
                    double num19 = num - num15;
                    double num20 = num2 + value;
                    // Centre of the resized box before rotation; it is rotated around the old
                    // centre so that, for a rotated layer, the right edge stays put on screen.
                    Point inPoint = new Point((num19 * 0.5) + num16, num18);
                    Matrix matrix = default(Matrix);
                    matrix.Translate(0.0 - num17, 0.0 - num18);
                    matrix.Rotate(num5);
                    matrix.Translate(num17, num18);
                    Point point2 = matrix.Transform(inPoint);
                    // The edges are laid out unrotated around the rotated centre, matching how the
                    // layer stores an unrotated box plus a rotation.
                    top = point2.Y - num20 * 0.5;
                    left = point2.X - num19 * 0.5;
                    right = point2.X + num19 * 0.5;
                    bottom = point2.Y + num20 * 0.5;
                    WriteProperties();
                    // When the pointer crosses the opposite edge, the handle switches, so further
                    // motion resizes from the other side; WriteProperties has already normalised
                    // the inverted edges.
                    if (left > right)
                    {
                        DraggingHandle = DraggingHandle.Right;
                    }
                    if (flag)
                    {
                        // Saved so that EndDrag keeps the proportional height instead of writing
                        // back the starting height.
                        initialHeight = num20;
                    }
                    break;
                }
            case DraggingHandle.Right:
                {
                    // Mirrors the Left case, except that a positive delta grows the width and the
                    // left edge anchors the new centre.
                    double num9 = point.X - right;
                    double num10 = 0.0;
                    if (flag)
                    {
                        num10 = aspectInv * num9;
                    }
                    double num11 = num * 0.5 + num3;
                    double num12 = num2 * 0.5 + num4;
                    double num13 = num + num9;
                    double num14 = num2 + num10;
                    Point inPoint2 = new Point((num13 * 0.5) + num3, num12);
                    Matrix matrix2 = default(Matrix);
                    matrix2.Translate(0.0 - num11, 0.0 - num12);
                    matrix2.Rotate(num5);
                    matrix2.Translate(num11, num12);
                    Point point3 = matrix2.Transform(inPoint2);
                    top = point3.Y - num14 * 0.5;
                    left = point3.X - num13 * 0.5;
                    right = point3.X + num13 * 0.5;
                    bottom = point3.Y + num14 * 0.5;
                    WriteProperties();
                    if (left > right)
                    {
                        DraggingHandle = DraggingHandle.Left;
                    }
                    if (flag)
                    {
                        initialHeight = num14;
                    }
                    break;
                }
            case DraggingHandle.Top:
                {
                    double num39 = 0.0;
                    // Vertical counterpart of Left: a positive delta moves the top edge down, and
                    // with Shift the width changes by aspect times the distance, around the
                    // unchanged horizontal centre.
                    double num40 = point.Y - top;
                    if (flag)
                    {
                        num39 = aspect * (0.0 - num40);
                    }
                    double num41 = num * 0.5 + num3;
                    double num42 = num2 * 0.5 + num4;
                    double num43 = num4 + num40;
                    double num44 = num + num39;
                    double num45 = num2 - num40;
                    Point inPoint5 = new Point(num41, (num45 * 0.5) + num43);
                    Matrix matrix4 = default(Matrix);
                    matrix4.Translate(0.0 - num41, 0.0 - num42);
                    matrix4.Rotate(num5);
                    matrix4.Translate(num41, num42);
                    Point point6 = matrix4.Transform(inPoint5);
                    top = point6.Y - num45 * 0.5;
                    left = point6.X - num44 * 0.5;
                    right = point6.X + num44 * 0.5;
                    bottom = point6.Y + num45 * 0.5;
                    WriteProperties();
                    if (top > bottom)
                    {
                        DraggingHandle = DraggingHandle.Bottom;
                    }
                    if (flag)
                    {
                        // Saved so that EndDrag keeps the proportional width.
                        initialWidth = num44;
                    }
                    break;
                }
            case DraggingHandle.Bottom:
                {
                    double num57 = 0.0;
                    // Vertical counterpart of Right, anchored at the top edge.
                    double num58 = point.Y - bottom;
                    if (flag)
                    {
                        num57 = aspect * num58;
                    }
                    double num59 = num * 0.5 + num3;
                    double num60 = num2 * 0.5 + num4;
                    double num61 = num + num57;
                    double num62 = num2 + num58;
                    Point inPoint6 = new Point(num59, (num62 * 0.5) + num4);
                    Matrix matrix5 = default(Matrix);
                    matrix5.Translate(0.0 - num59, 0.0 - num60);
                    matrix5.Rotate(num5);
                    matrix5.Translate(num59, num60);
                    Point point7 = matrix5.Transform(inPoint6);
                    top = point7.Y - num62 * 0.5;
                    left = point7.X - num61 * 0.5;
                    right = point7.X + num61 * 0.5;
                    bottom = point7.Y + num62 * 0.5;
                    WriteProperties();
                    if (top > bottom)
                    {
                        DraggingHandle = DraggingHandle.Top;
                    }
                    if (flag)
                    {
                        initialWidth = num61;
                    }
                    break;
                }
            case DraggingHandle.TopLeft:
                {
                    // Both corner deltas are taken against the edges left by the previous call.
                    double num21 = point.X - left;
                    double num22 = point.Y - top;
                    if (flag)
                    {
                        double num23 = aspect * num22;
                        double num24 = aspectInv * num21;
                        // With Shift, each axis delta is converted to the other via the ratio, and
                        // the pair that gives the smaller height is used. Example: 200x100, dx 40,
                        // dy 10: dx implies dy 20 (height 80), dy implies dx 20 (height 90), so dy
                        // becomes 20 and the box becomes 160x80.
                        if (num2 - num24 > num2 - num22)
                        {
                            num21 = num23;
                        }
                        else
                        {
                            num22 = num24;
                        }
                    }
                    double num25 = num3 + num21;
                    double num26 = num4 + num22;
                    double num27 = num * 0.5 + num3;
                    double num28 = num2 * 0.5 + num4;
                    double num29 = num - num21;
                    double num30 = num2 - num22;
                    Point inPoint3 = new Point((num29 * 0.5) + num25, (num30 * 0.5) + num26);
                    Matrix matrix2 = default(Matrix);
                    matrix2.Translate(0.0 - num27, 0.0 - num28);
                    matrix2.Rotate(num5);
                    matrix2.Translate(num27, num28);
                    Point point3 = matrix2.Transform(inPoint3);
                    top = point3.Y - num30 * 0.5;
                    left = point3.X - num29 * 0.5;
                    right = point3.X + num29 * 0.5;
                    bottom = point3.Y + num30 * 0.5;
                    WriteProperties();
                    // Unlike the edge handles, corners switch by comparing the pointer with the
                    // new edges, and can change to the diagonal opposite when both are crossed.
                    if (point.X > right && point.Y > bottom)
                    {
                        DraggingHandle = DraggingHandle.BottomRight;
                    }
                    else if (point.X > right)
                    {
                        DraggingHandle = DraggingHandle.TopRight;
                    }
                    else if (point.Y > bottom)
                    {
                        DraggingHandle = DraggingHandle.BottomLeft;
                    }
                    break;
                }
            case DraggingHandle.TopRight:
                {
                    // With Shift, the deltas are negated before conversion because width grows
                    // with dx here while height grows as dy falls; the smaller-height choice is
                    // the same as for TopLeft.
                    double num51 = point.X - right;
                    double num52 = point.Y - top;
                    if (flag)
                    {
                        double num53 = aspect * (0.0 - num52);
                        double num54 = aspectInv * (0.0 - num51);
                        if (num2 - num54 > num2 - num52)
                        {
                            num51 = num53;
                        }
                        else
                        {
                            num52 = num54;
                        }
                    }
                    double num55 = num4 + num52;
                    double num56 = num * 0.5 + num3;
                    double num57 = num2 * 0.5 + num4;
                    double num58 = num + num51;
                    double num59 = num2 - num52;
                    Point inPoint4 = new Point((num58 * 0.5) + num3, (num59 * 0.5) + num55);
                    Matrix matrix3 = default(Matrix);
                    matrix3.Translate(0.0 - num56, 0.0 - num57);
                    matrix3.Rotate(num5);
                    matrix3.Translate(num56, num57);
                    Point point4 = matrix3.Transform(inPoint4);
                    top = point4.Y - num59 * 0.5;
                    left = point4.X - num58 * 0.5;
                    right = point4.X + num58 * 0.5;
                    bottom = point4.Y + num59 * 0.5;
                    WriteProperties();
                    // Switches to the corner on the side the pointer has crossed, testing the
                    // diagonal first.
                    if (left > point.X && point.Y > bottom)
                    {
                        DraggingHandle = DraggingHandle.BottomLeft;
                    }
                    else if (left > point.X)
                    {
                        DraggingHandle = DraggingHandle.TopLeft;
                    }
                    else if (point.Y > bottom)
                    {
                        DraggingHandle = DraggingHandle.BottomRight;
                    }
                    break;
                }
            case DraggingHandle.BottomLeft:
                {
                    // Left edge and bottom edge move; the new centre is built from the new left
                    // and the unchanged top.
                    double num45 = point.X - left;
                    double num46 = point.Y - bottom;
                    if (flag)
                    {
                        double num47 = aspect * (0.0 - num46);
                        double num48 = aspectInv * (0.0 - num45);
                        // Heights here are num2 plus the delta, since dragging the bottom down
                        // grows the box; the smaller resulting height still decides which axis
                        // leads.
                        if (num2 + num48 > num2 + num46)
                        {
                            num45 = num47;
                        }
                        else
                        {
                            num46 = num48;
                        }
                    }
                    double num49 = num3 + num45;
                    double num50 = num * 0.5 + num3;
                    double num51 = num2 * 0.5 + num4;
                    double num52 = num - num45;
                    double num53 = num2 + num46;
                    Point inPoint2 = new Point((num52 * 0.5) + num49, (num53 * 0.5) + num4);
                    Matrix matrix2 = default(Matrix);
                    matrix2.Translate(0.0 - num50, 0.0 - num51);
                    matrix2.Rotate(num5);
                    matrix2.Translate(num50, num51);
                    Point point2 = matrix2.Transform(inPoint2);
                    top = point2.Y - num53 * 0.5;
                    left = point2.X - num52 * 0.5;
                    right = point2.X + num52 * 0.5;
                    bottom = point2.Y + num53 * 0.5;
                    WriteProperties();
                    // Same switching order as the other corners: diagonal first, then one axis at
                    // a time.
                    if (point.X > right && top > point.Y)
                    {
                        DraggingHandle = DraggingHandle.TopRight;
                    }
                    else if (point.X > right)
                    {
                        DraggingHandle = DraggingHandle.BottomRight;
                    }
                    else if (top > point.Y)
                    {
                        DraggingHandle = DraggingHandle.TopLeft;
                    }
                    break;
                }
            case DraggingHandle.BottomRight:
                {
                    // Only the right and bottom edges move, so the unrotated box keeps its left
                    // and top and the centre shifts by half of each delta.
                    double num33 = point.X - right;
                    double num34 = point.Y - bottom;
                    if (flag)
                    {
                        double num35 = aspect * num34;
                        double num36 = aspectInv * num33;
                        // Picks the smaller of the dy-driven and dx-driven heights, as in the
                        // other corners.
                        if (num2 + num36 > num2 + num34)
                        {
                            num33 = num35;
                        }
                        else
                        {
                            num34 = num36;
                        }
                    }
                    double num37 = num * 0.5 + num3;
                    double num38 = num2 * 0.5 + num4;
                    double num39 = num + num33;
                    double num40 = num2 + num34;
                    Point inPoint5 = new Point((num39 * 0.5) + num3, (num40 * 0.5) + num4);
                    Matrix matrix5 = default(Matrix);
                    matrix5.Translate(0.0 - num37, 0.0 - num38);
                    matrix5.Rotate(num5);
                    matrix5.Translate(num37, num38);
                    Point point5 = matrix5.Transform(inPoint5);
                    top = point5.Y - num40 * 0.5;
                    left = point5.X - num39 * 0.5;
                    right = point5.X + num39 * 0.5;
                    bottom = point5.Y + num40 * 0.5;
                    WriteProperties();
                    // Switches handles when the pointer passes the left or top edge.
                    if (left > point.X && top > point.Y)
                    {
                        DraggingHandle = DraggingHandle.TopLeft;
                    }
                    else if (left > point.X)
                    {
                        DraggingHandle = DraggingHandle.BottomLeft;
                    }
                    else if (top > point.Y)
                    {
                        DraggingHandle = DraggingHandle.TopRight;
                    }
                    break;
                }
            case DraggingHandle.Rotation:
                {
                    // Uses the raw position, not the GetDelta result, aligned only; the angle is
                    // measured from the box centre built from the stored left/top edges.
                    Point point9 = UnrotatePoint(position, viewport);
                    double num6 = left + num * 0.5;
                    // atan2 with y flipped gives a counter-clockwise angle in degrees, with 0
                    // pointing right.
                    num5 = Math.Atan2(top + num2 * 0.5 - point9.Y, point9.X - num6) * 180.0 / Math.PI;
                    // Rebases the angle so that a pointer above the centre gives 0, to the right
                    // 90 and below 180 (clockwise on screen). The cast drops the fraction, and
                    // adding 720 keeps the operand positive, since % keeps the dividend's sign.
                    num5 = ((0 - (int)num5 - 270 + 720) % 360);
                    RotationProperty[ResourceStrings.Lookup(66519147)].Value = Rounded(num5);
                    break;
                }
            case DraggingHandle.Center:
                {
                    // Moves the box by the change since the previous call, keeping width and
                    // height unchanged.
                    Point point8 = GetDelta(position);
                    double num7 = point8.X - positionChange.X;
                    double num8 = point8.Y - positionChange.Y;
                    Point moved = new Point(left + num7, top + num8);
                    left = moved.X;
                    right = left + num;
                    top = moved.Y;
                    bottom = top + num2;
                    // Stored so that the next call adds only the new increment.
                    positionChange = point8;
                    WriteProperties();
                    break;
                }
                case DraggingHandle.None:
                    {
                        break;
                    }
            }
    }

    private void WriteProperties()
    {
        double x = left;
        double y = top;
        double num = right - left;
        double num2 = bottom - top;
        // A box whose edges have crossed is normalised here so that the width and height written
        // are positive and the origin is the smaller edge.
        if (left > right)
        {
            x = right;
            num = left - right;
        }
        if (top > bottom)
        {
            y = bottom;
            num2 = top - bottom;
        }
        // Converts edges back to aligned offsets, the inverse of the single-argument
        // AlignLeft/AlignTop; the passed size is used rather than the layer's stored one, because
        // the size is being written in the same step.
        LeftProperty[ResourceStrings.Lookup(66519147)].Value = AlignLeft(x, num);
        TopProperty[ResourceStrings.Lookup(66519147)].Value = AlignTop(y, num2);
        WidthProperty[ResourceStrings.Lookup(66519147)].Value = num;
        HeightProperty[ResourceStrings.Lookup(66519147)].Value = num2;
    }

    /// <summary>Calculates the horizontal alignment offset (left) of the visual element.</summary>
    /// <param name="left">The current left.</param>
    /// <param name="width">The current width.</param>
    /// <returns>The aligned left offset.</returns>
    private double AlignLeft(double left, double width)
    {
        // Centre and Stretch alignments anchor on the midpoint and Right on the right edge; layers
        // that are not BaseRectangleLayer, and any other alignment, keep the edge as it is.
        if (Layer.Model is BaseRectangleLayer layer)
        {
            if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Center || layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Stretch)
            {
                return left + width * 0.5;
            }
            if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Right)
            {
                return left + width;
            }
        }
        return left;
    }

    /// <summary>Calculates the vertical alignment offset (top) of the visual element.</summary>
    /// <param name="top">The current top.</param>
    /// <param name="height">The current height.</param>
    /// <returns>The aligned top offset.</returns>
    private double AlignTop(double top, double height)
    {
        if (Layer.Model is BaseRectangleLayer layer)
        {
            if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Center || layer.VerticalAlignment.DesignValue == VerticalAlignment.Stretch)
            {
                return top + height * 0.5;
            }
            if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Bottom)
            {
                return top + height;
            }
        }
        return top;
    }

    /// <summary>Calculates the horizontal alignment offset (left) of the visual element.</summary>
    /// <param name="left">The current left.</param>
    /// <returns>The aligned left offset.</returns>
    private double AlignLeft(double left)
    {
        // Inverse of the two-argument overload, using the layer's design width; for example, Right
        // alignment with stored Left 300 and width 80 gives a left edge of 220.
        if (Layer.Model is BaseRectangleLayer layer)
        {
            if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Center || layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Stretch)
            {
                return left - layer.Width.DesignValue * 0.5;
            }
            if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Right)
            {
                return left - layer.Width.DesignValue;
            }
        }
        return left;
    }

    /// <summary>Calculates the vertical alignment offset (top) of the visual element.</summary>
    /// <param name="top">The current top.</param>
    /// <returns>The aligned top offset.</returns>
    private double AlignTop(double top)
    {
        if (Layer.Model is BaseRectangleLayer layer)
        {
            if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Center || layer.VerticalAlignment.DesignValue == VerticalAlignment.Stretch)
            {
                return top - layer.Height.DesignValue * 0.5;
            }
            if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Bottom)
            {
                return top - layer.Height.DesignValue;
            }
        }
        return top;
    }

    private Point UnrotatePoint(Point inPoint, Rect viewport)
    {
        // Returns the pointer relative to the viewport point that the layer's alignment anchors
        // to: the origin, the middle or the far side, per axis. No rotation is applied here.
        double x = inPoint.X - viewport.X;
        double y = inPoint.Y - viewport.Y;
        if (Layer.Model is BaseRectangleLayer layer)
        {
            if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Center || layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Stretch)
            {
                x -= viewport.Width * 0.5;
            }
            else if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Right)
            {
                x -= viewport.Width;
            }
            if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Center || layer.VerticalAlignment.DesignValue == VerticalAlignment.Stretch)
            {
                y -= viewport.Height * 0.5;
            }
            else if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Bottom)
            {
                y -= viewport.Height;
            }
        }
        return new Point(x, y);
    }

    /// <summary>
    /// Rotates the point by minus the stored rotation around the box centre computed from the
    /// current properties, so a pointer over the rotated shape lands in its unrotated frame.
    /// </summary>
    private Point UnrotatePosition(Point point)
    {
        Matrix matrix = default(Matrix);
        double offsetX = AlignLeft((double)LeftProperty[ResourceStrings.Lookup(66519147)].Value) + (double)WidthProperty[ResourceStrings.Lookup(66519147)].Value * 0.5;
        double offsetY = AlignTop((double)TopProperty[ResourceStrings.Lookup(66519147)].Value) + (double)HeightProperty[ResourceStrings.Lookup(66519147)].Value * 0.5;
        double num = (double)RotationProperty[ResourceStrings.Lookup(66519147)].Value;
        matrix.Translate(0.0 - offsetX, 0.0 - offsetY);
        matrix.Rotate(0.0 - num);
        matrix.Translate(offsetX, offsetY);
        return matrix.Transform(point);
    }
}
