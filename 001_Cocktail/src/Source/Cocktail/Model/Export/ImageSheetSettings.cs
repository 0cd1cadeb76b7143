using PointModel = Cocktail.Model.BrushModel.PointModel;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// The sheet settings that the image-sheet exporter and printer share.
    /// </summary>
    public interface ImageSheetSettings
    {
        int Columns { get; }
        int Rows { get; }
        bool ExportBacks { get; }
        bool DuplexMode { get; }
        bool RemoveBleed { get; }
        bool DrawCutLines { get; }
        ExportSortType SortBy { get; }
        int MaxItems { get; }
        string Language { get; }
        double Scale { get; }
        RotationType RotateLandscape { get; }
        double HorizontalPageMargin { get; }  // In inches.
        double VerticalPageMargin { get; }  // In inches.
        double ImageSpacing { get; }  // In inches.
        PointModel FirstRowOffset { get; }
        PointModel OddRowOffset { get; }
        PointModel EvenRowOffset { get; }
    }
}
