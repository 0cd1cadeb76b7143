/*
 * Gives the layers panel one static entry point per layer command. Each Can method and each action
 * passes a single layer straight to one LayerOperations call and adds no logic of its own.
 * RenameDuplicate is the only one with its own work: it walks every layer of the target's layout,
 * at any depth, and numbers the copy's name until no other layer there has it.
 */
using System.Collections.Generic;
using System.Linq;
using Cocktail.Model;
using Cocktail.Utility;
using Cocktail.ViewModel;

namespace Cocktail.View
{
    /// <summary>
    /// The layer operations of the layers panel; they hand on to <see cref="LayerOperations"/>.
    /// </summary>
    internal static class LayerViewModelHelper
    {
        public static void CloneLayer(LayerViewModel layer)
        {
            LayerOperations.DuplicateLayer(layer);
        }

        /// <summary>
        /// Moving a layer in is offered only when LayerOperations finds a group above it.
        /// </summary>
        public static bool CanMoveLayerIn(LayerViewModel layer)
        {
            return LayerOperations.GetGroupAbove(layer) != null;
        }

        public static void MoveLayerIn(LayerViewModel layer)
        {
            LayerOperations.MoveLayerIn(layer);
        }

        /// <summary>
        /// Moving out reuses the ungroup check and operation on the layer itself, while
        /// UngroupLayer below dissolves a whole group.
        /// </summary>
        public static bool CanMoveLayerOut(LayerViewModel layer)
        {
            return LayerOperations.CanUngroup(layer);
        }

        public static void MoveLayerOut(LayerViewModel layer)
        {
            LayerOperations.UngroupLayer(layer);
        }

        public static bool CanGroupLayers(LayerViewModel layer)
        {
            return LayerOperations.CanGroup(layer);
        }

        public static void GroupLayer(LayerViewModel layer)
        {
            LayerOperations.Group(layer);
        }

        /// <summary>
        /// Ungrouping is offered only for a layer that has child layers.
        /// </summary>
        public static bool CanUngroupLayer(LayerViewModel layer)
        {
            return LayerOperations.HasChildLayers(layer);
        }

        public static void UngroupLayer(LayerViewModel layer)
        {
            LayerOperations.ExplodeGroup(layer);
        }

        /// <summary>
        /// Gives a copy of <paramref name="source"/> that lands in <paramref name="target"/>'s layout a name no other layer there has.
        /// </summary>
        public static void RenameDuplicate(Layer copy, LayerViewModel source, IClipboardTarget target)
        {
            // The target may be a layout or a layer, and for a layer its parent layout is used;
            // any other target leaves the copy's name unchanged.
            LayoutViewModel layout = target as LayoutViewModel ?? (target as LayerViewModel)?.ParentLayout;
            if (layout == null)
                return;

            // Collects the names of the other layers in the layout at every depth, matching layers
            // by model and leaving out the source's own model.
            var names = new HashSet<string>(AllLayers(layout.Layers).Where(layer => layer.Model != source.Model).Select(layer => layer.Model.Name));
            string name = copy.Name;
            // Candidates are built from the source's name, not the copy's. For example, a copy
            // named "Logo" next to other layers named "Logo" and "Logo 2" tries "Logo 2", then
            // settles on "Logo 3".
            for (int i = 2; names.Contains(name); i++)
            {
                name = source.Model.Name + " " + i;
            }
            copy.Name = name;
        }

        /// <summary>
        /// Walks depth first and yields each parent before its children; a null ChildLayers is
        /// treated as having no children.
        /// </summary>
        private static IEnumerable<LayerViewModel> AllLayers(IEnumerable<LayerViewModel> layers)
        {
            foreach (LayerViewModel layer in layers)
            {
                yield return layer;
                foreach (LayerViewModel child in AllLayers(layer.ChildLayers ?? Enumerable.Empty<LayerViewModel>()))
                    yield return child;
            }
        }
    }
}
