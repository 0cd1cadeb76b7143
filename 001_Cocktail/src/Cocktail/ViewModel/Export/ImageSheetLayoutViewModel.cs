/*
 * Builds the ordered list of card copies for a sheet export and places resolved cards onto WPF
 * Canvas pages laid out as a grid. A caller first gets the order from GetExpandedSet, then
 * resolves each card, measures it with GetItemSize and passes it to CreatePageItem. CreatePageItem
 * keeps the page, row and column cursor in ref parameters that the caller owns and must carry from
 * one call to the next. It draws each front, and each back when a back canvas exists, through
 * AddImageToPage, which hosts a PreviewControl and rotates landscape layouts. Outcomes for cards
 * and pages are written to an ExportResult.
 */
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.View;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cocktail.ViewModel.Export
{
    /// <summary>
    /// ViewModel for ImageSheetLayout model
    /// </summary>
    public class ImageSheetLayoutViewModel : Velmetix.Core.ViewModelBase
    {
        /// <summary>
        /// Default constructor used to initialize a project.
        /// </summary>
        public ImageSheetLayoutViewModel(ImageSheetSettings model, IUndoContext context)
            : base(model, context)
        {
            // The printer subclass sets this property again with its own settings and later
            // pattern-matches it back to that type.
            Model = model;
        }

        /// <summary>
        /// WPF measures in device-independent units at 96 per inch, and the printer divides this by
        /// the project's pixel density to convert layout pixels.
        /// </summary>
        protected readonly double m_baseDpi = 96;

        /// <summary>
        /// Static, so one generator is shared by every instance and by RandomizeSetItems.
        /// </summary>
        protected static readonly Random rng = new Random();

        /// <summary>
        /// The model data for this ViewModel
        /// </summary>
        public ImageSheetSettings Model { get; protected set; }

        /// <summary>
        /// Records one page (front, or back when <paramref name="isBack" />) of a saved
        /// or failed bitmap export into the run result sheet.
        /// </summary>
        protected static void RecordPage(ExportResult result, bool saved, int pageNumber, bool isBack)
        {
            // For example, page 3 of the backs gives "Page 3 (back)".
            var identifier = "Page " + pageNumber.ToString() + (isBack ? " (back)" : string.Empty);

            if (saved)
            {
                result.Record(identifier, CardOutcome.Exported, isBack: isBack);
            }
            else
            {
                // The message repeats the identifier, e.g. "Error saving file for Page 3 (back).".
                result.Record(identifier, CardOutcome.Failed, "Error saving file for " + identifier + ".", isBack: isBack);
            }
        }

        /// <summary>
        /// Adds one (already resolved) card to the current sheet page, starting a new sheet or row as required.
        /// </summary>
        protected void CreatePageItem(
                ExportResult result,
                CardResolution card,
                double canvasWidth,
                double canvasHeight,
                double scale,
                ref bool newPage,
                ref bool newRow,
                ref int currentRow,
                ref int currentColumn,
                ref Canvas frontPanel,
                ref Canvas backPanel,
                ref int across,
                ref int down,
                ref double currentX,
                ref double currentY,
                double hMargin,
                double vMargin,
                int j,
                ref Size size)
        {
            // A new page resets the cursor to the top margin and replaces the canvases. The caller
            // must already have flushed the previous canvases, because these assignments overwrite
            // its references.
            if (newPage)
            {
                newPage = false;

                currentRow = 0;
                currentColumn = 0;
                currentY = vMargin;
                // The canvas works in layout pixels and the ScaleTransform maps it to page units.
                // At 300 px per inch and scale 1 the factor is 96/300 = 0.32.
                frontPanel = new Canvas() { Width = canvasWidth, Height = canvasHeight, RenderTransform = new ScaleTransform(scale, scale) };

                if (Model.ExportBacks)
                {
                    // When ExportBacks is off, backPanel keeps whatever the caller passed in. The
                    // printer passes null, so it produces no back pages.
                    backPanel = new Canvas() { Width = canvasWidth, Height = canvasHeight, RenderTransform = new ScaleTransform(scale, scale) };
                }
            }

            if (newRow)
            {
                newRow = false;
                // X restarts at the row offset plus the horizontal margin, so every row keeps its
                // own offset.
                currentX = 0;

                // currentRow is zero-based, so rows 0, 2, 4… use OddRowOffset (the 1st, 3rd, 5th
                // rows) and rows 1, 3… use EvenRowOffset. Row 0 is then overridden by
                // FirstRowOffset.
                double rowOffsetX = currentRow % 2 == 0 ? this.Model.OddRowOffset.X : this.Model.EvenRowOffset.X;
                double rowOffsetY = currentRow % 2 == 0 ? this.Model.OddRowOffset.Y : this.Model.EvenRowOffset.Y;

                if (currentRow == 0)
                {
                    rowOffsetX = this.Model.FirstRowOffset.X;
                    rowOffsetY = this.Model.FirstRowOffset.Y;
                }

                currentX += rowOffsetX + hMargin;
                // Y offsets are added, not assigned, so each row's vertical offset stacks on the
                // rows above it.
                currentY += rowOffsetY;
            }

            var dataSource = card.DataSource;
            var itemId = card.ItemId;
            
            var width = size.Width;
            var height = size.Height;

            // The front is placed first and recorded as exported once it is on the canvas. Whether
            // the page itself was saved is recorded separately.
            AddImageToPage(currentX, currentY, frontPanel, dataSource, itemId, width, height, card.FrontLayout);

            var frontId = itemId;
            result.Record(frontId, CardOutcome.Exported);

            if (backPanel is not null)
            {
                // When there is no back layout, a card with a back problem is logged and recorded
                // as a skipped back. A card without a problem simply gets nothing on the back
                // page.
                if (card.BackLayout is null)
                {
                    if (card.BackProblem is not null)
                    {
                        Globals.Instance.Log.Warning(card.BackProblem + " Continuing as single-sided.");
                        result.Record(itemId, CardOutcome.Skipped, card.BackProblem, isBack: true);
                    }
                }
                else
                {
                    var backX = currentX; // offset from panel edge to card edge

                    // Example: canvas 2400 wide, card 750 wide at X 75 gives backX = 2400 - 75 -
                    // 750 = 1575.
                    if (this.Model.DuplexMode)
                    {
                        // Mirror horizontally so the back lines up with its front when printed double-sided
                        backX = canvasWidth - currentX - width;
                    }

                    // The back uses the front's Y, so the rows match on both sides.
                    AddImageToPage(backX, currentY, backPanel, dataSource, itemId, width, height, card.BackLayout);
                    result.Record(itemId, CardOutcome.Exported, isBack: true);
                }
            }

            // Move right by the card width. Once `across` cards are in the row, wrap to the next
            // row instead.
            currentColumn++;
            currentX += width;

            // Example: across = 3. After the third card currentColumn becomes 3, so the row wraps
            // and the next call applies the new row's offsets.
            if (currentColumn >= across)
            {
                currentColumn = 0;

                currentX = 0;

                currentRow++;
                currentY += height;

                newRow = true;

                // When the row count reaches `down`, the page is full and the next call starts a
                // fresh page. The filled canvases stay in the caller's variables until it flushes
                // them.
                if (currentRow >= down)
                {
                    currentRow = 0;
                    newPage = true;
                }
                else
                {
                    // Row spacing is added only between rows of the same page, because a new page
                    // resets Y to vMargin.
                    currentY += this.Model.ImageSpacing;
                }
            }
            else
            {
                // Column spacing is added only while the row continues.
                currentX += this.Model.ImageSpacing;
            }
        }

        /// <summary>
        /// Adds an image to the supplied panel, using /preview UI/ control.
        /// </summary>
        protected void AddImageToPage(double currentX, double currentY, Canvas panel, 
            DataSource dataSource, string itemId, double width, double height, Layout layout)
        {
            // The layout is wrapped for the preview with a null undo context.
            var layoutVM = new LayoutViewModel(layout, null!);

            var preview = new PreviewControl
            {
                AutoSetLayout = false,
                DataSource = dataSource,
                ItemId = itemId,
                CurrentLanguage = this.Model.Language,
                RemoveBleed = this.Model.RemoveBleed,
                ReportErrors = true,
                DrawCutLines = this.Model.DrawCutLines
            };

            // WPF rotates about the top-left corner, so a 90° turn swings the content into
            // negative X and −90° into negative Y. The translation that follows moves it back into
            // the card cell. Example: a 1050×750 landscape layout arrives as width 750, height
            // 1050, lands at x −750…0 after rotating, and is shifted by 750.
            TransformGroup tg = new TransformGroup();
            bool skipLayout = false;

            if (layout.Orientation == OrientationMode.Landscape)
            {
                if (this.Model.RotateLandscape == RotationType.Clockwise90)
                {
                    skipLayout = true;
                    tg.Children.Add(new RotateTransform(90));
                    tg.Children.Add(new TranslateTransform(width, 0));
                }

                if (this.Model.RotateLandscape == RotationType.CounterClockwise90)
                {
                    skipLayout = true;
                    tg.Children.Add(new RotateTransform(-90));
                    tg.Children.Add(new TranslateTransform(0, height));
                }
            }

            preview.RenderTransform = tg;

            var pageSize = new Size(width, height);

            if (skipLayout) 
            {
                // width and height are the on-sheet, already swapped size, so a rotated preview is
                // measured at the layout's own unrotated size.
                pageSize = new Size(height, width);
            }

            // A full measure, arrange and layout pass runs here because the canvas is not shown in
            // any window.
            preview.SetLayout(layoutVM);
            preview.Measure(pageSize);
            preview.Arrange(new Rect(pageSize));
            preview.UpdateLayout();

            panel.Children.Add(preview);

            // Positions are in unscaled canvas pixels; the canvas's ScaleTransform maps them onto
            // the page.
            Canvas.SetLeft(preview, currentX);
            Canvas.SetTop(preview, currentY);
        }

        /// <summary>
        /// Returns list of set elements, expanded to account for duplicate items.
        /// </summary>
        protected IEnumerable<SetElement> GetExpandedSet(IList<SetElement> setItems)
        {
            var expanded = new List<SetElement>();

            switch (this.Model.SortBy)
            {
                // Grouping by size keeps cards of the same size together, so the printer starts
                // fewer new pages. GroupBy keeps the order in which each size first appears, and
                // unresolved items share the Size.Empty key.
                case ExportSortType.Default:

                    // Default mode groups items by dimensions:

                    var groups = setItems.GroupBy(a => 
                    {
                        var resolvedItem = CardResolver.Resolve(a, false);

                        if (resolvedItem.IsResolved is false)
                        {
                            return Size.Empty;
                        }
                        
                        return GetItemSize(resolvedItem, out string _);
                    });

                    foreach (var group in groups)
                    {
                        foreach (var si in group)
                        {
                            for (int i = 0; i < si.Count; i++)
                            {
                                // This branch adds the same SetElement instance Count times. The
                                // other branches add new copies with Count 1.
                                expanded.Add(si);
                            }
                        }
                    }

                    // The cap applies after expansion, so it limits copies rather than distinct
                    // items. One item with Count 5 and MaxItems 3 gives three copies.
                    if (this.Model.MaxItems > 0)
                    {
                        expanded = expanded.Take(this.Model.MaxItems).ToList();
                    }

                    break;

                case ExportSortType.Id:

                    expanded = ExpandSetItems(setItems).OrderBy(si => si.ItemId).ToList();

                    if (this.Model.MaxItems > 0)
                    {
                        expanded = expanded.Take(Model.MaxItems).ToList();
                    }

                    break;

                case ExportSortType.Name:

                    // Names can be null for unknown data sources, and the default string comparer
                    // sorts null first.
                    expanded = ExpandSetItems(setItems).OrderBy(si => GetSetItemName(si)).ToList();
                    if (this.Model.MaxItems > 0)
                    {
                        expanded = expanded.Take(Model.MaxItems).ToList();
                    }
                    break;

                case ExportSortType.Random:

                    expanded = RandomizeSetItems(setItems);
                    if (this.Model.MaxItems > 0)
                    {
                        expanded = expanded.Take(Model.MaxItems).ToList();
                    }
                    break;
            }

            return expanded;
        }

        /// <summary>
        /// Returns the size of the resolved card's front, accounting for layout 
        /// orientation and optional bleed removal.
        /// </summary>
        protected Size GetItemSize(CardResolution card, out string? problem)
        {
            var layout = card.FrontLayout;

            // Bleed is removed from both sides. Example: 825×1125 with BleedArea 37.5 gives
            // 750×1050.
            var bleedToRemove = this.Model.RemoveBleed == true 
                                    ? layout.BleedArea * 2d
                                    : 0d;

            var sourceWidth = layout.Width - bleedToRemove ;
            var sourceHeight = layout.Height - bleedToRemove;

            // Flipped? (Doesnt include 180deg rotation which would be independent of layout.Orientation)
            if (layout.Orientation == OrientationMode.Landscape && this.Model.RotateLandscape != 0)
            {
                // Width and height are swapped for any non-zero rotation setting. AddImageToPage
                // swaps them back when it measures the preview.
                sourceHeight = layout.Width - bleedToRemove;
                sourceWidth  = layout.Height - bleedToRemove;
            }

            if (sourceWidth <= 0 || sourceHeight <= 0)
            {
                problem = $"Card '{card.ItemId}' is invalid (dataSource '{card.DataSource.Name}', width {sourceWidth} height {sourceHeight}?)";
                // A size that is zero or negative after bleed removal returns Size.Empty and a
                // message naming the card and data source.
                return Size.Empty;
            }
            
            problem = null;

            return new Size(sourceWidth, sourceHeight);
        }

        /// <summary>
        /// Returns name for SetElement .ItemId.
        /// </summary>
        protected static string? GetSetItemName(SetElement setItem)
        {
            // The data source is looked up in the current project by UniqueId, and null is
            // returned if it isn't found. An item missing from a known data source falls back to
            // its ItemId.
            var dataSource = Globals.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(a => a.Model.UniqueId == setItem.DataSourceId);

            if (dataSource is null)
            {
                return null;
            }

            return dataSource.AllItems.FirstOrDefault(a => a.Id == setItem.ItemId)?.Name ?? setItem.ItemId;
        }

        /// <summary>
        /// Returns randomised list of SetElements.
        /// </summary>
        protected static List<SetElement> RandomizeSetItems(IList<SetElement> items)
        {
            List<SetElement> shuffled = ExpandSetItems(items).ToList();

            int n = shuffled.Count;
            // Fisher–Yates shuffle: Next(n + 1) picks from 0..n, so each slot, from last to first,
            // swaps with a random earlier or same slot.
            while (n > 1)
            {
                n--;

                int k = rng.Next(n + 1);

                var value = shuffled[k];
                
                shuffled[k] = shuffled[n];
                shuffled[n] = value;
            }

            return shuffled;
        }

        /// <summary>
        /// Returns list of SetElements, flattened out so each item has a count of 1.
        /// </summary>
        protected static IEnumerable<SetElement> ExpandSetItems(IList<SetElement> items)
        {
            var expanded = new List<SetElement>();

            foreach (var item in items)
            {
                // A Count of zero or less adds no copies. Each copy gets Count 1, so later code
                // counts entries rather than reading Count.
                for (int i = 0; i < item.Count; i++)
                {
                    var si = new SetElement()
                    {
                        DataSourceId = item.DataSourceId,
                        ItemId = item.ItemId,
                        Count = 1,
                    };
                    expanded.Add(si);
                }
            }

            return expanded;
        }
    }
}
