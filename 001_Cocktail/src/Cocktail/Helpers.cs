/*
 * Static helpers for editing a tree of layer view models: converting primitives to shapes,
 * deleting, moving, duplicating, ungrouping, merging, splitting, exploding groups, cropping a
 * group to its children, and placing added or pasted layers in a group's coordinate space. Edits
 * work on the parent's collection (the layout's Layers or a parent layer's ChildLayers), which
 * accepts Layer models and is searched afterwards for the view model whose Model matches so it can
 * be selected. Multi-step edits sit between UndoContext.StartAtomicOperation and
 * EndAtomicOperation so they undo as one step, and selection is set only after the operation ends.
 * Coordinates are mapped between layers by finding WPF visual elements whose Tag is
 * "CocktailVisualObject" and calling TransformToVisual between them. Most failures are logged
 * through Globals.Instance.Log and return before anything is changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Cocktail;
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Utility;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core;

/// <summary>
/// Task context helper methods that are shared between multiple view models.
/// </summary>
internal static partial class LayerOperations
{
    /// <summary>
    /// True only for a layer sitting directly in a layout whose model is a rectangle, polygon, star
    /// or ellipse. A matching layer nested inside a group gives false, and so does a null layer.
    /// </summary>
    public static bool CanConvertToShape(LayerViewModel layer)
    {
        // The parent test runs first, so a null or nested layer never reaches the model type
        // check.
        bool result = layer is not null && layer.Parent is LayoutViewModel;
        if (result)
        {
            Layer model = layer.Model;
            result = model is RectangleLayer or PolygonLayer or StarLayer or EllipseLayer;
        }

        return result;
    }

    /// <summary>
    /// Replaces a top-level primitive with an equivalent ShapeLayer at the same position in the
    /// layout, then selects the new layer. A null layer or one whose parent is not a layout is
    /// ignored.
    /// </summary>
    public static void ConvertToShape(LayerViewModel layer)
    {
        if (layer is null || layer.Parent is not LayoutViewModel layout)
        {
            return;
        }

        try
        {
            // Null comes back when the layer has no visual, no rendered shape, no tagged container
            // or empty geometry; the layout is then left as it was.
            ShapeLayer shape = ConvertToShapeLayer(layer);
            if (shape is null)
            {
                Globals.Instance.Log.Error("Layer '" + layer.Model.Name + "' could not be converted to a shape layer.");
                return;
            }

            Layer original = layer.Model;
            // Inserting before removing keeps the position: with the original at index 2, the
            // shape goes in at 2, the original moves to 3 and is then removed, leaving the shape
            // at 2. The atomic operation makes the swap one undo step.
            int index = layout.Layers.IndexOf(original);
            layout.UndoContext.StartAtomicOperation();
            layout.Layers.Insert(index, shape);
            layout.Layers.Remove(original);
            layout.UndoContext.EndAtomicOperation();
            // The collection is searched after the edits because the view model for the new shape
            // only exists once the model is in Layers.
            LayerViewModel converted = layout.Layers.FirstOrDefault(item => item.Model == shape);
            if (converted is not null)
            {
                converted.IsSelected = true;
            }
        }
        catch (Exception ex)
        {
            // Any exception during conversion or the swap is logged with the layer name instead of
            // being passed to the caller.
            Globals.Instance.Log.Error("Layer '" + layer.Model.Name + "' could not be converted to a shape layer because of an error.", ex);
        }
    }

    /// <summary>
    /// Removes a layer from its layout or parent layer and moves the selection to a neighbour. A
    /// null layer, or a parent of any other type, does nothing. No atomic operation is opened here.
    /// </summary>
    public static void DeleteLayer(LayerViewModel layer)
    {
        if (layer is null)
        {
            return;
        }

        if (layer.Parent is LayoutViewModel layout)
        {
            int index = layout.Layers.IndexOf(layer.Model);
            // The removed item's selection flag is cleared before it leaves the collection.
            layout.Layers[index].IsSelected = false;
            layout.Layers.Remove(layer.Model);
            int count = layout.Layers.Count;
            // The index is clamped to the new last item: deleting index 4 of 5 layers leaves 4, so
            // index 4 becomes 3 and the previous layer is selected. Deleting index 1 of 5 keeps
            // index 1, which is now the layer that followed.
            index = index < count ? index : count - 1;
            if (index >= 0)
            {
                layout.Layers[index].IsSelected = true;
            }
            else
            {
                // Deleting the only layer leaves count 0 and index -1, so the layout itself takes
                // the selection.
                layout.IsSelected = true;
            }
        }
        else if (layer.Parent is LayerViewModel parent)
        {
            int childIndex = parent.ChildLayers.IndexOf(layer.Model);
            parent.ChildLayers[childIndex].IsSelected = false;
            parent.ChildLayers.Remove(layer.Model);
            int childCount = parent.ChildLayers.Count;
            // Same clamp as for the layout: deleting the last of three children selects the new
            // last child, and deleting the only child selects the parent.
            childIndex = childIndex < childCount ? childIndex : childCount - 1;
            if (childIndex >= 0)
            {
                parent.ChildLayers[childIndex].IsSelected = true;
            }
            else
            {
                parent.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// Shifts a layer by the given deltas through its view model properties, as one undo step. The
    /// branch is picked by the model type; a model matching none of the cases is not moved, though
    /// the atomic operation is still opened and closed.
    /// </summary>
    public static void MoveLayer(LayerViewModel layer, double deltaX, double deltaY)
    {
        if (layer is null)
        {
            return;
        }

        layer.UndoContext.StartAtomicOperation();
        switch (layer.Model)
        {
            // A line has no single position, so both endpoints are shifted by the same amounts.
            case LineLayer:
                OffsetProperty(layer, "X1", deltaX);
                OffsetProperty(layer, "Y1", deltaY);
                OffsetProperty(layer, "X2", deltaX);
                OffsetProperty(layer, "Y2", deltaY);
                break;

            case ShapeLayer:
                // Shape points are moved through the point view models; a shape model whose view
                // model is not a ShapeLayerViewModel is left in place.
                if (layer is ShapeLayerViewModel shapeViewModel)
                {
                    foreach (PointViewModel point in shapeViewModel.Points)
                    {
                        // Only anchors move: In and Out handles are stored relative to their
                        // anchor, so they follow it without change.
                        point.Properties["X"].Value = (double)point.Properties["X"].Value + deltaX;
                        point.Properties["Y"].Value = (double)point.Properties["Y"].Value + deltaY;
                    }
                }

                break;

            // Rectangle-style layers are placed by their top-left corner, so only Left and Top
            // change; size stays.
            case BaseRectangleLayer:
                OffsetProperty(layer, "Left", deltaX);
                OffsetProperty(layer, "Top", deltaY);
                break;
        }

        layer.UndoContext.EndAtomicOperation();
    }

    /// <summary>
    /// Adds delta to the "DesignValue" entry of the named property group, for example Left 20 with
    /// delta -5 becomes 15. The value is cast to double, so the property must hold a boxed double.
    /// </summary>
    private static void OffsetProperty(LayerViewModel layer, string name, double delta)
    {
        Property property = layer.Properties[name]["DesignValue"];
        property.Value = (double)property.Value + delta;
    }

    /// <summary>
    /// メニュー ハンドラー コマンド.複製実行する
    /// </summary>
    /// <param name="layer"></param>
    public static void DuplicateLayer(LayerViewModel layer)
    {
        // Copies the layer through the clipboard serializer, offsets the copy, inserts it just
        // after the original and selects it.
        if (layer is null)
        {
            return;
        }

        // クローンを作る
        string data = Globals.Instance.Clipboard.SerializeData(layer);
        // Serializing and deserializing yields a separate model, so edits to the copy do not touch
        // the original.
        object clone = Globals.Instance.Clipboard.DeserializeCopy(data, ClipboardType.CocktailLayer, true);

        Layer copy = clone as Layer;
        // Anything other than a Layer from deserialization ends the duplicate without changes.
        if (copy is null)
        {
            return;
        }

        // The copy is shifted 10 units right and down on the model itself, before it joins the
        // tree, so it does not land exactly on top of the original.
        OffsetLayer(copy, 10, 10);
        LayerViewModel inserted = null;

        // 複製したレイヤを挿入する

        layer.UndoContext.StartAtomicOperation();
        if (layer.Parent is LayoutViewModel layout)
        {
            int index = layout.Layers.IndexOf(layer.Model);
            // index + 1 places the copy directly after the original: an original at 3 gives the
            // copy index 4.
            layout.Layers.Insert(index + 1, copy);
            inserted = layout.Layers.FirstOrDefault(item => item.Model == copy);
        }
        else if (layer.Parent is LayerViewModel parent)
        {
            int childIndex = parent.ChildLayers.IndexOf(layer.Model);
            parent.ChildLayers.Insert(childIndex + 1, copy);
            // Inside a group the same rule applies to the parent's ChildLayers.
            inserted = parent.ChildLayers.FirstOrDefault(item => item.Model == copy);
        }

        layer.UndoContext.EndAtomicOperation();
        if (inserted is not null)
        {
            // 重要：これを最後に行わないと、レイヤを入れていないレイアウト側が選択されてしまう
            inserted.IsSelected = true;
        }
    }

    /// <summary>
    /// <see cref="DuplicateLayer"/>のヘルパー。
    /// </summary>
    /// <param name="layer"></param>
    private static void OffsetLayer(Layer layer, double deltaX, double deltaY)
    {
        // Works on a model that has no view model yet, so it writes DesignValue and point
        // coordinates directly instead of going through Properties as MoveLayer does. Types
        // matching no case are left unmoved.
        switch (layer)
        {
            case LineLayer line:
                line.X1.DesignValue += deltaX;
                line.Y1.DesignValue += deltaY;
                line.X2.DesignValue += deltaX;
                line.Y2.DesignValue += deltaY;
                break;

            case ShapeLayer shape:
                // AllPoints is walked so every anchor in the shape moves; handles are relative to
                // their anchors and need no change.
                foreach (ShapePoint point in shape.AllPoints)
                {
                    point.X = point.X + deltaX;
                    point.Y = point.Y + deltaY;
                }

                break;

            case BaseRectangleLayer rectangle:
                rectangle.Left.DesignValue += deltaX;
                rectangle.Top.DesignValue += deltaY;
                break;
        }
    }

    /// <summary>
    /// Whether the specified layer can be ungrouped.
    /// </summary>
    /// <param name="layer"></param>
    /// <returns></returns>
    public static bool CanUngroup(LayerViewModel layer)
    {
        // This checks the layer's parent, not the layer: a child of a group can be ungrouped, the
        // group itself cannot.
        return layer is not null && layer.Parent is BaseGroupLayerViewModel;
    }

    public static bool HasChildLayers(LayerViewModel layer)
    {
        // False for non-group layers and for groups without children.
        return layer is BaseGroupLayerViewModel group && group.ChildLayers.Count > 0;
    }

    /// <summary>
    /// Moves a layer out of its group layer into the parent of the group.
    /// </summary>
    /// <param name="layer"></param>
    public static void UngroupLayer(LayerViewModel layer)
    {
        // Lifts one child out of its group into the group's parent, keeping where it appears on
        // screen, and selects it. A null layer or a parent that is not a group is ignored.
        if (layer is null || layer.Parent is not BaseGroupLayerViewModel group)
        {
            return;
        }

        // Both the group's and the layer's tagged containers are needed to build the transform
        // between them; if either is missing the error is logged and nothing moves.
        if (FindTaggedAncestor(group.Model.Visual, "CocktailVisualObject") is not FrameworkElement groupElement ||
            FindTaggedAncestor(layer.Model.Visual, "CocktailVisualObject") is not FrameworkElement layerElement || layer.Model.Visual is null)
        {
            Globals.Instance.Log.Error("The operation could not be completed because a visual object could not be located for the '" + layer.Model.Name + "' layer.");
            return;
        }

        // Gets the difference between the coordinate system of the group and the coordinate system of the target
        // which we will use to apply our relative move.
        double rotation = (double)group.Properties["Rotation"]["DesignValue"].Value;
        GeneralTransform transform = layerElement.TransformToVisual(groupElement);
        LayerPlacement placement = CalculatePlacement(layer, transform, groupElement, rotation);

        LayerViewModel moved = null;

        layer.UndoContext.StartAtomicOperation();
        if (group.Parent is LayoutViewModel layout)
        {
            // parent layout layers, does not have a parent
            // so we can move up the list between us as a sibling
            int index = layout.Layers.IndexOf(group.Model);
            // The layer leaves the group and goes in right after the group: a group at index 2
            // puts the layer at 3.
            group.ChildLayers.Remove(placement.Layer);
            layout.Layers.Insert(index + 1, placement.Layer);
            moved = layout.Layers.FirstOrDefault(item => item.Model == placement.Layer);
        }
        else if (group.Parent is LayerViewModel parent)
        {
            int childIndex = parent.ChildLayers.IndexOf(group.Model);
            group.ChildLayers.Remove(placement.Layer);
            parent.ChildLayers.Insert(childIndex + 1, placement.Layer);
            moved = parent.ChildLayers.FirstOrDefault(item => item.Model == placement.Layer);
        }
        else
        {
            // A group whose parent is neither a layout nor a layer cannot take the layer out, so
            // the atomic operation is closed with nothing changed.
            layer.UndoContext.EndAtomicOperation();
            return;
        }

        // Placement is applied after the move, inside the same atomic operation, so the move and
        // the new coordinates undo together.
        ApplyPlacement(moved, placement);
        layer.UndoContext.EndAtomicOperation();

        if (moved is not null)
        {
            moved.IsSelected = true;
        }
    }

    /// <summary>
    /// Whether the shape child layers of the specified group can be merged.
    /// </summary>
    /// <param name="layer"></param>
    /// <returns></returns>
    public static bool CanMergeShapes(LayerViewModel layer)
    {
        // Needs at least two ShapeLayer children; other child types are not counted.
        return layer is BaseGroupLayerViewModel group && group.ChildLayers.Count(child => child.Model is ShapeLayer) >= 2;
    }

    /// <summary>
    /// Merges the shape child layers of the specified group into a single shape layer.
    /// </summary>
    /// <param name="layer"></param>
    public static void MergeShapes(LayerViewModel layer)
    {
        // Combines the group's shape children into one ShapeLayer at the first shape's position
        // and selects it. Non-shape children stay where they are.
        if (layer is not BaseGroupLayerViewModel group)
        {
            return;
        }

        // The list keeps the children's order, so shapes[0] is the topmost shape in the
        // collection.
        List<LayerViewModel> shapes = group.ChildLayers.Where(child => child.Model is ShapeLayer).ToList();
        if (shapes.Count < 2)
        {
            return;
        }

        // The first shape's tagged container is the shared space for every point; a missing
        // container or any shape without a visual stops the merge before any change.
        if (FindTaggedAncestor(shapes[0].Model.Visual, "CocktailVisualObject") is not FrameworkElement target ||
            shapes.Any(child => child.Model.Visual is null))
        {
            Globals.Instance.Log.Error("Merge Layers could not complete because a visual object could not be located for one or more layers.");
            return;
        }

        // With EvenOdd, regions covered by two overlapping subpaths are left unfilled instead of
        // being filled twice.
        var merged = new ShapeLayer
        {
            FillRule = FillRule.EvenOdd,
        };
        // Clears whatever subpaths a new ShapeLayer starts with, so it holds only the copied ones.
        merged.SubPaths.Clear();
        foreach (LayerViewModel shape in shapes)
        {
            // Each shape gets its own transform from its visual into the first shape's container,
            // so shapes with different positions or transforms end up in one space.
            GeneralTransform transform = shape.Model.Visual.TransformToVisual(target);
            foreach (ShapeSubPath subPath in ((ShapeLayer)shape.Model).SubPaths)
            {
                var copy = new ShapeSubPath
                {
                    IsClosed = subPath.IsClosed,
                };
                foreach (ShapePoint point in subPath.Points)
                {
                    // Handles are relative, so they are made absolute, transformed, then made
                    // relative again. With a scale of 2, anchor (10,0) with OutX 5 gives absolute
                    // handle (15,0), which maps to (30,0) against anchor (20,0), so the new OutX
                    // is 10.
                    Point anchor = transform.Transform(new Point(point.X, point.Y));
                    Point inHandle = transform.Transform(new Point(point.X + point.InX, point.Y + point.InY));
                    Point outHandle = transform.Transform(new Point(point.X + point.OutX, point.Y + point.OutY));
                    copy.Points.Add(new ShapePoint
                    {
                        X = anchor.X,
                        Y = anchor.Y,
                        InX = inHandle.X - anchor.X,
                        InY = inHandle.Y - anchor.Y,
                        OutX = outHandle.X - anchor.X,
                        OutY = outHandle.Y - anchor.Y,
                        Smooth = point.Smooth,
                    });
                }

                merged.SubPaths.Add(copy);
            }
        }

        // Fill, stroke and thickness come from the first shape only; the other shapes' styling is
        // not kept.
        ShapeLayer first = (ShapeLayer)shapes[0].Model;
        merged.Fill = first.Fill.DesignValue.Copy();
        merged.Stroke = first.Stroke.DesignValue.Copy();
        merged.StrokeThickness = first.StrokeThickness.DesignValue;
        // The index is read before any removal, since removing shapes shifts the positions.
        int index = group.ChildLayers.IndexOf(shapes[0].Model);
        layer.UndoContext.StartAtomicOperation();
        foreach (LayerViewModel shape in shapes)
        {
            group.ChildLayers.Remove(shape.Model);
        }

        // The index is clamped into the collection's current range: with shapes at 1 and 3 of four
        // children, index 1 is kept after two removals leave two children, and Max keeps a -1 from
        // becoming negative.
        group.ChildLayers.Insert(Math.Min(Math.Max(index, 0), group.ChildLayers.Count), merged);
        layer.UndoContext.EndAtomicOperation();

        LayerViewModel selected = group.ChildLayers.FirstOrDefault(child => child.Model == merged);
        if (selected is not null)
        {
            selected.IsSelected = true;
        }
    }

    /// <summary>
    /// 指定したサブパスを分離できるかどうか。
    /// </summary>
    /// <param name="layer"></param>
    /// <returns></returns>
    public static bool CanSplitSubPaths(LayerViewModel layer)
    {
        // Only a shape with two or more subpaths can be split; one subpath would give the same
        // shape back.
        return layer is ShapeLayerViewModel shapeViewModel &&
               shapeViewModel.Model is ShapeLayer shape &&
               shape.SubPaths.Count > 1;
    }

    /// <summary>
    /// 指定したサブパスを分離する
    /// </summary>
    /// <param name="layer"></param>
    public static void SplitSubPaths(LayerViewModel layer)
    {
        // Replaces a multi-subpath shape with one ShapeLayer per subpath, in the same place and
        // order, and selects the first part.
        if (layer is not ShapeLayerViewModel shapeViewModel ||
            shapeViewModel.Model is not ShapeLayer shape ||
            shape.SubPaths.Count <= 1)
        {
            return;
        }

        var parts = new List<ShapeLayer>();
        foreach (ShapeSubPath subPath in shape.SubPaths)
        {
            // Each part carries the source's fill rule and rotation so it looks the same as before
            // in its own layer.
            var part = new ShapeLayer
            {
                FillRule = shape.FillRule,
                Rotation = shape.Rotation.DesignValue,
            };
            part.SubPaths.Clear();

            var copy = new ShapeSubPath
            {
                IsClosed = subPath.IsClosed,
            };
            // Points are copied field by field, so the parts share no point objects with the
            // source shape.
            foreach (ShapePoint point in subPath.Points)
            {
                copy.Points.Add(new ShapePoint
                {
                    X = point.X,
                    Y = point.Y,
                    InX = point.InX,
                    InY = point.InY,
                    OutX = point.OutX,
                    OutY = point.OutY,
                    Smooth = point.Smooth,
                });
            }

            part.SubPaths.Add(copy);
            // Fill and stroke are copied per part, so restyling one part leaves the others alone;
            // the layer name is not carried over.
            part.Fill = shape.Fill.DesignValue.Copy();
            part.Stroke = shape.Stroke.DesignValue.Copy();
            part.StrokeThickness = shape.StrokeThickness.DesignValue;
            parts.Add(part);
        }

        LayerViewModel firstPart = null;
        layer.UndoContext.StartAtomicOperation();
        switch (shapeViewModel.Parent)
        {
            case LayoutViewModel layout:
                {
                    // Parts take the original's index in subpath order: a shape at 2 with three
                    // subpaths gives parts at 2, 3 and 4.
                    int index = layout.Layers.IndexOf(shape);
                    layout.Layers.Remove(shape);
                    for (int i = 0; i < parts.Count; i++)
                    {
                        layout.Layers.Insert(index + i, parts[i]);
                    }

                    firstPart = layout.Layers.FirstOrDefault(item => item.Model == parts[0]);
                    break;
                }

            case LayerViewModel parent:
                {
                    int childIndex = parent.ChildLayers.IndexOf(shape);
                    parent.ChildLayers.Remove(shape);
                    for (int i = 0; i < parts.Count; i++)
                    {
                        parent.ChildLayers.Insert(childIndex + i, parts[i]);
                    }

                    firstPart = parent.ChildLayers.FirstOrDefault(item => item.Model == parts[0]);
                    break;
                }

            // For a parent of any other type, the atomic operation is closed and the shape is left
            // whole.
            default:
                layer.UndoContext.EndAtomicOperation();
                return;
        }

        layer.UndoContext.EndAtomicOperation();

        if (firstPart is not null)
        {
            firstPart.IsSelected = true;
        }
    }

    /// <summary>
    /// Moves all child layers of the specified group into the parent of the group and removes the group.
    /// </summary>
    /// <param name="layer"></param>
    public static void ExplodeGroup(LayerViewModel layer)
    {
        // Moves every child of a group into the group's parent at the group's position, keeps
        // their on-screen placement, removes the group and selects the first moved child. An empty
        // group is left as is.
        if (layer is not BaseGroupLayerViewModel group || group.ChildLayers.Count == 0)
        {
            return;
        }

        // Assume that they all use the same fixed coordinate space and pull the first one.
        FrameworkElement firstVisual = group.ChildLayers.FirstOrDefault()?.Model.Visual;

        // The first child's container stands for all children, and the group's container is the
        // source space; if either is missing the error is logged.
        if (FindTaggedAncestor(group.Model.Visual, "CocktailVisualObject") is not FrameworkElement groupElement ||
            FindTaggedAncestor(firstVisual, "CocktailVisualObject") is not FrameworkElement childElement)
        {
            Globals.Instance.Log.Error("The operation could not be completed because a visual object could not be located for the '" + group.Model.Name + "' layer.");
            return;
        }

        double rotation = (double)group.Properties["Rotation"]["DesignValue"].Value;
        // One transform is built from the first child's container and reused for every child.
        GeneralTransform transform = childElement.TransformToVisual(groupElement);

        var placements = new List<LayerPlacement>();
        foreach (LayerViewModel child in group.ChildLayers)
        {
            // Placements are all computed before the atomic operation starts, so a child without a
            // visual stops the explode with no change made.
            if (child.Model.Visual is null)
            {
                Globals.Instance.Log.Error("The operation could not be completed because a visual object could not be located for the '" + group.Model.Name + "' layer's child '" + child.Model.Name + "'.");
                return;
            }

            placements.Add(CalculatePlacement(child, transform, groupElement, rotation));
        }

        var moved = new List<LayerViewModel>();
        layer.UndoContext.StartAtomicOperation();
        if (group.Parent is LayoutViewModel layout)
        {
            int index = layout.Layers.IndexOf(group.Model);
            int offset = 0;
            foreach (LayerPlacement placement in placements)
            {
                group.ChildLayers.Remove(placement.Layer);
                // index + offset keeps the children in order at the group's slot: a group at 3
                // with children A and B puts A at 3 and B at 4, pushing the group to 5 before it
                // is removed.
                layout.Layers.Insert(index + offset, placement.Layer);
                LayerViewModel item = layout.Layers.FirstOrDefault(candidate => candidate.Model == placement.Layer);
                ApplyPlacement(item, placement);
                if (item is not null)
                {
                    moved.Add(item);
                }

                offset++;
            }

            // The group is removed only after all children have left it.
            layout.Layers.Remove(group.Model);
        }
        else if (group.Parent is LayerViewModel parent)
        {
            int childIndex = parent.ChildLayers.IndexOf(group.Model);
            int childOffset = 0;
            foreach (LayerPlacement placement in placements)
            {
                group.ChildLayers.Remove(placement.Layer);
                parent.ChildLayers.Insert(childIndex + childOffset, placement.Layer);
                LayerViewModel childItem = parent.ChildLayers.FirstOrDefault(candidate => candidate.Model == placement.Layer);
                ApplyPlacement(childItem, placement);
                if (childItem is not null)
                {
                    moved.Add(childItem);
                }

                childOffset++;
            }

            parent.ChildLayers.Remove(group.Model);
        }
        else
        {
            layer.UndoContext.EndAtomicOperation();
            return;
        }

        layer.UndoContext.EndAtomicOperation();
        if (moved.Count > 0)
        {
            // The first child, now in the group's old slot, takes the selection.
            moved[0].IsSelected = true;
        }
    }

    /// <summary>
    /// Writes a computed placement onto a view model through its Properties so the changes are
    /// undo-tracked. A null view model is skipped.
    /// </summary>
    private static void ApplyPlacement(LayerViewModel layer, LayerPlacement placement)
    {
        if (layer is null)
        {
            return;
        }

        switch (layer.Model)
        {
            // Lines take their endpoints straight from ParentStart and ParentEnd.
            case LineLayer:
                layer.Properties["X1"]["DesignValue"].Value = placement.ParentStart.X;
                layer.Properties["Y1"]["DesignValue"].Value = placement.ParentStart.Y;
                layer.Properties["X2"]["DesignValue"].Value = placement.ParentEnd.X;
                layer.Properties["Y2"]["DesignValue"].Value = placement.ParentEnd.Y;
                break;

            case ShapeLayer when layer is ShapeLayerViewModel shapeViewModel:
                {
                    int index = 0;
                    foreach (PointViewModel point in shapeViewModel.Points)
                    {
                        // Points are matched by position; if ParentPoints is shorter, the
                        // remaining points keep their values.
                        if (index < placement.ParentPoints.Count)
                        {
                            point.Properties["X"].Value = placement.ParentPoints[index].X;
                            point.Properties["Y"].Value = placement.ParentPoints[index].Y;
                        }

                        index++;
                    }

                    break;
                }

            default:
                // Alignment is forced to Left and Top so that Left and Top are read as offsets
                // from the parent's top-left corner, matching ParentTopLeft.
                layer.Properties["HorizontalAlignment"]["DesignValue"].Value = HorizontalAlignment.Left;
                layer.Properties["VerticalAlignment"]["DesignValue"].Value = VerticalAlignment.Top;
                layer.Properties["Left"]["DesignValue"].Value = placement.ParentTopLeft.X;
                layer.Properties["Top"]["DesignValue"].Value = placement.ParentTopLeft.Y;
                // Rotation is only touched when the relative angle exceeds 1E-4 degrees in size;
                // the angle is added to the existing rotation, so 15 on a layer at 10 gives 25.
                if (Math.Abs(placement.AngleRelativeToParent) > 1E-4)
                {
                    Property rotation = layer.Properties["Rotation"]["DesignValue"];
                    rotation.Value = (double)rotation.Value + placement.AngleRelativeToParent;
                }

                break;
        }
    }

    /// <summary>
    /// Finds the nearest element of the given type, starting with the element itself and walking up the visual tree.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="element"></param>
    /// <returns></returns>
    private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
    {
        // Walks from the element up through VisualTreeHelper.GetParent and returns the first
        // element of type T, or null at the root.
        for (DependencyObject current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is T match)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the nearest element, the start element included, whose Tag is a string equal to tag.
    /// A null start element makes the loop end at once and returns null, which callers use for
    /// missing visuals.
    /// </summary>
    private static FrameworkElement FindTaggedAncestor(DependencyObject element, string tag)
    {
        for (DependencyObject current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is FrameworkElement frameworkElement && frameworkElement.Tag is string value && value == tag)
            {
                return frameworkElement;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the shape as WPF geometry to get its true bounds, curve bulges included, not just the
    /// anchors' box.
    /// </summary>
    internal static Rect GetShapeBounds(ShapeLayer shape)
    {
        var geometry = new PathGeometry
        {
            FillRule = shape.FillRule,
        };
        foreach (ShapeSubPath subPath in shape.SubPaths)
        {
            ObservableCollection<ShapePoint> points = subPath.Points;
            if (points.Count == 0)
            {
                // Subpaths without points add no figure.
                continue;
            }

            var figure = new PathFigure
            {
                IsClosed = false,
                StartPoint = new Point(points[0].X, points[0].Y),
            };
            for (int i = 1; i < points.Count; i++)
            {
                ShapePoint previous = points[i - 1];
                ShapePoint current = points[i];
                // Each segment runs from the previous anchor to the current one, with control
                // points at previous anchor plus its Out handle and current anchor plus its In
                // handle.
                figure.Segments.Add(new BezierSegment(
                    new Point(previous.X + previous.OutX, previous.Y + previous.OutY),
                    new Point(current.X + current.InX, current.Y + current.InY),
                    new Point(current.X, current.Y),
                    true));
            }

            // The closing curve from the last point back to the first is added only for closed
            // subpaths with more than two points.
            if (subPath.IsClosed && points.Count > 2)
            {
                ShapePoint last = points[points.Count - 1];
                ShapePoint first = points[0];
                figure.Segments.Add(new BezierSegment(
                    new Point(last.X + last.OutX, last.Y + last.OutY),
                    new Point(first.X + first.InX, first.Y + first.InY),
                    figure.StartPoint,
                    true));
                figure.IsClosed = true;
            }

            geometry.Figures.Add(figure);
        }

        // With no figures the result is Rect.Empty rather than bounds of empty geometry.
        return geometry.Figures.Count == 0 ? Rect.Empty : geometry.Bounds;
    }

    public static bool CanCropToChildren(LayerViewModel layer)
    {
        // Only GroupLayerViewModel groups with children qualify; a warp layer qualifies only while
        // its warp is suspended.
        return layer is GroupLayerViewModel group && group.ChildLayers.Count > 0 && !(layer is WarpLayerViewModel warp && !warp.SuspendWarp);
    }

    /// <summary>
    /// Shrinks a group to the box around its children without moving anything on screen: children
    /// are shifted by the box's top-left, the group is shifted back by the same amount, and its
    /// size is set to the box.
    /// </summary>
    public static void CropToChildren(LayerViewModel layer)
    {
        if (!CanCropToChildren(layer) || layer is not GroupLayerViewModel group)
        {
            return;
        }

        // Cropping is refused when the group's rotation is more than 1E-4 in size.
        if (Math.Abs((double)group.Properties["Rotation"]["DesignValue"].Value) > 1E-4)
        {
            Globals.Instance.Log.Error("Cannot Crop To Children while a rotation is applied to the row.");
            return;
        }

        double left, top;
        double width;
        double height;
        double minX = double.MaxValue;
        double minY = double.MaxValue;
        double maxX = double.MinValue;
        double maxY = double.MinValue;
        // The first child's tagged container is the space all bounds are measured in, and its size
        // is the group's current frame.
        if (FindTaggedAncestor(group.ChildLayers.FirstOrDefault()?.Model.Visual, "CocktailVisualObject") is not FrameworkElement container)
        {
            Globals.Instance.Log.Error("Cannot Crop To Children for the '" + group.Model.Name + "' layer because a visual object could not be located.");
            return;
        }

        double containerWidth = container.ActualWidth;
        double containerHeight = container.ActualHeight;
        foreach (LayerViewModel child in group.ChildLayers)
        {
            FrameworkElement visual = child.Model.Visual;
            if (visual is null)
            {
                Globals.Instance.Log.Error("Cannot Crop To Children for the '" + group.Model.Name + "' layer because a visual object could not be located for its child '" + child.Model.Name + "'.");
                return;
            }

            GeneralTransform transform = visual.TransformToVisual(container);
            IEnumerable<Point> corners;
            // Each child gives points in its own space: a line its two endpoints, a shape its
            // curve bounds' corners or, with empty bounds, its anchors, anything else the corners
            // of its RenderSize.
            switch (child.Model)
            {
                case LineLayer line:
                    corners = new[]
                    {
                        new Point(line.X1.DesignValue, line.Y1.DesignValue),
                        new Point(line.X2.DesignValue, line.Y2.DesignValue),
                    };

                    break;

                case ShapeLayer shape:
                    {
                        Rect bounds = GetShapeBounds(shape);
                        if (!bounds.IsEmpty)
                        {
                            IEnumerable<Point> boundsCorners = new[] { bounds.TopLeft, bounds.TopRight, bounds.BottomLeft, bounds.BottomRight, };
                            corners = boundsCorners;
                        }
                        else
                        {
                            var shapePoints = shape.AllPoints.Select(point => new Point(point.X, point.Y)).ToList();
                            corners = shapePoints;
                        }

                        break;
                    }

                default:
                    System.Windows.Size size = visual.RenderSize;
                    corners = new[]
                    {
                        new Point(0, 0),
                        new Point(size.Width, 0),
                        new Point(0, size.Height),
                        new Point(size.Width, size.Height),
                    };

                    break;
            }

            // Every point is mapped into the container and folded into a running min and max box.
            foreach (Point corner in corners)
            {
                Point transformed = transform.Transform(corner);
                minX = Math.Min(minX, transformed.X);
                minY = Math.Min(minY, transformed.Y);
                maxX = Math.Max(maxX, transformed.X);
                maxY = Math.Max(maxY, transformed.Y);
            }
        }

        // minX still at MaxValue means no point was seen, for example every shape had no points.
        if (minX == double.MaxValue)
        {
            return;
        }

        left = minX;
        top = minY;
        width = maxX - minX;
        height = maxY - minY;
        // A box with no width or height, such as a single horizontal line, would give the group
        // zero size, so the crop stops.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        // If the box already matches the container to within 0.01 on every edge, there is nothing
        // to crop.
        if (Math.Abs(left) < 0.01 && Math.Abs(top) < 0.01 && Math.Abs(width - containerWidth) < 0.01 && Math.Abs(height - containerHeight) < 0.01)
        {
            return;
        }

        HorizontalAlignment groupHorizontal = (HorizontalAlignment)group.Properties["HorizontalAlignment"]["DesignValue"].Value;
        VerticalAlignment groupVertical = (VerticalAlignment)group.Properties["VerticalAlignment"]["DesignValue"].Value;

        group.UndoContext.StartAtomicOperation();

        // Move children distinctively to temporarily ignore preferred alignment anyway.
        // we will adjust individually for preferred alignment when moving now.
        foreach (LayerViewModel child in group.ChildLayers)
        {
            switch (child.Model)
            {
                case LineLayer:
                    OffsetProperty(child, "X1", -left);
                    OffsetProperty(child, "Y1", -top);
                    OffsetProperty(child, "X2", -left);
                    OffsetProperty(child, "Y2", -top);
                    break;

                case ShapeLayer when child is ShapeLayerViewModel shapeViewModel:
                    foreach (PointViewModel point in shapeViewModel.Points)
                    {
                        point.Properties["X"].Value = (double)point.Properties["X"].Value - left;
                        point.Properties["Y"].Value = (double)point.Properties["Y"].Value - top;
                    }

                    break;

                default:
                    // Move distinctively. Doing it normally would double-apply the X-relative preferred alignment
                    // change since the "preferred" alignment applies to the parent while the child layer is still being
                    // laid out based on the original position (ideally this shouldn't be necessary).
                    // So we need to compensate for that by reversing the offset manually.
                    HorizontalAlignment horizontal = (HorizontalAlignment)child.Properties["HorizontalAlignment"]["DesignValue"].Value;
                    VerticalAlignment vertical = (VerticalAlignment)child.Properties["VerticalAlignment"]["DesignValue"].Value;
                    // With left 10, container width 200 and box width 80, a Left-aligned child
                    // moves -10, while a Center-aligned child moves -10 + (200 - 80) / 2 = 50 to
                    // offset the re-centring caused by the smaller group.
                    OffsetProperty(child, "Left", -left + GetChildHorizontalOffset(horizontal, containerWidth, width));
                    OffsetProperty(child, "Top", -top + GetChildVerticalOffset(vertical, containerHeight, height));
                    break;
            }
        }

        // Move group normally
        OffsetProperty(group, "Left", left + GetGroupHorizontalOffset(groupHorizontal, containerWidth, width));
        OffsetProperty(group, "Top", top + GetGroupVerticalOffset(groupVertical, containerHeight, height));

        // change size
        group.Properties["Width"]["DesignValue"].Value = width;
        group.Properties["Height"]["DesignValue"].Value = height;

        // change pivot
        group.Properties["NaturalWidth"].Value = width;
        group.Properties["NaturalHeight"].Value = height;

        group.UndoContext.EndAtomicOperation();
        group.IsSelected = true;
    }

    /// <summary>
    /// Center gives half the leftover space, Right all of it, anything else 0: container 200 and
    /// content 80 give 60 or 120.
    /// </summary>
    private static double GetChildHorizontalOffset(HorizontalAlignment alignment, double containerSize, double contentSize)
    {
        return alignment == HorizontalAlignment.Center ? (containerSize - contentSize) / 2 : alignment == HorizontalAlignment.Right ? containerSize - contentSize : 0;
    }

    private static double GetChildVerticalOffset(VerticalAlignment alignment, double containerSize, double contentSize)
    {
        return alignment == VerticalAlignment.Center ? (containerSize - contentSize) / 2 : alignment == VerticalAlignment.Bottom ? containerSize - contentSize : 0;
    }

    /// <summary>
    /// The reverse of the child offset: container 200 and content 80 give -60 for Center and -120
    /// for Right.
    /// </summary>
    private static double GetGroupHorizontalOffset(HorizontalAlignment alignment, double containerSize, double contentSize)
    {
        return alignment == HorizontalAlignment.Center ? (contentSize - containerSize) / 2 : alignment == HorizontalAlignment.Right ? contentSize - containerSize : 0;
    }

    private static double GetGroupVerticalOffset(VerticalAlignment alignment, double containerSize, double contentSize)
    {
        return alignment == VerticalAlignment.Center ? (contentSize - containerSize) / 2 : alignment == VerticalAlignment.Bottom ? contentSize - containerSize : 0;
    }

    /// <summary>
    /// Retrieves either the selected layer or its parent if it's a group.
    /// </summary>
    /// <returns></returns>
    public static BaseGroupLayerViewModel GetTargetGroup()
    {
        // A selected group is returned itself, otherwise the selected layer's parent if it is a
        // group; a non-layer selection or a top-level non-group gives null.
        var selected = Globals.Instance.SelectedItem as LayerViewModel;
        return selected as BaseGroupLayerViewModel ?? selected?.Parent as BaseGroupLayerViewModel;
    }

    /// <summary>
    /// Maps a layer from the outermost tagged space into the group's space, adds it to the group,
    /// expands the group and selects the layer. Returns false, without adding, when the group has
    /// no visual or no tagged elements are found.
    /// </summary>
    public static bool AddLayerToGroup(BaseGroupLayerViewModel group, Layer layer)
    {
        Layer added = layer;
        if (group?.Model.Visual is null)
        {
            return false;
        }

        // The group's tagged element is searched downward from its visual, and the outermost
        // tagged ancestor of that element is taken as the root space.
        FrameworkElement groupElement = FindTaggedDescendant(group.Model.Visual, "CocktailVisualObject");
        FrameworkElement rootElement = FindOutermostTaggedAncestor(groupElement, "CocktailVisualObject");
        if (groupElement is null || rootElement is null)
        {
            return false;
        }

        // The layer's coordinates are read as root-space values and rewritten in the group's space
        // before it joins the group.
        TransformLayer(added, GetTransformToGroup(rootElement, group, groupElement));
        group.ChildLayers.Add(added);
        group.IsExpanded = true;
        LayerViewModel item = group.ChildLayers.FirstOrDefault(child => child.Model == added);
        if (item is not null)
        {
            item.IsSelected = true;
        }

        return true;
    }

    /// <summary>
    /// Re-expresses a pasted layer's coordinates from the copied layer's container into the paste
    /// target's space. The layer is left as pasted when the source has no visual, the spaces cannot
    /// be found or are the same element.
    /// </summary>
    public static void AlignPastedLayer(Layer layer, LayerViewModel source, IClipboardTarget target)
    {
        if (layer is null || source?.Model?.Visual is null)
        {
            return;
        }

        FrameworkElement sourceElement = FindTaggedAncestor(source.Model.Visual, "CocktailVisualObject");
        if (sourceElement is null)
        {
            return;
        }

        FrameworkElement targetElement;
        // A group target uses the group's own tagged content; any other target uses the outermost
        // tagged ancestor of the source.
        if (target is BaseGroupLayerViewModel group && group.Model?.Visual is not null)
        {
            targetElement = FindTaggedDescendant(group.Model.Visual, "CocktailVisualObject");
        }
        else
        {
            targetElement = FindOutermostTaggedAncestor(sourceElement, "CocktailVisualObject");
        }

        if (targetElement is null || targetElement == sourceElement)
        {
            return;
        }

        try
        {
            GeneralTransform transform = target is BaseGroupLayerViewModel targetGroup && targetGroup.Model?.Visual is not null
                ? GetTransformToGroup(sourceElement, targetGroup, targetElement)
                : sourceElement.TransformToVisual(targetElement);
            Point origin = transform.Transform(new Point(0, 0));
            // If the transform moves the origin more than 50000 units on either axis, the layer is
            // left as pasted.
            if (Math.Abs(origin.X) > 50000 || Math.Abs(origin.Y) > 50000)
            {
                return;
            }

            // Exceptions from building or applying the transform, such as TransformToVisual
            // between visuals without a common ancestor, are caught and the layer is left as
            // pasted.
            TransformLayer(layer, transform);
        }
        catch
        {
        }
    }

    /// <summary>
    /// For a warp layer whose warp is active, maps into the warp element and then undoes the warp's
    /// content scale and offset; any other group maps straight into the fallback element.
    /// </summary>
    private static GeneralTransform GetTransformToGroup(System.Windows.Media.Visual visual, BaseGroupLayerViewModel group, FrameworkElement fallback)
    {
        if (group is WarpLayerViewModel warp && !warp.SuspendWarp && warp.Model.Visual is FrameworkElement warpElement)
        {
            var transforms = new GeneralTransformGroup();
            transforms.Children.Add(visual.TransformToVisual(warpElement));

            Matrix content = Matrix.Identity;
            // Scale is applied first, then the offset, so p becomes p * scale + offset; the
            // inverse gives (p - offset) / scale, for example scale 2 and offset 10 take 30 back
            // to 10.
            content.Scale(warp.ContentScaleX, warp.ContentScaleY);
            content.Translate(warp.ContentOffsetX, warp.ContentOffsetY);
            // A zero scale has no inverse, and then only the mapping into the warp element is
            // used.
            if (content.HasInverse)
            {
                content.Invert();
                transforms.Children.Add(new MatrixTransform(content));
            }

            return transforms;
        }

        return visual.TransformToVisual(fallback);
    }

    /// <summary>
    /// Rewrites a model's position in place through the transform. Lines map both endpoints, shapes
    /// map every anchor with their relative handle offsets kept as stored, and rectangle-style
    /// layers map only the top-left corner, keeping their size. Other types are unchanged.
    /// </summary>
    private static void TransformLayer(Layer layer, GeneralTransform transform)
    {
        switch (layer)
        {
            case LineLayer line:
                {
                    Point start = transform.Transform(new Point(line.X1.DesignValue, line.Y1.DesignValue));
                    Point end = transform.Transform(new Point(line.X2.DesignValue, line.Y2.DesignValue));
                    line.X1.DesignValue = start.X;
                    line.Y1.DesignValue = start.Y;
                    line.X2.DesignValue = end.X;
                    line.Y2.DesignValue = end.Y;
                    break;
                }

            case ShapeLayer shape:
                foreach (ShapePoint point in shape.AllPoints)
                {
                    Point transformed = transform.Transform(new Point(point.X, point.Y));
                    point.X = transformed.X;
                    point.Y = transformed.Y;
                }

                break;

            case BaseRectangleLayer rectangle:
                Point topLeft = transform.Transform(new Point(rectangle.Left.DesignValue, rectangle.Top.DesignValue));
                rectangle.Left.DesignValue = topLeft.X;
                rectangle.Top.DesignValue = topLeft.Y;
                break;
        }
    }

    /// <summary>
    /// Depth-first search that checks the element before its children and returns the first tagged
    /// match.
    /// </summary>
    private static FrameworkElement FindTaggedDescendant(DependencyObject element, string tag)
    {
        if (element is FrameworkElement frameworkElement && frameworkElement.Tag is string value && value == tag)
        {
            return frameworkElement;
        }

        int count = VisualTreeHelper.GetChildrenCount(element);
        for (int i = 0; i < count; i++)
        {
            FrameworkElement found = FindTaggedDescendant(VisualTreeHelper.GetChild(element, i), tag);
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps overwriting the match while climbing, so the highest tagged element wins rather than
    /// the nearest.
    /// </summary>
    private static FrameworkElement FindOutermostTaggedAncestor(DependencyObject element, string tag)
    {
        FrameworkElement outermost = null;
        for (DependencyObject current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is FrameworkElement frameworkElement && frameworkElement.Tag is string value && value == tag)
            {
                outermost = frameworkElement;
            }
        }

        return outermost;
    }

    /// <summary>
    /// Converts a primitive into a shape layer.
    /// </summary>
    /// <param name="layer"></param>
    /// <returns></returns>
    private static ShapeLayer ConvertToShapeLayer(LayerViewModel layer)
    {
        // Builds the ShapeLayer that ConvertToShape swaps in, or null when there is nothing usable
        // to convert.
        Layer model = layer.Model;
        FrameworkElement visual = model.Visual;
        if (visual is null)
        {
            return null;
        }

        // The first Shape with non-empty rendered geometry in the visual's subtree supplies the
        // outline; the tagged container is the space the points are expressed in.
        Shape shapeElement = FindRenderedShape(visual);
        FrameworkElement container = FindTaggedAncestor(visual, "CocktailVisualObject");
        if (shapeElement is null || container is null)
        {
            return null;
        }

        Geometry geometry = shapeElement.RenderedGeometry;
        if (geometry is null || geometry.IsEmpty())
        {
            return null;
        }

        // Only rectangle-style layers carry a rotation; others use 0.
        double rotation = model is BaseRectangleLayer rectangle ? rectangle.Rotation.DesignValue : 0;
        Rect bounds = geometry.Bounds;
        GeneralTransform transform = shapeElement.TransformToVisual(container);
        // When rotated, a rotation by the negative angle about the geometry's centre is applied
        // before the transform to the container: a layer at 30 degrees gets RotateTransform(-30,
        // cx, cy). The angle itself is carried over at the end.
        if (Math.Abs(rotation) > 1E-4)
        {
            var center = new Point(bounds.X + (bounds.Width * 0.5), bounds.Y + (bounds.Height * 0.5));
            var transforms = new GeneralTransformGroup();
            transforms.Children.Add(new RotateTransform(-rotation, center.X, center.Y));
            transforms.Children.Add(transform);
            transform = transforms;
        }

        ShapeLayer result;
        if (model is EllipseLayer)
        {
            result = CreateEllipseShape(shapeElement, transform);
        }
        else if (model is RectangleLayer)
        {
            // Rounded rectangles get exact corner curves; when the radii are zero the rounded
            // builder returns null and the generic geometry conversion is used.
            result = CreateRoundedRectangleShape(shapeElement, transform) ?? CreateShapeFromGeometry(shapeElement, transform);
        }
        else
        {
            result = CreateShapeFromGeometry(shapeElement, transform);
        }

        if (result is null)
        {
            return null;
        }

        // Name and the enabled, visible and unlocked flags carry over so the new layer behaves
        // like the one it replaces.
        result.Name = layer.Model.Name;
        result.IsEnabled = layer.Model.IsEnabled;
        result.IsVisible = layer.Model.IsVisible;
        result.IsUnlocked = layer.Model.IsUnlocked;
        switch (model)
        {
            case RectangleLayer primitive:
                // Fill, stroke, thickness and opacity mask are carried across from the primitive
                // in each case.
                result.Fill = primitive.Fill;
                result.Stroke = primitive.Stroke;
                result.StrokeThickness = primitive.StrokeThickness;
                result.OpacityMask = primitive.OpacityMask;
                break;

            case PolygonLayer primitive:
                result.Fill = primitive.Fill;
                result.Stroke = primitive.Stroke;
                result.StrokeThickness = primitive.StrokeThickness;
                result.OpacityMask = primitive.OpacityMask;
                break;

            case StarLayer primitive:
                result.Fill = primitive.Fill;
                result.Stroke = primitive.Stroke;
                result.StrokeThickness = primitive.StrokeThickness;
                result.OpacityMask = primitive.OpacityMask;
                break;

            case EllipseLayer primitive:
                result.Fill = primitive.Fill;
                result.Stroke = primitive.Stroke;
                result.StrokeThickness = primitive.StrokeThickness;
                result.OpacityMask = primitive.OpacityMask;
                break;
        }

        if (model is BaseRectangleLayer rotated)
        {
            // The rotation removed from the points is restored here as the shape layer's own
            // rotation.
            result.Rotation = rotated.Rotation;
        }

        // Linked properties the shape cannot keep are reported after the result is built.
        LogUntrackedProperties(model);
        return result;
    }

    /// <summary>
    /// Intended to inform users as to what changes the conversion process will be doing so
    /// that they can understand what they need to fix afterwards.
    /// <see cref="ConvertToShapeLayer"/>のヘルパー。
    /// </summary>
    /// <param name="layer"></param>
    private static void LogUntrackedProperties(Layer layer)
    {
        // Collects labels of properties whose data link IsLinked is true; for a polygon with Left
        // and Sides linked the message lists "X, Sides". Nothing is logged when no link is found.
        var linked = new List<string>();
        if (layer is BaseRectangleLayer rectangle)
        {
            AddIfLinked(rectangle.Left, "X", linked);
            AddIfLinked(rectangle.Top, "Y", linked);
            AddIfLinked(rectangle.Width, "Width", linked);
            AddIfLinked(rectangle.Height, "Height", linked);
            AddIfLinked(rectangle.HorizontalAlignment, "Horizontal Alignment", linked);
            AddIfLinked(rectangle.VerticalAlignment, "Vertical Alignment", linked);
        }

        switch (layer)
        {
            case RectangleLayer rounded:
                AddIfLinked(rounded.RoundX, "Round X", linked);
                AddIfLinked(rounded.RoundY, "Round Y", linked);
                break;

            case PolygonLayer polygon:
                AddIfLinked(polygon.Sides, "Sides", linked);
                break;

            case StarLayer star:
                AddIfLinked(star.Points, "Points", linked);
                AddIfLinked(star.InnerWidthPercent, "Inner Width Percent", linked);
                AddIfLinked(star.InnerHeightPercent, "Inner Height Percent", linked);
                break;
        }

        if (linked.Count > 0)
        {
            Globals.Instance.Log.Info("The following properties on '" + layer.Name + "' may be overwritten due to shapes not tracking these properties: " + string.Join(", ", linked) + ".");
        }
    }

    /// <summary>
    /// Fallback primitive to shape transform.
    /// </summary>
    /// <param name="shapeElement"></param>
    /// <param name="transform"></param>
    /// <returns></returns>
    private static ShapeLayer CreateShapeFromGeometry(Shape shapeElement, GeneralTransform transform)
    {
        // Returns null when the converter yields no subpaths, so ConvertToShapeLayer also returns
        // null.
        List<ShapeSubPath> subPaths = Cocktail.Model.Layers.GeometryToSubPaths.Convert(shapeElement.RenderedGeometry, transform);
        if (subPaths.Count == 0)
        {
            return null;
        }

        var result = new ShapeLayer();
        foreach (ShapeSubPath subPath in subPaths)
        {
            result.SubPaths.Add(subPath);
        }

        return result;
    }

    /// <summary>
    /// Builds an ellipse from its rendered bounds as one closed subpath of four anchors, top,
    /// right, bottom and left, each with tangent handles. Empty or zero-sized bounds give null.
    /// </summary>
    private static ShapeLayer CreateEllipseShape(Shape shapeElement, GeneralTransform transform)
    {
        Rect bounds = shapeElement.RenderedGeometry.Bounds;
        if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
        {
            return null;
        }

        double centerX = bounds.X + (bounds.Width * 0.5);
        double centerY = bounds.Y + (bounds.Height * 0.5);
        double radiusX = bounds.Width * 0.5;
        double radiusY = bounds.Height * 0.5;
        // Multiplying the radius by this factor sets handle lengths so each quarter of the ellipse
        // is a single cubic curve.
        double handleX = radiusX * 0.5522847498307936; // 4/3 * (Sqrt(2) - 1)
        double handleY = radiusY * 0.5522847498307936; // 4/3 * (Sqrt(2) - 1)
        (Point Anchor, Vector InHandle, Vector OutHandle)[] nodes = new[]
        {
            (new Point(centerX, centerY - radiusY), new Vector(-handleX, 0), new Vector(handleX, 0)),
            (new Point(centerX + radiusX, centerY), new Vector(0, -handleY), new Vector(0, handleY)),
            (new Point(centerX, centerY + radiusY), new Vector(handleX, 0), new Vector(-handleX, 0)),
            (new Point(centerX - radiusX, centerY), new Vector(0, handleY), new Vector(0, -handleY)),
        };
        // Bounds (0,0,100,50) give centre (50,25), radii 50 and 25, and handles of about 27.61 and
        // 13.81, so the top anchor is (50,0) with Out handle (27.61,0).
        var result = new ShapeLayer();
        result.AddSubPath();
        result.SubPaths[0].IsClosed = true;
        foreach ((Point Anchor, Vector InHandle, Vector OutHandle) node in nodes)
        {
            // Handles are made absolute, transformed, then made relative to the transformed
            // anchor, so rotation and scale reach them too.
            Point anchor = transform.Transform(node.Anchor);
            Point inHandle = transform.Transform(node.Anchor + node.InHandle);
            Point outHandle = transform.Transform(node.Anchor + node.OutHandle);
            result.SubPaths[0].Points.Add(new ShapePoint
            {
                X = anchor.X,
                Y = anchor.Y,
                InX = inHandle.X - anchor.X,
                InY = inHandle.Y - anchor.Y,
                OutX = outHandle.X - anchor.X,
                OutY = outHandle.Y - anchor.Y,
            });
        }

        return result;
    }

    private static ShapeLayer CreateRoundedRectangleShape(Shape shapeElement, GeneralTransform transform)
    {
        // Only a WPF Rectangle element has RadiusX and RadiusY; any other shape returns null.
        if (shapeElement is not Rectangle rectangle)
        {
            return null;
        }

        Rect bounds = shapeElement.RenderedGeometry.Bounds;
        if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
        {
            return null;
        }

        // Radii are clamped between 0 and half the side: width 100 with RadiusX 80 gives 50.
        double radiusX = Math.Min(Math.Max(rectangle.RadiusX, 0), bounds.Width * 0.5);
        double radiusY = Math.Min(Math.Max(rectangle.RadiusY, 0), bounds.Height * 0.5);
        // Either radius at zero means square corners, so null is returned and the caller converts
        // the plain geometry instead.
        if (radiusX <= 0 || radiusY <= 0)
        {
            return null;
        }

        double handleX = radiusX * 0.5522847498307936; // 4/3 * (Sqrt(2) - 1)
        double handleY = radiusY * 0.5522847498307936; // 4/3 * (Sqrt(2) - 1)
        double left = bounds.X;
        double top = bounds.Y;
        double right = bounds.X + bounds.Width;
        double bottom = bounds.Y + bounds.Height;
        (Point Anchor, Vector InHandle, Vector OutHandle)[] nodes = new[]
        {
            (new Point(left + radiusX, top), new Vector(-handleX, 0), new Vector(0, 0)),
            (new Point(right - radiusX, top), new Vector(0, 0), new Vector(handleX, 0)),
            (new Point(right, top + radiusY), new Vector(0, -handleY), new Vector(0, 0)),
            (new Point(right, bottom - radiusY), new Vector(0, 0), new Vector(0, handleY)),
            (new Point(right - radiusX, bottom), new Vector(handleX, 0), new Vector(0, 0)),
            (new Point(left + radiusX, bottom), new Vector(0, 0), new Vector(-handleX, 0)),
            (new Point(left, bottom - radiusY), new Vector(0, handleY), new Vector(0, 0)),
            (new Point(left, top + radiusY), new Vector(0, 0), new Vector(0, -handleY)),
        };

        var result = new ShapeLayer();
        result.AddSubPath();
        result.SubPaths[0].IsClosed = true;
        foreach ((Point Anchor, Vector InHandle, Vector OutHandle) node in nodes)
        {
            Point anchor = transform.Transform(node.Anchor);
            Point inHandle = transform.Transform(node.Anchor + node.InHandle);
            Point outHandle = transform.Transform(node.Anchor + node.OutHandle);
            result.SubPaths[0].Points.Add(new ShapePoint
            {
                X = anchor.X,
                Y = anchor.Y,
                InX = inHandle.X - anchor.X,
                InY = inHandle.Y - anchor.Y,
                OutX = outHandle.X - anchor.X,
                OutY = outHandle.Y - anchor.Y,
            });
        }

        return result;
    }

    /// <summary>
    /// Depth-first search, element first, for the first Shape whose rendered geometry is not null
    /// and not empty.
    /// </summary>
    private static Shape FindRenderedShape(DependencyObject element)
    {
        if (element is Shape shape && shape.RenderedGeometry is not null && !shape.RenderedGeometry.IsEmpty())
        {
            return shape;
        }

        int count = VisualTreeHelper.GetChildrenCount(element);
        for (int i = 0; i < count; i++)
        {
            Shape found = FindRenderedShape(VisualTreeHelper.GetChild(element, i));
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the nearest element, the start element included, whose Name equals name, or null at
    /// the root.
    /// </summary>
    private static FrameworkElement FindNamedAncestor(DependencyObject element, string name)
    {
        for (DependencyObject current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is FrameworkElement frameworkElement && frameworkElement.Name == name)
            {
                return frameworkElement;
            }
        }

        return null;
    }

    /// <summary>
    /// A null link is skipped; a linked one adds its label to the list.
    /// </summary>
    private static void AddIfLinked<T>(DataLink<T> link, string label, List<string> labels)
    {
        if (link is not null && link.IsLinked)
        {
            labels.Add(label);
        }
    }

    /// <summary>
    /// Carries one layer's computed position into ApplyPlacement, which reads only the fields that
    /// fit the layer's type.
    /// </summary>
    private sealed class LayerPlacement
    {
        /// <summary>
        /// The model that is taken out of the group and inserted into the group's parent.
        /// </summary>
        public Layer Layer;
        /// <summary>
        /// Used for layers other than lines and shapes, as the Left and Top values after alignment
        /// is set to Left and Top.
        /// </summary>
        public Point ParentTopLeft;
        /// <summary>
        /// Added to the layer's existing rotation when larger than 1E-4 in size.
        /// </summary>
        public double AngleRelativeToParent;
        /// <summary>
        /// Line start point, written to X1 and Y1.
        /// </summary>
        public Point ParentStart;
        /// <summary>
        /// Line end point, written to X2 and Y2.
        /// </summary>
        public Point ParentEnd;
        /// <summary>
        /// Shape anchors, matched to the point view models by position.
        /// </summary>
        public List<Point> ParentPoints;
    }
}
