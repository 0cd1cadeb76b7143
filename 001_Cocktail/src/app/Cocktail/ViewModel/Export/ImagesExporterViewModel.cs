/*
 * Renders each set element's card layouts to image files in the model's export folder and can
 * queue shell commands after each image and after the whole run. Export captures per-run naming
 * state, makes sure the folder exists, sizes the progress bar and hands ExportImagesAsync to a
 * progress dialog. ExportImagesAsync works on an STA thread, resolves each element's front and
 * optional back layout and passes each one to ExportImage. ExportImage transforms and renders one
 * shared PreviewControl and writes one file per copy. Outcomes build up in an ExportResult, which
 * is exposed as LastResult, and its error count is returned.
 */
namespace Cocktail.ViewModel.Export;

using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.Utility;
using Cocktail.View;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

internal class ImagesExporterViewModel : ViewModelBase, IExporterViewModel
{
    /// <summary>
    /// Per-run naming state, set by Export and read by CardContext and the post-export hook, so
    /// Export has to run before any rendering.
    /// </summary>
    private string m_cleanContainerName = null!;
    private string m_cleanProjectName = null!;
    private DateTime m_timestamp;
    private string m_projectFolder = null!;

    public ImagesExporterViewModel(ImagesExporter model, IUndoContext context) : base(model, context)
    {
        Model = model;
        Name = "Images";
    }

    public ImagesExporter Model { get; private set; }

    public string Name { get; protected set; }

    public ExportResult? LastResult { get; private set; }

    public Task Export(IList<SetElement> setItems, string containerName)
    {
        // Cleared first so that an early return after a folder failure leaves no result from an
        // earlier run.
        LastResult = null;

        m_cleanContainerName = FileUtility.CleanFileName(containerName, string.Empty);
        m_cleanProjectName = FileUtility.CleanFileName(Globals.Instance.CurrentProject.Name, string.Empty);
        // One timestamp is shared by every file and command in the run, so names produced in the
        // same export match.
        m_timestamp = DateTime.Now;
        FileNameFormatter.ResetWarnings();

        m_projectFolder = Globals.Instance.RootPath;

        // Ensure export folder exists
        if (!Model.ExportFolder.EnsureFolderExists(true))
        {
            Globals.Instance.Log.Error(Strings.Export_Error_CreateFolderFailed + Model.ExportFolder.FullPath + Strings.ReportOutputDir_Error_CreateFolderFailed_1);
            return Task.CompletedTask;
        }

        // Total progress steps is the sum of copies over all elements, doubled when backs are
        // exported. For example, counts 2, 1 and 4 give 7, or 14 with backs. The back branch below
        // reports a whole element's count even when no back is rendered.
        int count = setItems.Aggregate(0, (a, b) => a + b.Count);
        if (Model.ExportBacks)
            count *= 2;
        var progress = new ProgressOptions { Message = Strings.ExportProgressTitle, MaxValue = count, Target = Model.ExportFolder };

        return new DialogUtility().RunAsyncWithDialog(progress,
            (report, ct) => ExportImagesAsync(setItems, Model.ExportBacks, Model.Language, report, ct));
    }

