using System.Windows;

namespace Cocktail.View {
	/// <summary>
	/// A manipulator view that drives the sculpt brush of its manipulator (points in selection-view coordinates).
	/// </summary>
	public interface ISculptManipulatorView {
		bool TryBeginSculptStroke(Point selectionViewPoint);
		void UpdateBrushAt(Point selectionViewPoint);
		void AdjustBrushRadius(int wheelDelta, Point selectionViewPoint);
	}
}
