using Cocktail.Model.Layers;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cocktail.View {
	// The right-click menus of the layout editor, the sub-path cycling and the sculpt view finder.
	public partial class LayoutEditor {
		/// <summary>
		/// The manipulator view of the handles panel that shows the given manipulator view model.
		/// </summary>
		private T FindManipulatorView<T>(object manipulator) where T : ManipulatorViewBase {
			// Matching is by DataContext, so the view found is the one bound to this exact view
			// model; null if it is not in the visual tree.
			return FindDescendants<T>(ManipulatorCanvas).FirstOrDefault(view => view.DataContext == manipulator);
		}

		/// <summary>
		/// The search is depth-first with parents before children. It is lazy, so FirstOrDefault
		/// stops at the first match.
		/// </summary>
		private static IEnumerable<T> FindDescendants<T>(DependencyObject element) where T : DependencyObject {
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
				var child = VisualTreeHelper.GetChild(element, i);
				if (child is T match) {
					yield return match;
				}
				foreach (var descendant in FindDescendants<T>(child)) {
					yield return descendant;
				}
			}
		}

		/// <summary>
		/// The view of the current sculpt target, when its brush is armed.
		/// </summary>
		private bool TryGetSculptTargetView(out ISculptManipulatorView view) {
			view = null;
			var target = CurrentSculptTarget();
			// There is no view unless a sculpt target exists and its brush is armed.
			if (target == null || !target.SculptMode) {
				return false;
			}
			view = FindManipulatorView<ManipulatorViewBase>(target) as ISculptManipulatorView;
			return view != null;
		}

		private static void OpenMenu(ContextMenu menu, UIElement target) {
			menu.PlacementTarget = target;
			// The menu opens at the click point, with the editor as its target.
			menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
			menu.IsOpen = true;
		}

		/// <summary>
		/// Right-click on the selected shape's points, outline or box: the points and handles under the cursor, a point on
		/// the outline, then the point commands.
		/// </summary>
		private bool TryOpenShapeContextMenu(MouseButtonEventArgs e) {
			// Only a selected shape with a point manipulator gets this menu; false lets another
			// handler try.
			if (Globals.Instance.SelectedItem is not ShapeLayerViewModel shapeVM || shapeVM.Manipulator is not ShapeManipulatorViewModel pointsVM) {
				return false;
			}
			var view = FindManipulatorView<ShapeManipulator>(pointsVM);
			if (view == null || view.SelectionView == null) {
				return false;
			}
			Point point = e.GetPosition(view.SelectionView);
			var elements = view.GetPointElementsNear(point);
			bool onSegment = view.TryGetNearestSegment(point, out int segmentIndex, out double t);
			// A click on no part of the shape returns false, so other menus can open instead.
			if (elements.Count == 0 && !onSegment && !view.IsTransformHandleNear(point) && !ShapeContainsPoint(shapeVM, e.GetPosition(LayoutCanvas))) {
				return false;
			}
			var menu = new ContextMenu();
			foreach (var (name, kind, index) in elements) {
				var item = new MenuItem { Header = "Select " + name };
				// Each iteration has its own kind and index, so every entry selects its own
				// element.
				item.Click += (s, args) => view.SetStickyElement(kind, index);
				menu.Items.Add(item);
			}
			if (onSegment) {
				var insertItem = new MenuItem { Header = "Add Point" };
				// The segment and position come from the hit test at right-click time, not at menu
				// click.
				insertItem.Click += (s, args) => view.InsertPointOnSegment(segmentIndex, t);
				menu.Items.Add(insertItem);
			}
			AddShapeManipulatorMenu(menu, pointsVM);
			OpenMenu(menu, this);
			return true;
		}

		/// <summary>
		/// Right-click on the selected warp layer (warping on): the mesh points and handles under the cursor, then the warp commands.
		/// </summary>
		private bool TryOpenWarpContextMenu(MouseButtonEventArgs e) {
			// This applies only while warping is on; otherwise the click falls through to other
			// menus.
			if (Globals.Instance.SelectedItem is not WarpLayerViewModel warpVM || warpVM.SuspendWarp || warpVM.PointsManipulator == null) {
				return false;
			}
			var view = FindManipulatorView<WarpManipulator>(warpVM.PointsManipulator);
			if (view == null || view.SelectionView == null) {
				return false;
			}
			Point point = e.GetPosition(view.SelectionView);
			var elements = view.GetPointElementsNear(point);
			if (elements.Count == 0 && !view.IsTransformHandleNear(point) && !CollectHitLayers(e.GetPosition(LayoutCanvas)).Contains(warpVM)) {
				return false;
			}
			var menu = new ContextMenu();
			foreach (var (name, kind, index) in elements) {
				var item = new MenuItem { Header = "Select " + name };
				item.Click += (s, args) => view.SetStickyElement(kind, index);
				menu.Items.Add(item);
			}
			AddWarpLayerMenu(menu, warpVM, view, point);
			OpenMenu(menu, this);
			return true;
		}

		/// <summary>
		/// Right-click on layers: pick one of the layers under the cursor, then the layer operations of the selected one.
		/// </summary>
		private bool TryOpenLayerContextMenu(MouseButtonEventArgs e) {
			var hits = CollectHitLayers(e.GetPosition(LayoutCanvas));
			if (hits.Count == 0) {
				return false;
			}
			var menu = new ContextMenu();
			foreach (var hit in hits) {
				var layer = hit;
				// The check mark shows which of the hit layers is already selected.
				var item = new MenuItem { Header = "Select " + GetLayerPath(layer), IsCheckable = true, IsChecked = Globals.Instance.SelectedItem == layer };
				item.Click += (s, args) => layer.IsSelected = true;
				menu.Items.Add(item);
			}
			var target = Globals.Instance.SelectedItem as LayerViewModel;
			// Layer commands appear only when the selected layer is under the cursor, so they act
			// on what was clicked.
			if (target != null && hits.Contains(target)) {
				menu.Items.Add(new Separator());
				// Disabled entries still show, so the command list keeps the same order.
				void add(string header, bool enabled, System.Action action) {
					var item = new MenuItem { Header = header, IsEnabled = enabled };
					item.Click += (s, args) => action();
					menu.Items.Add(item);
				}
				add("Duplicate", true, () => LayerOperations.DuplicateLayer(target));
				add("Delete", true, () => LayerOperations.DeleteLayer(target));
				add("Group", LayerOperations.CanGroup(target), () => LayerOperations.Group(target));
				add("Move Out of Group", LayerOperations.CanUngroup(target), () => LayerOperations.UngroupLayer(target));
				add("Ungroup", LayerOperations.HasChildLayers(target), () => LayerOperations.ExplodeGroup(target));
				add("Crop To Children", LayerOperations.CanCropToChildren(target), () => LayerOperations.CropToChildren(target));
				add("Merge Shapes", LayerOperations.CanMergeShapes(target), () => LayerOperations.MergeShapes(target));
				add("Split Sub-Paths", LayerOperations.CanSplitSubPaths(target), () => LayerOperations.SplitSubPaths(target));
				add("Convert To Shape", LayerOperations.CanConvertToShape(target), () => LayerOperations.ConvertToShape(target));
				add("Convert SVG To Shapes", SvgToShapes.CanConvert(target), () => SvgToShapes.Convert(target));
			}
			OpenMenu(menu, this);
			return true;
		}

		/// <summary>
		/// Shift + click on the selected shape: the next sub-path becomes the one being edited.
		/// </summary>
		private bool TryCycleShapeSubPath(MouseButtonEventArgs e) {
			// This needs at least two sub-paths and a click inside the shape; otherwise the click
			// goes on to other handling.
			if (Globals.Instance.SelectedItem is not ShapeLayerViewModel shapeVM || shapeVM.SubPathCount < 2
				|| !ShapeContainsPoint(shapeVM, e.GetPosition(LayoutCanvas))) {
				return false;
			}
			shapeVM.CycleActiveSubPath();
			return true;
		}
	}
}
