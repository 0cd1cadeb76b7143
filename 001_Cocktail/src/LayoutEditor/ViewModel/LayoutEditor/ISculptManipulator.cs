using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor;

// The two sculpt brushes: Push drags points with the cursor, Relax evens out the curve under it.
public enum SculptTool
{
    Push,
    Relax
}

// A points manipulator (shape or warp) that the sculpt brush can drive.
public interface ISculptManipulator
{
    bool SculptMode { get; set; }

    SculptTool SculptTool { get; set; }

    void BeginPush( Point modelPoint );

    void PushTo( Point modelPoint, double radiusModel );

    void EndPush();
}