    protected async Task<int> ExportImagesAsync(IList<SetElement> setItems, bool exportBacks, string language, IProgress<ProgressData> progress, CancellationToken ct)
    {
        var result = new ExportResult();
        LastResult = result;

        // A project measured in centimetres stores pixels per centimetre, so multiplying by 2.54
        // gives pixels per inch. For example, 118 px/cm becomes about 299.7 dpi.
        double dpi = Globals.Instance.CurrentProject.PixelDensity;
        if (Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters)
            dpi *= 2.54; // Convert from pixels/cm

        // WPF elements must be created and rendered on an STA thread, so all control work stays
        // inside this delegate.
        await StaTask.Start(() =>
        {
            try
            { 
                int exportedImages = 0;

                // A single control is reused for every card. AutoSetLayout is off because
                // ExportImage assigns each layout explicitly.
                var control = new PreviewControl
                {
                    AutoSetLayout = false,
                    CurrentLanguage = language,
                    RemoveBleed = Model.RemoveBleed,
                    ReportErrors = true
                };

                for (int i = 0; i < setItems.Count; i++)
                {
                    // Cancellation is checked once per element, not per copy. Returning here also
                    // skips the post-export hook and the dispatcher shutdown below.
                    if (ct.IsCancellationRequested)
                        return;

                    CardResolution resolution = CardResolver.Resolve(setItems[i], exportBacks);
                    if (!resolution.IsResolved)
                    {
                        result.Record(resolution.ItemId, CardOutcome.Failed, resolution.Problem!, false);
                        Globals.Instance.Log.Error(resolution.Problem!);
                        continue;
                    }

                    string itemId = resolution.ItemId;
                    DataSource dataSource = resolution.DataSource;
                    // The view model is released right after its images are written, so only one
                    // layout view model exists at a time.
                    LayoutViewModel frontLayoutVm = new(resolution.FrontLayout, null);

                    ExportImage(control, setItems, progress, result, ref exportedImages, i, itemId, dataSource, frontLayoutVm, false, dpi);
                    frontLayoutVm.Release();
                    if (exportBacks)
                    {
                        if (resolution.BackLayout is not null)
                        {
                            LayoutViewModel backLayoutVm = new(resolution.BackLayout, null);
                            ExportImage(control, setItems, progress, result, ref exportedImages, i, itemId, dataSource, backLayoutVm, true, dpi);
                            backLayoutVm.Release();
                        }
                        else
                        {
                            // A missing back layout with no BackProblem is passed over without
                            // being recorded.
                            if (resolution.BackProblem is not null)
                            {
                                result.Record(resolution.ItemId, CardOutcome.Skipped, resolution.BackProblem, true);
                                Globals.Instance.Log.Warning(resolution.BackProblem);
                            }
                            // Report progress anyway so the progress bar doesn't stall.
                            exportedImages += setItems[i].Count;
                            progress.Report(new ProgressData(exportedImages, result.HasErrors));
                        }
                    }
                }

                // Post-export hook — queued once, after all images.
                if (!string.IsNullOrEmpty(Model.CommandLine.PostExport))
                {
                    // The run-level command is formatted without any card fields, only with names,
                    // language, timestamp and folders.
                    CommandLineQueue.AddCommands(FileNameFormatter.Format(Model.CommandLine.PostExport, new FileNameContext
                    {
                        Container = m_cleanContainerName,
                        Project = m_cleanProjectName,
                        Language = Model.Language,
                        Timestamp = m_timestamp,
                        ExportFolder = Model.ExportFolder,
                        ProjectFolder = m_projectFolder,
                    }));
                }

                // Queues a shutdown at idle priority and then pumps this thread's dispatcher, so
                // pending work runs before the dispatcher stops.
                Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.SystemIdle);
                Dispatcher.Run();
            }
            catch (Exception e)
            {
                // An exception that escapes per-card handling ends the loop and is recorded once,
                // under a placeholder item id.
                result.Record("n/a", CardOutcome.Failed, Strings.Export_Error_ImageExportFailed2, false);
                Globals.Instance.Log.Error(Strings.ReportOutputDir_Error_ImageExportFailed_0, e);
            }
        });

