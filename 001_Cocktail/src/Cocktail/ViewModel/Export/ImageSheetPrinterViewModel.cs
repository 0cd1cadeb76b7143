/*
 * Prints a set of cards as sheets laid out by the base class's grid logic. Print runs on the UI
 * thread: it checks the set, shows the print dialog, copies out the printer settings and hands
 * PrintAsync to a progress dialog. PrintAsync works out pixels per inch and runs PrintOnDispatcher
 * on an STA thread. That method sizes each card, chooses the grid and margins whenever a new page
 * starts, places cards through CreatePageItem, and moves finished canvases into FixedPages through
 * RasterisePage. The document is written to the queue in a single call, and the run's ExportResult
 * is exposed through LastResult with its error count as the task result.
 */
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Velmetix.Core.Undo;
using Cocktail.Model;
using Cocktail.View;
using Cocktail.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Printing;
using System.Windows.Threading;

namespace Cocktail.ViewModel.Export
{
    /// <summary>
    /// ViewModel for ImageSheetPrinter model
    /// </summary>
    public class ImageSheetPrinterViewModel : ImageSheetLayoutViewModel
    {
        /// <summary>
        /// Replaced at the start of each run, so a read during a run sees that run's partial
        /// result.
        /// </summary>
        private ExportResult lastResult;

        private string name;
        private string progressContainerName;

        /// <summary>
        /// Default constructor used to initialize a printer.
        /// </summary>
        public ImageSheetPrinterViewModel(ImageSheetPrinter model, IUndoContext context)
            : base(model, context)
        {
            Model = model;
            Name = "Print";
        }

        /// <summary>
        /// Outcome of the most recent run (null until the first run has completed).
        /// </summary>
        public ExportResult? LastResult { get => lastResult; private set => lastResult = value; }

        /// <summary>
        /// Small string containing information about what will be printed.
        /// </summary>
        public string Name { get => name; protected set => name = value; }

        /// <summary>
        /// Generates preview images, then prints them.
        /// </summary>
        public void Print(IList<SetElement> setItems, string containerName)
        {
            if (Model is ImageSheetPrinter settings)
            {
                this.progressContainerName = containerName;
                FileNameFormatter.ResetWarnings();

                // The empty check comes before the dialog, so the user isn't asked to choose a
                // printer for nothing.
                if (setItems == null || setItems.Count < 1)
                {
                    Globals.Instance.Log.Warning("No items found in set: aborting.");
                    return;
                }
                
                var localPrinter = new PrintDialog();

                // User hit cancel:
                if (localPrinter.ShowDialog() != true)
                {
                    return;
                }

                // Total copies, used as the progress maximum and capped like GetExpandedSet.
                // Counts 2, 3 and 4 give 9; with MaxItems 5 the maximum is 5.
                int count = setItems.Aggregate(0, (a, b) => a + b.Count);

                if (Model.MaxItems > 0 && Model.MaxItems < count)
                {
                    count = Model.MaxItems;
                }

                // Run the export off the UI thread on the background worker (ProgressDialog shows the
                // per-card progress). The printer leg is dispatcher-bound too, so it runs on an STA thread.
                var progressCommand = new ProgressOptions()
                {
                    Message = "Creating a preview of the file(s) to be printed, this might take awhile...",
                    MaxValue = count
                };

                // Dialog values are copied here on the UI thread, so the background work receives
                // plain values and a queue name rather than the dialog.
                double printableAreaWidth = localPrinter.PrintableAreaWidth;
                double printableAreaHeight = localPrinter.PrintableAreaHeight;
                string printerName = localPrinter.PrintQueue.FullName;
                PrintTicket printTicket = localPrinter.PrintTicket;

                new DialogUtility().RunAsyncWithDialog(progressCommand,
                    (progress, cancellationToken) => PrintAsync(setItems, printableAreaWidth, printableAreaHeight, printerName, printTicket, progress, cancellationToken));
            }
        }

        /// <summary>
        /// Runs the print export, reporting per-card progress, then returns the count of errored items.
        /// </summary>
        private async Task<int> PrintAsync(
                IList<SetElement> setItems,
                double printableAreaWidth,
                double printableAreaHeight,
                string printerName,
                PrintTicket printTicket,
                IProgress<ProgressData> progress,
                CancellationToken cancellationToken)
        {
            // A fresh result per run, published before any work so it can be read while the run is
            // in progress.
            var result = new ExportResult();
            this.LastResult = result;

            var pixelDensity = Globals.Instance.CurrentProject.PixelDensity;
            // Pixel density is per inch unless the project uses centimetres. For example, 118.11
            // px/cm × 2.54 ≈ 300 px/in.
            if (Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters)
            {
                // Convert from pixels/cm:
                pixelDensity *= 2.54;
            }

            // Records one failure with an empty identifier and returns the error count without
            // printing.
            if (Model is not ImageSheetPrinter settings)
            {
                Globals.Instance.Log.Error("ImageSheetPrinter has not been configured correctly: aborting.");
                result.Record("", CardOutcome.Failed, "ImageSheetPrinter has not been configured correctly.");
                return result.Errors;
            }

            // Printing is dispatcher-bound, so it runs on an STA thread:
            await Cocktail.Utility.StaTask.Start(() => PrintOnDispatcher(
                result, settings, printerName, printTicket, setItems,
                printableAreaWidth,
                printableAreaHeight,
                pixelDensity,
                progress, cancellationToken));

            return result.Errors;
        }

