namespace Cocktail.ViewModel.LayoutEditor {
	public abstract class ManipulatorViewModel : Velmetix.Core.Base {
		// This class is the base for more complex manipulator handles that let the user resize or rotate objects in the designer window.
		// For an example of an implementation, see RectangleManipulatorViewModel.
		
		public ManipulatorViewModel(LayerViewModel layer, LayoutViewModel parentLayout) {
			Layer = layer;
			Layout = parentLayout;
		}
		
		#region FIELDS
		
		private LayerViewModel _layer;
		private LayoutViewModel _layout;
		/// <summary>
		/// None means no handle is being dragged.
		/// </summary>
		private ManipulatorHandle _draggingHandle = ManipulatorHandle.None;
		
		#endregion FIELDS
		
		#region PROPERTIES
		
		public LayerViewModel Layer {
			get { return _layer; }
			private set { _layer = value; }
		}
		
		public LayoutViewModel Layout {
			get { return _layout; }
			private set { _layout = value; }
		}
		
		public ManipulatorHandle DraggingHandle {
			get { return _draggingHandle; }
			set { _draggingHandle = value; }
		}
		
		#endregion PROPERTIES
		
		#region METHODS
		
		public abstract void LeftButtonDown(ManipulatorHandle controlPoint, System.Windows.Point point, System.Windows.Rect parentRect);
		
		public abstract void LeftButtonUp(System.Windows.Point point, System.Windows.Rect parentRect);
		
		public abstract void MouseMove(System.Windows.Point point, System.Windows.Rect parentRect);
		
		/// <summary>
		/// After this, SnapPoint in Parent alignment mode would dereference the cleared Layer and
		/// Layout.
		/// </summary>
		public virtual void Release() {
			Layer = null;
			Layout = null;
		}
		
		/// <summary>
		/// Rounds each axis to the nearest grid multiple. With spacing 10, x=23 gives 28 - 28%10 =
		/// 20 and x=26 gives 31 - 1 = 30. For x=-23 the negative branch gives -28 - (-8) = -20,
		/// because the C# remainder takes the sign of the dividend.
		/// </summary>
		public System.Windows.Point SnapPoint(System.Windows.Point point) {
			// If snapping is enabled in the settings...
			if ((bool)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.SnappingEnabledProperty].Value == true) {
				// If grid snapping is disabled...
				if ((bool)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridSnappingEnabledProperty].Value == false) {
					// ...just return the raw, un-snapped point.
					return point;
				}
				
				// The half spacing is added before the remainder is dropped, which turns
				// truncation into rounding to the nearest multiple.
				double gridSpacingHalf = (double)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridSpacingProperty].Value / 2.0;
				
				// Prepare changing vars (position corrections)
				System.Windows.Point finalPoint = new System.Windows.Point(0, 0);
				System.Windows.Point currentPoint = point;
				