        return result.Errors;
    }

    private void ExportImage(PreviewControl control, IList<SetElement> setItems, IProgress<ProgressData> progress, ExportResult result, ref int exportedImages, int i, string itemId, DataSource dataSource, LayoutViewModel layoutVm, bool back, double dpi)
    {
        try
        {
            var layout = layoutVm.Model;

            double scale = Model.Scale;
            // The scale transform maps layout pixels to 96-DIP units, and the bitmap's dpi maps
            // them back to pixels. At 300 dpi, 750 px becomes 240 DIPs, which renders at 240 × 300
            // / 96 = 750 pixels, times Scale.
            double pixelsPerDip = 96.0 / dpi;
            double width = layout.Width;
            double height = layout.Height;

            // Bleed is removed from both edges. For example, a height of 1050 with a bleed of 36
            // becomes 978.
            height = Model.RemoveBleed ? height - layout.BleedArea * 2 : height;
            width = Model.RemoveBleed ? width - layout.BleedArea * 2 : width;

            control.DataSource = dataSource;
            control.ItemId = itemId;

            // handle orientation
            TransformGroup group = new();
            var rotated = false;
            if (layout.Orientation == OrientationMode.Landscape)
            {
                if (Model.RotateLandscape == RotationType.Clockwise90)
                {
                    rotated = true;
                    // Rotating 90° maps (x, y) to (−y, x), which puts the content in negative x,
                    // so translating by height brings it back into view. The scale is added last,
                    // so this shift is in layout units.
                    group.Children.Add(new RotateTransform(90));
                    group.Children.Add(new TranslateTransform(height, 0));
                }
                if (Model.RotateLandscape == RotationType.CounterClockwise90)
                {
                    rotated = true;
                    // Rotating −90° maps (x, y) to (y, −x), so translating by width restores
                    // positive y.
                    group.Children.Add(new RotateTransform(-90));
                    group.Children.Add(new TranslateTransform(0, width));
                }
            }
            group.Children.Add(new ScaleTransform(pixelsPerDip, pixelsPerDip));
            control.RenderTransform = group;

            control.SetLayout(layoutVm);

            // A RenderTransform does not change layout, so measuring and arranging use the
            // unrotated size.
            control.Measure(new Size(width, height));
            control.Arrange(new Rect(new Size(width, height)));
            control.UpdateLayout();

            // Rotation swaps the output dimensions. The int casts truncate, so fractional sizes
            // round down.
            int w = rotated ? (int)(height * scale) : (int)(width * scale);
            int h = rotated ? (int)(width * scale) : (int)(height * scale);
            if (w <= 0 || h <= 0)
            {
                string message = Strings.Export_Error_BadExportSize1(itemId, dataSource.Name, w, h);
                result.Record(itemId, CardOutcome.Failed, message, back);
                Globals.Instance.Log.Error(message);
                return;
            }

            var bitmap = new RenderTargetBitmap(w, h, dpi * scale, dpi * scale, PixelFormats.Pbgra32);
            bitmap.Render(control);

            // The card is rendered once and encoded once for each copy, with 1-based copy numbers
            // used in file names.
            for (var copy = 0; copy < setItems[i].Count; copy++)
            {
                string fileName = FileNameFormatter.Format(Model.FileNamePattern, CardContext(itemId, copy + 1, dataSource, back));
                string filePath = FileNameFormatter.ResolvePath(Model.ExportFolder, fileName, string.Empty);

                Model.Encoder.CurrentImageEncoder.Encode(bitmap, filePath);

                // Post-image hook — card metadata plus file name, file path and folders.
                if (!string.IsNullOrEmpty(Model.CommandLine.PostImageExport))
                {
                    // A separate context is built because the post-image command also needs the
                    // file and folder fields, which the file name pattern does not get.
                    FileNameContext context = CardContext(itemId, copy + 1, dataSource, back);
                    context.FileName = fileName;
                    context.FilePath = filePath;
                    context.ExportFolder = Model.ExportFolder;
                    context.ProjectFolder = m_projectFolder;
                    CommandLineQueue.AddCommands(FileNameFormatter.Format(Model.CommandLine.PostImageExport, context));
                }

                result.Record(itemId, CardOutcome.Exported, null, back);
                progress.Report(new ProgressData(++exportedImages, result.HasErrors));
            }

            // Clearing the layout and data source leaves the shared control empty before the next
            // card is set.
            control.SetLayout(null);
            control.DataSource = null;

            // A synchronous no-op at idle priority blocks until the dispatcher has worked through
            // higher-priority queued work for this card.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(a => null), null);
        }
        catch (Exception e)
        {
            // The back flag selects a prefix in the message, so front and back failures of the
            // same item can be told apart.
            var message = Strings.Export_Error_CardFailed5(
                    back ? Strings.Export_Error_Back1 : string.Empty,
                    itemId, dataSource.Name, layoutVm.Model.Name);
            result.Record(itemId, CardOutcome.Failed, message, back);
            Globals.Instance.Log.Error(message, e);
        }
    }

    /// <summary>
    /// Card-level naming context, combining the per-run fields captured by Export with the item,
    /// data source, side and copy.
    /// </summary>
    private FileNameContext CardContext(string itemId, int copy, DataSource dataSource, bool isBack) => new()
    {
        Container = m_cleanContainerName,
        Project = m_cleanProjectName,
        Language = Model.Language,
        Timestamp = m_timestamp,
        IsBack = isBack,
        DataSource = dataSource,
        ItemId = itemId,
        CopyNumber = copy,
    };

    /// <summary>
    /// Explicit interface members forward to the base class's Properties and UndoContext.
    /// </summary>
    PropertyCollection IExporterViewModel.Properties { get => Properties; set => Properties = value; }

    IUndoContext IExporterViewModel.UndoContext => UndoContext;
}