        /// <summary>
        /// The dispatcher-bound half of the print export: lays out each card onto sheet pages,
        /// then writes the XPS document to the chosen printer.
        /// </summary>
        private void PrintOnDispatcher(
                ExportResult result,
                ImageSheetPrinter settings,
                string printerName,
                PrintTicket printTicket,
                IList<SetElement> setItems,
                double printableAreaWidth,
                double printableAreaHeight,
                double pixelDensity,
                IProgress<ProgressData> progress,
                CancellationToken cancellationToken)
        {
            try
            {
                // The queue is looked up again by its full name on the local print server.
                var server = new LocalPrintServer();
                var queue = server.GetPrintQueue(printerName);

                // Unit conversion ratio
                double dpiFactor = m_baseDpi / pixelDensity;

                // The printable area in DIPs is converted to layout pixels. 768 DIPs (8 in) at 300
                // px/in gives 2400 px.
                double a4Width = printableAreaWidth / m_baseDpi * pixelDensity;
                double a4Height = printableAreaHeight / m_baseDpi * pixelDensity;

                // 96/300 = 0.32, so 2400 px × 0.32 maps back to 768 DIPs. Scale enlarges or
                // shrinks the cards on top of that.
                var scaleFactor = dpiFactor * settings.Scale;

                var items = GetExpandedSet(setItems).ToList();

                FixedDocument fixedDocumentSequence = new FixedDocument();
                fixedDocumentSequence.DocumentPaginator.PageSize = new Size(printableAreaWidth, printableAreaHeight);
                
                // These locals are the cursor and grid state that CreatePageItem updates by ref on
                // each iteration.
                int rowsPerPage = 0, columnsPerPage = 0;

                bool newPage = true, newRow = true;

                int currentRow = 0;
                int currentColumn = 0;

                double currentY = 0;
                double currentX = 0;

                double imgWidth = 0;
                double imgHeight = 0;

                double vMargin = 0;
                double hMargin = 0;

                Canvas? frontPanel = null, backPanel = null;

                // The size of the previous card. It starts empty, so the first valid card always
                // opens a page.
                Size size = Size.Empty;

                // Rasterise and paginate each card, recording the outcome:
                for (int j = 0; j < items.Count; j++)
                {
                    // Stop paginating on request, before committing the document to the printer:
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Cancelling returns before anything is sent to the printer, and the pages
                        // built so far are dropped.
                        return;
                    }

                    // Progress is one-based and also reports whether any error has been recorded
                    // yet.
                    progress.Report(new ProgressData(j + 1, result.HasErrors));

                    var card = CardResolver.Resolve(items[j], settings.ExportBacks);

                    // The card's item size, or the reason it can't be determined:
                    Size itemSize = Size.Empty;
                    // A resolution problem takes precedence; the size is only measured for
                    // resolved cards.
                    string? itemSizeProblem = card.Problem;
                    if (itemSizeProblem is null)
                    {
                        itemSize = GetItemSize(card, out itemSizeProblem);
                    }

                    // A failed card is not placed, but the size variable then becomes empty at the
                    // end of the iteration. So in A, failed, A the second A starts a new page.
                    if (itemSizeProblem is not null)
                    {
                        result.Record(card.ItemId, CardOutcome.Failed, itemSizeProblem);
                        Globals.Instance.Log.Error(itemSizeProblem);
                    }
                    else
                    {
                        // New item size, better create a new page:
                        if (itemSize != size)
                        {
                            newPage = true;
                            newRow = true;
                        }

                        if (newPage)
                        {
                            // The finished canvases are moved into the document before
                            // CreatePageItem replaces them. On the first page they are still null.
                            if (frontPanel is not null)
                            {
                                RasterisePage(ref fixedDocumentSequence, ref frontPanel, pixelDensity);
                            }

                            if (backPanel is not null)
                            {
                                RasterisePage(ref fixedDocumentSequence, ref backPanel, pixelDensity);
                            }

                            // Example: width 2400, card 750 at Scale 1 gives 3 columns and hMargin
                            // (2400 − 2250) × 0.5 = 75. Margins are divided by Scale because the
                            // canvas transform multiplies them by it again.
                            if (settings.AutoLayout)
                            {
                                imgWidth = itemSize.Width * settings.Scale;
                                imgHeight = itemSize.Height * settings.Scale;

                                columnsPerPage = (int)(a4Width / imgWidth);
                                rowsPerPage = (int)(a4Height / imgHeight);

                                // A card larger than the page still gets one cell per page; its
                                // margin then comes out negative.
                                columnsPerPage = columnsPerPage < 1 ? 1 : columnsPerPage;
                                rowsPerPage = rowsPerPage < 1 ? 1 : rowsPerPage;

                                hMargin = (a4Width - (imgWidth * columnsPerPage)) * 0.5d / settings.Scale;
                                vMargin = (a4Height - (imgHeight * rowsPerPage)) * 0.5d / settings.Scale;
                            }
                            else
                            {
                                columnsPerPage = settings.Columns;
                                rowsPerPage = settings.Rows;

                                // Manual margins are likewise divided by Scale into canvas units.
                                hMargin = settings.HorizontalPageMargin / settings.Scale;
                                vMargin = settings.VerticalPageMargin / settings.Scale;
                            }
                        }

                        CreatePageItem(result, card, a4Width, a4Height, scaleFactor,
                            ref newPage, ref newRow, ref currentRow, ref currentColumn,
                            ref frontPanel, ref backPanel,
                            ref columnsPerPage, ref rowsPerPage,
                            ref currentX, ref currentY,
                            hMargin, vMargin,
                            j, ref itemSize);
                    }

                    // The open page is flushed after the last item even if that item failed. It is
                    // also flushed if CreatePageItem just filled the page.
                    if (j >= items.Count - 1)
                    {
                        // Last iteration

                        if (frontPanel is not null)
                        {
                            RasterisePage(ref fixedDocumentSequence, ref frontPanel, pixelDensity);
                        }

                        if (backPanel is not null)
                        {
                            RasterisePage(ref fixedDocumentSequence, ref backPanel, pixelDensity);
                        }
                    }

                    // The size is recorded even when it is empty, which drives the new-page check
                    // for the next card.
                    size = itemSize;
                }

                // No pages means every card failed or none produced a canvas.
                if (fixedDocumentSequence.Pages.Count > 0)
                {
                    if (result.HasErrors)
                    {
                        Globals.Instance.Log.Warning("Running with " + fixedDocumentSequence.Pages.Count.ToString() + " page(s) in output.");
                    }

                    PrintTicket mergedPrintTicket = printTicket;

                    try 
                    {
                        // The queue's user defaults are merged with the dialog's ticket. If
                        // validation throws, the dialog's ticket is used unchanged.
                        mergedPrintTicket = queue.MergeAndValidatePrintTicket(queue.UserPrintTicket, 
                                                                              printTicket).ValidatedPrintTicket;
                    }
                    catch (Exception ex) 
                    {
                        Globals.Instance.Log.Warning("Could not validate print ticket for '" + queue.FullName + "': " + ex.Message);
                    }

                    // Single call to print, once rasterised:
                    PrintQueue.CreateXpsDocumentWriter(queue).Write(fixedDocumentSequence, mergedPrintTicket);
                }
                else
                {
                    Globals.Instance.Log.Error("No output found, aborting.");
                }

                // Signal to shut down this thread's own dispatcher, which is required
                // for it to exit properly:
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, (DispatcherOperationCallback) delegate { return null!; }, null!);
                // Shutdown is queued at idle priority, so it runs after any pending work on this
                // thread.
                Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.SystemIdle);

