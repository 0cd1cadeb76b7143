using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Cocktail;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core;

/// <summary>
/// The other half of <see cref="LayerOperations"/>: where a layer lands when it moves to another panel, and grouping.
/// </summary>
internal static partial class LayerOperations
{
    /// <summary>
    /// Works out the position of a layer in the panel of <paramref name="groupElement"/>; <paramref name="transform"/> maps the
    /// layer's own panel into that panel and <paramref name="rotation"/> is the rotation the layer gains there.
    /// </summary>
    private static LayerPlacement CalculatePlacement(LayerViewModel layer, GeneralTransform transform, FrameworkElement groupElement, double rotation)
    {
        var placement = new LayerPlacement
        {
            Layer = layer.Model,
            AngleRelativeToParent = rotation,
        };

        switch (layer.Model)
        {
            case LineLayer line:
                placement.ParentStart = transform.Transform(new Point(line.X1.DesignValue, line.Y1.DesignValue));
                placement.ParentEnd = transform.Transform(new Point(line.X2.DesignValue, line.Y2.DesignValue));
                break;

            case ShapeLayer when layer is ShapeLayerViewModel shapeViewModel:
                placement.ParentPoints = shapeViewModel.Points
                    .Select(point => transform.Transform(new Point((double)point.Properties["X"].Value, (double)point.Properties["Y"].Value)))
                    .ToList();
                break;

            default:
                // The layer turns about its centre, so the centre moves and the unrotated box is laid around it.
                FrameworkElement visual = layer.Model.Visual;
                Size size = visual.RenderSize;
                FrameworkElement panel = FindTaggedAncestor(VisualTreeHelper.GetParent(visual), "CocktailVisualObject");
                Point center = visual.TransformToVisual(panel).Transform(new Point(size.Width * 0.5, size.Height * 0.5));
                center = transform.Transform(center);
                placement.ParentTopLeft = new Point(center.X - size.Width * 0.5, center.Y - size.Height * 0.5);
                break;
        }

        return placement;
    }

    /// <summary>
    /// Whether the layer can be put into a new group in its place.
    /// </summary>
    public static bool CanGroup(LayerViewModel layer)
    {
        return layer is not null && (layer.Parent is LayoutViewModel || layer.Parent is LayerViewModel);
    }

    /// <summary>
    /// Puts the layer into a new group that takes its place and fills the same parent, so the layer keeps its position.
    /// </summary>
    public static void Group(LayerViewModel layer)
    {
        if (!CanGroup(layer))
        {
            return;
        }

        var group = new GroupLayer
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Width = double.NaN,
            Height = double.NaN
        };

        Layer model = layer.Model;
        SyncedCollection<LayerViewModel> siblings = layer.Parent is LayoutViewModel layout ? layout.Layers : ((LayerViewModel)layer.Parent).ChildLayers;
        layer.UndoContext.StartAtomicOperation();
        int index = siblings.IndexOf(model);
        siblings.Remove(model);
        siblings.Insert(index, group);
        LayerViewModel groupViewModel = siblings.FirstOrDefault(item => item.Model == group);
        groupViewModel.ChildLayers.Add(model);
        layer.UndoContext.EndAtomicOperation();

        groupViewModel.IsExpanded = true;
        LayerViewModel moved = groupViewModel.ChildLayers.FirstOrDefault(item => item.Model == model);
        if (moved is not null)
        {
            moved.IsSelected = true;
        }
    }

    /// <summary>
    /// The group a layer moves into with "Move In": the sibling just above it in the layers list.
    /// </summary>
    public static BaseGroupLayerViewModel GetGroupAbove(LayerViewModel layer)
    {
        SyncedCollection<LayerViewModel> siblings = layer?.Parent is LayoutViewModel layout ? layout.Layers : (layer?.Parent as LayerViewModel)?.ChildLayers;
        int index = siblings?.IndexOf(layer.Model) ?? -1;
        return index > 0 ? siblings.ElementAt(index - 1) as BaseGroupLayerViewModel : null;
    }

    /// <summary>
    /// Moves a layer into the group just above it, keeping where it is on the layout (the counterpart of <see cref="UngroupLayer"/>).
    /// </summary>
    public static void MoveLayerIn(LayerViewModel layer)
    {
        BaseGroupLayerViewModel group = GetGroupAbove(layer);
        if (group is null)
        {
            return;
        }

        FrameworkElement groupElement = FindTaggedDescendant(group.Model.Visual, "CocktailVisualObject");
        FrameworkElement layerElement = FindTaggedAncestor(layer.Model.Visual, "CocktailVisualObject");
        if (groupElement is null || layerElement is null)
        {
            Globals.Instance.Log.Error("The operation could not be completed because a visual object could not be located for the '" + layer.Model.Name + "' layer.");
            return;
        }

        double rotation = (double)group.Properties["Rotation"]["DesignValue"].Value;
        LayerPlacement placement = CalculatePlacement(layer, GetTransformToGroup(layerElement, group, groupElement), groupElement, -rotation);
        SyncedCollection<LayerViewModel> siblings = layer.Parent is LayoutViewModel layout ? layout.Layers : ((LayerViewModel)layer.Parent).ChildLayers;

        layer.UndoContext.StartAtomicOperation();
        siblings.Remove(placement.Layer);
        group.ChildLayers.Add(placement.Layer);
        LayerViewModel moved = group.ChildLayers.FirstOrDefault(item => item.Model == placement.Layer);
        ApplyPlacement(moved, placement);
        layer.UndoContext.EndAtomicOperation();

        group.IsExpanded = true;
        if (moved is not null)
        {
            moved.IsSelected = true;
        }
    }
}