				// Handle grid alignment logic.
				if ((Cocktail.View.GridAlignmentMode)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridAlignmentModeProperty].Value == Cocktail.View.GridAlignmentMode.Parent) {
					// Relative Mode! (Align with respect to parent's origin).
					// Example: Say if the parent layer has a width of one inch, and the selected layer's position is 0.05 inches,
					// then the grid will snap the selected layer to the closest 0.1 inch location relative to the parent, in this case 0.1.
					
					LayerViewModel parentLayer = Layer.Parent as LayerViewModel;
					// Skip this for the root layer, since there's no parent layer to align with.
					if (parentLayer != null && parentLayer.Model is Cocktail.Model.Layers.BaseRectangleLayer) {
						// Traverse all the way to the parent level in the layer tree to get global position of the parent.
						System.Windows.Point parentTopLeft = new System.Windows.Point(0, 0);
						// The layout's own size is the extent of the root level.
						double parentWidth = (double)Layout.Properties[Cocktail.Properties.Layout.WidthProperty].Value;
						double parentHeight = (double)Layout.Properties[Cocktail.Properties.Layout.HeightProperty].Value;
						// Returns the parent's global top-left and leaves parentWidth and
						// parentHeight holding the immediate parent's size.
						CalculateGlobalParentTopLeft(parentLayer, ref parentTopLeft, ref parentWidth, ref parentHeight);
						
						// Change the global position to the offset of the parent.
						Cocktail.Model.Layers.BaseRectangleLayer eLayer = Layer.Model as Cocktail.Model.Layers.BaseRectangleLayer;
						if (eLayer != null) {
							// List of all alignment logic.
							// Horizontal
							if (eLayer.HorizontalAlignment.DesignValue == System.Windows.HorizontalAlignment.Center || eLayer.HorizontalAlignment.DesignValue == System.Windows.HorizontalAlignment.Stretch) {
								// Halve the width of the parent because the alignment is towards the center.
								parentTopLeft.X += parentWidth * 0.5;
								// Halve the width of our layer because of the center alignment.
								parentTopLeft.X -= eLayer.Width.DesignValue * 0.5;
							} else if (eLayer.HorizontalAlignment.DesignValue == System.Windows.HorizontalAlignment.Right)	{
								// Align with the right side of the parent AND our layer.
								parentTopLeft.X += parentWidth;
								parentTopLeft.X -= eLayer.Width.DesignValue;
							}
							// For Left, no changes are needed because left is already 0.
							// Vertical
							if (eLayer.VerticalAlignment.DesignValue == System.Windows.VerticalAlignment.Center || eLayer.VerticalAlignment.DesignValue == System.Windows.VerticalAlignment.Stretch) {
								// Halve the height of the parent because the alignment is towards the center.
								parentTopLeft.Y += parentHeight * 0.5;
								// Halve the height of our layer because of the center alignment.
								parentTopLeft.Y -= eLayer.Height.DesignValue * 0.5;
							} else if (eLayer.VerticalAlignment.DesignValue == System.Windows.VerticalAlignment.Bottom)	{
								// Align with the bottom side of the parent AND our layer.
								parentTopLeft.Y += parentHeight;
								parentTopLeft.Y -= eLayer.Height.DesignValue;
							}
							// For Top, no changes are needed because top is already 0.
						}
						
						// Shifts into global coordinates so the grid is measured from the parent's
						// aligned origin. The shift is taken off again after rounding.
						currentPoint.X += parentTopLeft.X;
						currentPoint.Y += parentTopLeft.Y;
					}
				}
				
				// Round the closest gridSpacingHalf to get a finalPoint
				if (point.X < 0)
					finalPoint.X += currentPoint.X - gridSpacingHalf - (currentPoint.X - gridSpacingHalf) % (double)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridSpacingProperty].Value;
				else
					finalPoint.X += currentPoint.X + gridSpacingHalf - (currentPoint.X + gridSpacingHalf) % (double)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridSpacingProperty].Value;
				if (point.Y < 0)
					finalPoint.Y += currentPoint.Y - gridSpacingHalf - (currentPoint.Y - gridSpacingHalf) % (double)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridSpacingProperty].Value;
				else
					finalPoint.Y += currentPoint.Y + gridSpacingHalf - (currentPoint.Y + gridSpacingHalf) % (double)Globals.Instance.Settings.Properties[Cocktail.Properties.ViewOptions.GridSpacingProperty].Value;
				
				// Reverse the global transform, keeping the aforementioned grid alignment and snapping behavior intact.
				finalPoint.X -= currentPoint.X - point.X;
				finalPoint.Y -= currentPoint.Y - point.Y;
				
				return finalPoint;
			} else {
				// Just return it.
				return point;
			}
		}
		
		/// <summary>
		/// In regards to returning the global position of our parent layer, sometimes using the direct getter for Left and Top is not enough because
		/// the parent layer itself could have alignment problems with it's own parent. To get the full and complete global x and y we need to recursively
		/// go through the layer tree until we get to the root layer.
		/// </summary>
		public static void CalculateGlobalParentTopLeft(LayerViewModel layer, ref System.Windows.Point startPoint, ref double parentWidth, ref double parentHeight) {
			// Keep digging deeper until we get to the root node.
			LayerViewModel layerParent = layer.Parent as LayerViewModel;
			if (layerParent != null) {
				CalculateGlobalParentTopLeft(layerParent, ref startPoint, ref parentWidth, ref parentHeight);
			}
			
			// Now that every ancestor has been handled, we need to check this layer for how it's aligned.
			Cocktail.Model.Layers.BaseRectangleLayer baseRectLayer = layer.Model as Cocktail.Model.Layers.BaseRectangleLayer;
			if (baseRectLayer != null) {
				// List of all alignment logic.
				// Horizontal
				if (baseRectLayer.HorizontalAlignment.DesignValue == System.Windows.HorizontalAlignment.Center || baseRectLayer.HorizontalAlignment.DesignValue == System.Windows.HorizontalAlignment.Stretch) {
					// Halve the width of the parent because the alignment is towards the center.
					startPoint.X += parentWidth * 0.5;
					// Halve the width of our layer because of the center alignment.
					startPoint.X -= baseRectLayer.Width.DesignValue * 0.5;
				} else if (baseRectLayer.HorizontalAlignment.DesignValue == System.Windows.HorizontalAlignment.Right)	{
					// Align with the right side of the parent AND our layer.
					startPoint.X += parentWidth;
					startPoint.X -= baseRectLayer.Width.DesignValue;
				}
				// For Left, no changes are needed because left is already 0.
				// Vertical
				if (baseRectLayer.VerticalAlignment.DesignValue == System.Windows.VerticalAlignment.Center || baseRectLayer.VerticalAlignment.DesignValue == System.Windows.VerticalAlignment.Stretch) {
					// Halve the height of the parent because the alignment is towards the center.
					startPoint.Y += parentHeight * 0.5;
					// Halve the height of our layer because of the center alignment.
					startPoint.Y -= baseRectLayer.Height.DesignValue * 0.5;
				} else if (baseRectLayer.VerticalAlignment.DesignValue == System.Windows.VerticalAlignment.Bottom)	{
					// Align with the bottom side of the parent AND our layer.
					startPoint.Y += parentHeight;
					startPoint.Y -= baseRectLayer.Height.DesignValue;
				}
				// For Top, no changes are needed because top is already 0.
				
				// Add the layer's own offset to the global position; this layer becomes the parent for the next level.
				startPoint.X += baseRectLayer.Left.DesignValue;
				startPoint.Y += baseRectLayer.Top.DesignValue;
				
				// This layer's size becomes the parent extent for the next, deeper level.
				parentWidth = baseRectLayer.Width.DesignValue;
				parentHeight = baseRectLayer.Height.DesignValue;
			}
		}
		
		/// <summary>
		/// Snap rotation values to the nearest multiple of the rotation snap increment from the settings.
		/// </summary>
		public static double SnapRotation(double rotation) {
			// With increment 15, 22 gives 29.5 - 14.5 = 15 and 23 gives 30.5 - 0.5 = 30. An
			// increment of 0 makes the remainder NaN, so the result is NaN.
			double increment = Globals.Instance.Settings.Model.RotationSnap;
			double incrementHalf = increment / 2.0;
			
			return rotation + incrementHalf - (rotation + incrementHalf) % increment;
		}
		
		#endregion METHODS
	}
}