                // Run processes the queued operations, including the shutdown, and returns once
                // the dispatcher stops, which lets the thread end.
                Dispatcher.Run();
            }
            catch (Exception e)
            {
                // Any exception, from queue lookup through writing, is recorded as one failure
                // with an empty identifier.
                result.Record("", CardOutcome.Failed, "Print failed.");
                Globals.Instance.Log.Error("Couldn't print the file.", e);
            }
        }

        /// <summary>
        /// Flattens every mesh warp control in the element tree for printing, at the supplied resolution.
        /// </summary>
        private static void StripPreviewChrome(DependencyObject? element, double resolution)
        {
            if (element is null) return;

            // Recursion stops at a warp control; its own children are not visited.
            if (element is MeshWarpControl warpControl)
            {
                warpControl.FlattenForPrint(resolution);
                return;
            }

            for (int i = 0, c = VisualTreeHelper.GetChildrenCount(element); i < c; i++)
            {
                StripPreviewChrome(VisualTreeHelper.GetChild(element, i), resolution);
            }
        }

        /// <summary>
        /// Moves a finished sheet canvas into a new FixedPage, appends the page to the document,
        /// and clears the caller's reference.
        /// </summary>
        private void RasterisePage(ref FixedDocument fixedDocumentSequence, ref Canvas panel, double resolution)
        {
            // The canvas is laid out first so its visual tree is current before it is walked.
            panel?.UpdateLayout();

            StripPreviewChrome(panel, resolution);

            // Each page is sized to the printable area in DIPs, and the canvas's ScaleTransform
            // fits the layout pixels into it.
            FixedPage page = new FixedPage()
            {
                Height = fixedDocumentSequence.DocumentPaginator.PageSize.Height,
                Width = fixedDocumentSequence.DocumentPaginator.PageSize.Width,
            };

            page.Children.Add(panel);

            PageContent pageContent = new PageContent();
            pageContent.Child = page;
            fixedDocumentSequence.Pages.Add(pageContent);

            // A visual can have only one parent, so clearing the caller's variable stops the same
            // canvas being added again. It also marks that the next page needs new canvases.
            panel = null!;
        }
    }
}
