using Cocktail.Model;
using Cocktail.Model.Export;
using Cocktail.Utility;
using Cocktail.View;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Cocktail.ViewModel.Export
{
    internal class ImageSheetExporterViewModel : ImageSheetLayoutViewModel, IExporterViewModel
    {
        public ImageSheetExporterViewModel(ImageSheetExporter model, IUndoContext context) : base(model, context)
        {
            Model = model;
            Name = "Image Sheet";
        }

        #region IExporterViewModel

        public string Name { get; protected set; }
        public ExportResult LastResult { get; private set; }

        public Task Export( IList<SetElement> setItems, string containerName )
        {
            // Cleared first, so an early return leaves null instead of the previous run's result.
            LastResult = null;
            if( Model is ImageSheetExporter exporter )
            {
                // Tokens shared across every item in this run. Container and project names are passed through the filesystem filter once
                // here so a stray character can't leak into generated filenames.
                m_cleanContainerName = FileUtility.CleanFileName( containerName, string.Empty );
                m_cleanProjectName = FileUtility.CleanFileName( Globals.Instance.CurrentProject.Name, string.Empty );
                // One timestamp for the whole run, so every file and command from this export
                // shares it.
                m_timestamp = DateTime.Now;

                // Filename warnings are reset per export run.
                FileNameFormatter.ResetWarnings();

                // Freeze the project folder now so post-export jobs resolve against this export's project even if the active project changes later.
                m_projectFolder = Globals.Instance.RootPath;

                // The tokens above are set even for an empty export; no dialog is shown and
                // LastResult stays null.
                if( setItems == null || setItems.Count < 1 )
                {
                    Globals.Instance.Log.Warning( "Nothing to export - the selected sets contain no items." );
                    return Task.CompletedTask;
                }

                // If the export folder can't be ensured, nothing is rendered and LastResult stays
                // null.
                if( !exporter.ExportFolder.EnsureFolderExists( true ) )
                {
                    Globals.Instance.Log.Error( $"Failed to create export directory \"{exporter.ExportFolder.FullPath}\"." );
                    return Task.CompletedTask;
                }

                // Each set element contributes its Count, e.g. counts 2, 1 and 4 give 7; with
                // MaxItems 5 the progress maximum becomes 5. A MaxItems of zero or less means no
                // limit.
                int totalItems = setItems.Aggregate( 0, ( sum, item ) => sum + item.Count );
                // Clamp to the configured item limit so the progress dialog matches what actually gets exported.
                if( this.Model.MaxItems > 0 && this.Model.MaxItems < totalItems )
                    totalItems = this.Model.MaxItems;

                var progressData = new ProgressOptions { Message = $"Exporting as {this.Name}", MaxValue = totalItems, Target = exporter.ExportFolder };
                return new DialogUtility().RunAsyncWithDialog( progressData,
                    ( progress, ct ) => ExportDocumentAsync( setItems, progress, ct ) );
            }

            return Task.CompletedTask;
        }

        /// <returns>The number of items that failed to export.</returns>
        public async Task<int> ExportDocumentAsync(IList<SetElement> setItems, IProgress<ProgressData> progress, CancellationToken ct)
        {
            // Published before rendering, so LastResult fills in as items are recorded. The
            // returned count is result.Errors.
            var result = new ExportResult();
            LastResult = result;

            // Render on a dedicated STA thread: many image sources (e.g. SharpVectors SVGs) are frozen on the UI thread, and animated sources such as GIFs
            // would otherwise animate on the main thread. Rendering there keeps the UI responsive instead of animating the gif or freezing the WPF windows
            // when the Freeze() method is called.
            double baseDpi = Globals.Instance.CurrentProject.PixelDensity;
            // E.g. 118 pixels/cm becomes about 299.7 dpi.
            if( Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters )
                baseDpi *= 2.54; // Convert from pixels/cm
            await StaTask.Start( () =>
            {
                try
                {
                    // A model that isn't an ImageSheetExporter renders nothing and reports zero
                    // errors.
                    if( Model is not ImageSheetExporter exporter )
                        return;

                    double pageWidth = 0;
                    double pageHeight = 0;

                    double gap = Model.ImageSpacing;

                    // Flatten the sets into individual items; each item's card is resolved as it is placed.
                    List<SetElement> flattened = GetExpandedSet( setItems ).ToList();

                    bool newPageNeeded = true;
                    bool newRow = true;
                    Size previousItemSize = Size.Empty;
                    int currentRow = 0;
                    int currentColumn = 0;
                    Canvas page = null;
                    Canvas backPage = null;
                    int columns = 0;
                    int rows = 0;
                    int pageIndex = 0;
                    double currentX = 0;
                    double currentY = 0;
                    double horizontalMargin = Model.HorizontalPageMargin;
                    double verticalMargin = Model.VerticalPageMargin;
                    // Convert the project-DPI output scale into the target-DPI scale so the numbers the user entered
                    // produce the same physical size regardless of the output file's pixel density.
                    double itemScale = m_baseDpi / baseDpi * Model.Scale;

                    for( int i = 0; i < flattened.Count; i++ )
                    {
                        // On cancellation, the page being filled isn't saved and the post-export
                        // command isn't queued.
                        if( ct.IsCancellationRequested )
                            return;
                        // Progress is 1-based over flattened items.
                        progress.Report( new ProgressData( i + 1, result.HasErrors ) );

                        CardResolution resolved = CardResolver.Resolve( flattened[ i ], Model.ExportBacks );
                        Size itemSize = Size.Empty;
                        string itemError = resolved.Problem;
                        if( itemError == null )
                            itemSize = GetItemSize( resolved, out itemError );

                        if( itemError != null )
                        {
                            result.Record( resolved.ItemId, CardOutcome.Failed, itemError );
                            Globals.Instance.Log.Error( itemError );
                        }
                        else
                        {
                            // When the item size changes, we need to start a new page.
                            if( itemSize != previousItemSize )
                            {
                                // A page is a grid of equal cells, so a different item size forces
                                // a new page.
                                newPageNeeded = true;
                                newRow = true;
                            }

                            // This code could presumably be simplified, but it's using a flag to do the initial work to set up the page for the first time.
                            if( newPageNeeded )
                            {
                                // Pending front and back pages are written before a new page
                                // starts; both use the same pageIndex.
                                if( page != null )
                                {
                                    RecordPage( result, SavePage( page, false, pageWidth, pageHeight, pageIndex, baseDpi ), pageIndex, false );
                                    page = null;
                                }

                                if( backPage != null )
                                {
                                    RecordPage( result, SavePage( backPage, true, pageWidth, pageHeight, pageIndex, baseDpi ), pageIndex, true );
                                    backPage = null;
                                }

                                // Page numbers start at 1.
                                pageIndex++;

                                columns = Model.Columns;
                                rows = Model.Rows;

                                // E.g. 250x350 items in 3 columns and 3 rows with gap 10 give
                                // 770x1070. The larger even/odd row offset is then added, and the
                                // total is scaled. A 20 margin on each side at Scale 1 and zero
                                // offsets gives 810x1110.
                                pageWidth = itemSize.Width * columns;
                                pageHeight = itemSize.Height * rows;

                                // We need to account for the spacing between items.
                                pageWidth += gap * (columns - 1);
                                pageHeight += gap * (rows - 1);

                                // This accounts for odd row y/x offsets
                                pageWidth += Model.EvenRowOffset.X > Model.OddRowOffset.X ? Model.EvenRowOffset.X : Model.OddRowOffset.X;
                                pageHeight += Model.EvenRowOffset.Y > Model.OddRowOffset.Y ? Model.EvenRowOffset.Y : Model.OddRowOffset.Y;

                                // Margins are added after scaling, so they stay in unscaled page
                                // units.
                                pageWidth = pageWidth * Model.Scale + (horizontalMargin * 2);
                                pageHeight = pageHeight * Model.Scale + (verticalMargin * 2);
                            }

                            // Margins are divided by Scale here because they were added after
                            // scaling above. CreatePageItem advances the row, column and page
                            // state through the ref arguments.
                            CreatePageItem( result, resolved, pageWidth, pageHeight, itemScale, ref newPageNeeded, ref newRow, ref currentRow, ref currentColumn, ref page, ref backPage, ref columns, ref rows, ref currentX, ref currentY, horizontalMargin / Model.Scale, verticalMargin / Model.Scale, i, ref itemSize );
                        }

                        // Save after the last item
                        if( i >= flattened.Count - 1 )
                        {
                            // The final flush runs even when the last item failed, so a partly
                            // filled page is still written.
                            if( page != null )
                            {
                                RecordPage( result, SavePage( page, false, pageWidth, pageHeight, pageIndex, baseDpi ), pageIndex, false );
                                page = null;
                            }

                            if( backPage != null )
                            {
                                RecordPage( result, SavePage( backPage, true, pageWidth, pageHeight, pageIndex, baseDpi ), pageIndex, true );
                                backPage = null;
                            }
                        }

                        // A failed item leaves itemSize empty, so the next good item always starts
                        // a new page.
                        previousItemSize = itemSize;
                    }

                    // The post-export command is queued once per run, after all pages, with the
                    // run-wide tokens.
                    if( !string.IsNullOrEmpty( exporter.CommandLine.PostExport ) )
                    {
                        CommandLineQueue.AddCommands( FileNameFormatter.Format( exporter.CommandLine.PostExport, new FileNameContext
                            {
                                Container = this.m_cleanContainerName,
                                Project = this.m_cleanProjectName,
                                Language = this.Model.Language,
                                Timestamp = this.m_timestamp,
                                ExportFolder = exporter.ExportFolder,
                                ProjectFolder = this.m_projectFolder
                            } ) );
                    }

                    // We've finished creating all our images, so tell Dispatcher to finish its job and end the thread. Dispatcher has been performing
                    // work for us using the calls to Dispatcher.CurrentDispatcher.Invoke(), and a number of other things in WPF.
                    // This is necessary because we're working with this thread, and we want to get rid of the thread when we're finished with it.
                    Dispatcher.CurrentDispatcher.Invoke( DispatcherPriority.SystemIdle, new DispatcherOperationCallback( delegate { return null; } ), null );
                    Dispatcher.CurrentDispatcher.BeginInvokeShutdown( DispatcherPriority.SystemIdle );
                    Dispatcher.Run();
                }
                catch( Exception ex )
                {
                    // A run-wide failure is recorded under "(export)", so the returned error count
                    // is never zero after an exception.
                    result.Record( "(export)", CardOutcome.Failed, "Image sheet export failed." );
                    Globals.Instance.Log.Error( "Image sheet export failed.", ex );
                }
            } );

            return result.Errors;
        }

        bool SavePage(Canvas innerPanel, bool isBack, double pageWidth, double pageHeight, int pageNumber, double dpi)
        {
            // Not an image sheet exporter: nothing is written, and the page counts as succeeded.
            if( Model is not ImageSheetExporter exporter )
                return true;

            // Place the contents inside a wrapping panel to check size and set elements up.
            Canvas outerPanel = new Canvas()
                {
                    Width = pageWidth,
                    Height = pageHeight,
                };
            // innerPanel is parented here and the children are cleared after rendering.
            outerPanel.Children.Add( innerPanel );

            // Measure and arrange run before rendering, since RenderTargetBitmap draws the current
            // layout; unarranged content would render at the wrong size or not at all.
            outerPanel.Measure( new Size( pageWidth, pageHeight ) );
            outerPanel.Arrange( new Rect( new Size( pageWidth, pageHeight ) ) );
            outerPanel.UpdateLayout();

            string fileName = FileNameFormatter.Format( exporter.FileNamePattern, PageContext( pageNumber, isBack ) );
            string filePath = FileNameFormatter.ResolvePath( exporter.ExportFolder, fileName, string.Empty );

            // Don't attempt to dump out the image if there's nothing there.
            if( (int)pageWidth <= 0 || (int)pageHeight <= 0 )
            {
                Globals.Instance.Log.Error( $"Empty image sheet page {pageNumber} ({(int)pageWidth}x{(int)pageHeight}); skipping file write." );
                return false;
            }

            // Pixel size is the truncated page size; the project DPI is used for both axes.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)pageWidth, (int)pageHeight, dpi, dpi, PixelFormats.Pbgra32);
            rtb.Render(outerPanel);

            // Encode and write out the image.
            exporter.Encoder.CurrentImageEncoder.Encode( rtb, filePath );

            if( !string.IsNullOrEmpty( exporter.CommandLine.PostImageExport ) )
            {
                // The per-image command gets the page tokens plus this file's name, path and
                // folders.
                FileNameContext ctx = PageContext( pageNumber, isBack );
                ctx.FileName = fileName;
                ctx.FilePath = filePath;
                ctx.ExportFolder = exporter.ExportFolder;
                ctx.ProjectFolder = m_projectFolder;

                CommandLineQueue.AddCommands( FileNameFormatter.Format( exporter.CommandLine.PostImageExport, ctx ) );
            }

            // Clear out old data.

            foreach( UIElement element in outerPanel.Children )
            {
                if( element is PreviewControl pc )
                {
                    pc.Layout?.Release();
                    pc.SetLayout( null );
                    pc.DataSource = null;
                }
            }

            outerPanel.Children.Clear();

            // Waits until dispatcher work queued above idle priority has run, so this page's
            // pending work finishes before the next page.
            Dispatcher.CurrentDispatcher.Invoke( DispatcherPriority.SystemIdle, new DispatcherOperationCallback( delegate { return null; } ), null );

            return true;
        }

        /// <summary>
        /// Front and back pages share the page number and differ only by IsBack.
        /// </summary>
        private FileNameContext PageContext( int pageNumber, bool isBack ) => new FileNameContext
            {
                Container = m_cleanContainerName,
                Project = m_cleanProjectName,
                Language = this.Model.Language,
                Timestamp = m_timestamp,
                IsBack = isBack,
                PageNumber = pageNumber
            };

        PropertyCollection IExporterViewModel.Properties
        {
            get => base.Properties;
            set => base.Properties = value;
        }

        IUndoContext IExporterViewModel.UndoContext => base.UndoContext;
        #endregion

        // Per-export tokens and state shared across the render pipeline; reset at the start of each export.
        private string m_cleanContainerName;
        private string m_cleanProjectName;
        private DateTime m_timestamp;
        private string m_projectFolder; // Root path frozen at export start so post-export work uses a stable project
    }
}
