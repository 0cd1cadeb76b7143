/*
 * Export stores the run-wide naming values, makes sure the export folder exists, works out the
 * progress total and starts ExportPdfAsync inside a progress dialog, so it must be called before
 * any rendering runs. ExportPdfAsync sets the colour state and drives a single PreviewControl on
 * an STA thread through every set element. Each card side goes through ExportCard, then
 * RenderCard, which lays out the control with SetupControl. RenderCard then captures either
 * bitmaps (CaptureBitmap, then ToLayerInput) or vector items (CollectVectors, then CollectDrawing,
 * AddText and AddPath). The resulting items go either to one shared PdfDocumentBuilder or to a new
 * builder for each file. Every outcome lands in the ExportResult that LastResult exposes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.Utility;
using Cocktail.View;
using ImageMagick;
using Velmetix.Core;
using Velmetix.Core.Undo;
using static Cocktail.Model.Export.PdfDocumentBuilder;

namespace Cocktail.ViewModel.Export
{
    // The PDF exporter. Renders the cards through the same visual pipeline as the
    // other exporters and writes one page per card side with PdfDocumentBuilder.
    // In SingleRender mode without text or vector output a page holds the whole card
    // as one image. Otherwise the card is taken apart in layer units like the PSD
    // exporter: a unit whose drawing is only text (and the settings ask for text) or
    // only plain shapes (and they ask for vectors) is written as PDF text or paths,
    // any other unit as an image of that unit alone. Other layer modes put every
    // unit on its own optional content layer.
    internal class PdfExporterViewModel : ViewModelBase, IExporterViewModel
    {
        /// <summary>
        /// These run-wide values are set in Export before rendering starts and are read by
        /// RunContext and CardContext for file names and post-export commands.
        /// </summary>
        private string m_cleanContainerName;
        private string m_cleanProjectName;
        /// <summary>
        /// One timestamp per run, so every file name and command formatted during the run carries
        /// the same time.
        /// </summary>
        private DateTime m_timestamp;
        private string m_projectFolder;
        /// <summary>
        /// m_cmyk and m_profilePath are set at the start of ExportPdfAsync and then read by
        /// CreateBuilder, ToCmyk, AddText, AddPath, ToGradient and ToLayerInput. They stay the same
        /// for the whole run.
        /// </summary>
        private bool m_cmyk;
        private string m_profilePath;

        public PdfExporterViewModel(PdfExporter model, IUndoContext context) : base(model, context)
        {
            this.Model = model;
            Name = "PDF Exporter";
        }

        public new PdfExporter Model { get; private set; }

        public string Name { get; protected set; }

        // Per-card outcomes of the last export.
        public ExportResult LastResult { get; private set; }

        public Task Export(IList<SetElement> setItems, string containerName)
        {
            // LastResult is cleared first, so when the export folder cannot be created it stays
            // null and the returned task is already complete with nothing rendered.
            LastResult = null;
            m_cleanContainerName = FileUtility.CleanFileName(containerName, String.Empty);
            m_cleanProjectName = FileUtility.CleanFileName(Globals.Instance.CurrentProject.Name, String.Empty);
            m_timestamp = DateTime.Now;
            FileNameFormatter.ResetWarnings();
            m_projectFolder = Globals.Instance.RootPath;

            if (!Model.ExportFolder.EnsureFolderExists(true))
            {
                Globals.Instance.Log.Error("Unable to create the export folder: " + Model.ExportFolder.FullPath);
                return Task.CompletedTask;
            }

            // The progress total counts copies, not set elements. For example, elements with
            // counts 2, 1 and 4 give 7, or 14 when backs are exported. ExportCard advances
            // progress once per copy to match this total.
            int total = setItems.Aggregate(0, (a, b) => a + b.Count);
            if (Model.ExportBacks)
            {
                total *= 2;
            }

            // The dialog supplies the progress reporter and the cancellation token that
            // ExportPdfAsync checks between set elements.
            return new DialogUtility().RunAsyncWithDialog(new ProgressOptions { Message = "Export", MaxValue = total, Target = (string)Model.ExportFolder },
                (p, ct) => ExportPdfAsync(setItems, p, ct));
        }

        // Renders the cards on an STA thread, since the preview control is WPF.
        protected async Task<int> ExportPdfAsync(IList<SetElement> setItems, IProgress<ProgressData> progress, CancellationToken ct)
        {
            var result = new ExportResult();
            // The result is published before rendering, so LastResult refers to the live result
            // while the run is in progress.
            this.LastResult = result;
            // PixelDensity is taken as pixels per inch unless the project base is centimetres. For
            // example, 118 px/cm becomes 299.72 dpi.
            double dpi = Globals.Instance.CurrentProject.PixelDensity;
            if (Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters)
            {
                // Convert from pixels/cm:
                dpi *= 2.54;
            }
            // PDF/X-4 forces CMYK output even when ExportCMYK is off.
            m_cmyk = Model.ExportCMYK || Model.ComplianceTarget == PdfComplianceTarget.PdfX4;
            // An empty relative path gives a null profile path. File.Exists(null) is false, so
            // CreateBuilder then embeds no ICC profile.
            m_profilePath = string.IsNullOrEmpty(Model.ColorProfile.RelativePath) ? null : Model.ColorProfile.FullPath;

            // The control and every WPF object it creates must stay on the thread that made them,
            // so all rendering, saving and dispatcher work happens inside this STA delegate. The
            // await resumes only after that thread finishes.
            await Utility.StaTask.Start(() =>
            {
                PdfDocumentBuilder document = null;
                try
                {
                    int exported = 0;
                    // One control is reused for every card. With AutoSetLayout off, setting
                    // DataSource and ItemId in ExportCard does not call ResolveLayout, so the
                    // layout that SetupControl sets explicitly is the one shown.
                    var control = new PreviewControl
                    {
                        AutoSetLayout = false,
                        CurrentLanguage = Model.Language,
                        RemoveBleed = this.Model.RemoveBleed,
                        ReportErrors = true
                    };
                    // In SingleDocument mode one builder collects every page and is saved at the
                    // end. Otherwise document stays null and ExportCard writes a file per copy.
                    if (Model.FileGrouping == PdfFileGrouping.SingleDocument)
                    {
                        document = CreateBuilder();
                    }

                    for (int i = 0; i < setItems.Count; i++)
                    {
                        // Returning here skips the document save and the post-export command; the
                        // finally block still disposes the builder.
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }

                        // Cards that cannot be resolved are recorded as failed and skipped.
                        CardResolution resolution = CardResolver.Resolve(setItems[i], Model.ExportBacks);
                        if (!resolution.IsResolved)
                        {
                            result.Record(resolution.ItemId, CardOutcome.Failed, resolution.Problem, false);
                            Globals.Instance.Log.Error(resolution.Problem);
                            continue;
                        }

                        // Each side gets a fresh view model that is released right after
                        // ExportCard. ExportCard catches its own errors, so Release runs even when
                        // a side fails.
                        LayoutViewModel frontVM = new LayoutViewModel(resolution.FrontLayout, null);
                        ExportCard(control, document, setItems, progress, result, ref exported, i, resolution.ItemId, resolution.DataSource, frontVM, false, dpi);
                        frontVM.Release();

                        if (Model.ExportBacks)
                        {
                            // When there is no back layout, progress still advances by the
                            // element's count so the dialog reaches its total. A Skipped outcome
                            // is recorded only when the resolver gives a reason.
                            if (resolution.BackLayout != null)
                            {
                                LayoutViewModel backVM = new LayoutViewModel(resolution.BackLayout, null);
                                ExportCard(control, document, setItems, progress, result, ref exported, i, resolution.ItemId, resolution.DataSource, backVM, true, dpi);
                                backVM.Release();
                            }
                            else
                            {
                                if (resolution.BackProblem != null)
                                {
                                    result.Record(resolution.ItemId, CardOutcome.Skipped, resolution.BackProblem, true);
                                    Globals.Instance.Log.Warning(resolution.BackProblem);
                                }

                                exported += setItems[i].Count;
                                progress.Report(new ProgressData(exported, result.HasErrors));
                            }
                        }
                    }

                    // The shared document is saved only when the result counts at least one
                    // exported card, so a run in which every card failed writes no file.
                    if (document != null && result.Exported > 0)
                    {
                        // The file name comes from DocumentNamePattern and the run context;
                        // ResolvePath joins it to the export folder with the .pdf extension.
                        string name = FileNameFormatter.Format(Model.DocumentNamePattern, RunContext());
                        document.Save(FileNameFormatter.ResolvePath((string)Model.ExportFolder, name, ".pdf"));
                    }

                    // The post-export command is formatted with the run context plus the export
                    // and project folders, then queued rather than run here.
                    if (!string.IsNullOrEmpty(Model.CommandLine.PostExport))
                    {
                        FileNameContext context = RunContext();
                        context.ExportFolder = (string)Model.ExportFolder;
                        context.ProjectFolder = m_projectFolder;
                        CommandLineQueue.AddCommands(FileNameFormatter.Format(Model.CommandLine.PostExport, context));
                    }

                    // Queues a shutdown at the lowest priority and then runs this thread's
                    // dispatcher, so work the rendering left queued is processed before the
                    // dispatcher stops and the STA task ends.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.SystemIdle);
                    System.Windows.Threading.Dispatcher.Run();
                }
                catch (Exception e)
                {
                    // An unexpected error ends the whole run and is recorded under the id
                    // "(export)" rather than under a card.
                    result.Record("(export)", CardOutcome.Failed, "The PDF export stopped because of an unexpected error.", false);
                    Globals.Instance.Log.Error("Unable to export the PDF file", e);
                }
                finally
                {
                    document?.Dispose();
                }
            });

            return result.Errors;
        }

        // Renders one card side and adds it to the run's document, or writes it to
        // its own file once per copy.
        private void ExportCard(PreviewControl control, PdfDocumentBuilder document, IList<SetElement> setItems,
            IProgress<ProgressData> progress, ExportResult result, ref int exported,
            int i, string itemId, DataSource dataSource, LayoutViewModel layoutVm, bool back, double dpi)
        {
            // DataSource and ItemId only feed the control's bindings here; the layout comes from
            // RenderCard.
            try
            {
                control.DataSource = dataSource;
                control.ItemId = itemId;

                // Each side is rendered once, and the same items are reused for every copy.
                List<CardItem> items = RenderCard(control, layoutVm, dpi, out double widthPt, out double heightPt);
                // Bleed is converted from layout pixels to points. For example, 36 px at 300 dpi
                // gives 36 × 72 / 300 = 8.64 pt. It is 0 when the bleed is removed, because
                // SetupControl has already cropped it.
                double bleedPt = Model.RemoveBleed ? 0 : layoutVm.Model.BleedArea * 72.0 / dpi;
                // Every mode other than SingleRender puts each item on its own optional content
                // layer.
                bool useOcgLayers = Model.LayerMode != PsdLayerMode.SingleRender;

                // first holds the path of the first file written for this side. Later copies copy
                // that file instead of building the PDF again, and a copy whose name resolves to
                // the same path, compared case-insensitively, leaves that single file alone.
                string first = null;
                for (int copy = 0; copy < setItems[i].Count; copy++)
                {
                    if (document != null)
                    {
                        document.AddCard(widthPt, heightPt, items, useOcgLayers, bleedPt);
                    }
                    else
                    {
                        FileNameContext context = CardContext(itemId, copy + 1, dataSource, back);
                        string fileName = FileNameFormatter.Format(Model.FileNamePattern, context);
                        string path = FileNameFormatter.ResolvePath((string)Model.ExportFolder, fileName, ".pdf");
                        if (first == null)
                        {
                            using (PdfDocumentBuilder single = CreateBuilder())
                            {
                                single.AddCard(widthPt, heightPt, items, useOcgLayers, bleedPt);
                                single.Save(path);
                            }
                            first = path;
                        }
                        else if (!string.Equals(first, path, StringComparison.OrdinalIgnoreCase))
                        {
                            // The true argument overwrites any file that already exists at the
                            // copy's path.
                            File.Copy(first, path, true);
                        }

                        // The per-file command gets the card context plus the file name, path and
                        // folders of this copy.
                        if (!string.IsNullOrEmpty(Model.CommandLine.PostImageExport))
                        {
                            context.FileName = fileName;
                            context.FilePath = path;
                            context.ExportFolder = (string)Model.ExportFolder;
                            context.ProjectFolder = m_projectFolder;
                            CommandLineQueue.AddCommands(FileNameFormatter.Format(Model.CommandLine.PostImageExport, context));
                        }
                    }

                    // One Exported outcome is recorded and progress advances once per copy, which
                    // keeps it in step with the total computed in Export.
                    result.Record(itemId, CardOutcome.Exported, null, back);
                    progress.Report(new ProgressData(++exported, result.HasErrors));
                }

                // The control is emptied after each side. The Invoke at SystemIdle with an empty
                // callback returns only after the dispatcher has processed the work queued at
                // higher priorities, which drains it between cards.
                control.SetLayout(null); // Release the rendered objects
                control.DataSource = null;
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, (System.Windows.Threading.DispatcherOperationCallback)delegate { return null; }, null);
            }
            catch (Exception e)
            {
                // Other cards keep exporting.
                string problem = "The " + (back ? "back of the " : string.Empty) + "card with id " + itemId + " with data source " + dataSource.Name + " and layout " + layoutVm.Model.Name + " was not exported and it was skipped";
                // Only this side is marked failed.
                result.Record(itemId, CardOutcome.Failed, problem, back);
                Globals.Instance.Log.Error(problem, e);
            }
        }

        private PdfDocumentBuilder CreateBuilder()
        {
            // The ICC bytes are read only when CMYK is on and either embedding was asked for or
            // the target is PDF/X-4, and only if the profile file exists. Otherwise the builder
            // gets null. In per-file mode this read repeats for every file written.
            bool pdfX4 = Model.ComplianceTarget == PdfComplianceTarget.PdfX4;
            byte[] icc = m_cmyk && (Model.EmbedColorProfile || pdfX4) && File.Exists(m_profilePath) ? File.ReadAllBytes(m_profilePath) : null;
            return new PdfDocumentBuilder(Model.MergeDuplicateLayerGraphics, m_cmyk, icc, pdfX4);
        }

        // The page content of one card side, in layer units when layers, text or vectors are asked for.
        private List<CardItem> RenderCard(PreviewControl control, LayoutViewModel layoutVm, double dpi, out double widthPt, out double heightPt)
        {
            var items = new List<CardItem>();
            // Fast path: the whole card becomes one image.
            if (Model.LayerMode == PsdLayerMode.SingleRender && !Model.TextAsText && !Model.VectorGraphics)
            {
                (bool turned, double w, double h) = SetupControl(control, layoutVm, dpi);
                // A turned card swaps width and height for the page size. For example, 753 × 1053
                // px at 300 dpi gives 180.72 × 252.72 pt, or the reverse when rotated.
                widthPt = (turned ? h : w) * 72.0 / dpi;
                heightPt = (turned ? w : h) * 72.0 / dpi;
                // Only this whole-card image is flattened, and only onto white when the background
                // setting asks for it.
                items.Add(ToLayerInput(CaptureBitmap(control, turned, w, h, dpi), "Card", null, Model.Background == ExportBackground.White));
                return items;
            }

            // Rendering uses a clone of the layout. Each of the clone's layers gets an enabled
            // state resolved for this data source, item and language before its view model is
            // built.
            Layout exportLayout = PsdExporterViewModel.CloneLayout(layoutVm.Model);
            var enabled = new Dictionary<Layer, bool>();
            // Every layer of the clone gets an entry, so the enabled lookups in the loop below
            // always find their keys.
            PsdExporterViewModel.ForEachLayer(exportLayout, a => enabled[a] = PsdExporterViewModel.ResolveEnabled(a, control.DataSource, control.ItemId, control.CurrentLanguage));
            LayoutViewModel exportVm = new LayoutViewModel(exportLayout, null);

            (bool rotate90, double width, double height) = SetupControl(control, exportVm, dpi);
            // Page size is derived the same way as in the fast path.
            widthPt = (rotate90 ? height : width) * 72.0 / dpi;
            heightPt = (rotate90 ? width : height) * 72.0 / dpi;

            // Control coordinates to points: the control's own turn and scale (96/dpi), then 72/96.
            Matrix toPoints = control.RenderTransform.Value;
            // The factor 0.75 is 72/96. At 300 dpi the control's scale is 0.32, so one layout
            // pixel maps to 0.32 × 0.75 = 0.24 pt, and 300 px is 72 pt.
            toPoints.Scale(0.75, 0.75);

            var elementByLayer = new Dictionary<Layer, FrameworkElement>();
            // Maps each layer to the element that draws it in the laid-out control, so the loop
            // can switch their opacities.
            PsdExporterViewModel.CollectLayerContainers(control, elementByLayer);

            // index counts only the units actually exported and feeds their generated names.
            int index = 0;
            foreach (PsdExporterViewModel.LayerUnit unit in PsdExporterViewModel.GetUnits(exportLayout, Model.LayerMode))
            {
                // A unit is skipped when its own layer or any of its ancestors is disabled.
                if (!enabled[unit.Layer] || unit.GetAncestors().Any(a => !enabled[a]))
                {
                    continue;
                }

                string name = PsdExporterViewModel.UnitName(unit.Layer, index++);
                // The unit's ancestor names become its folder path in the output.
                List<string> folder = unit.GetAncestors().Select(a => a.Name).ToList();

                // Only this unit shows: the rest of the layout is made transparent.
                var visible = new HashSet<Layer>(unit.GetAncestors());
                // The visible set holds the unit's ancestors, its own layer and all its
                // descendants. Every other mapped element is set to opacity 0, and each iteration
                // resets all of them.
                PsdExporterViewModel.ForEachLayer(unit.Layer, a => visible.Add(a));
                foreach (var kvp in elementByLayer)
                {
                    kvp.Value.Opacity = visible.Contains(kvp.Key) ? 1.0 : 0.0;
                }

                var paths = new List<VectorPath>();
                var texts = new List<TextRun>();
                // The vector route is taken only when the unit's layer has an element and its
                // entire subtree can be expressed as text or paths. Paths and text then become two
                // separate items with the same name, and a unit that draws nothing adds no item.
                // On failure the partial lists are dropped.
                if (elementByLayer.TryGetValue(unit.Layer, out FrameworkElement element)
                    && CollectVectors(element, control, toPoints, null, paths, texts))
                {
                    if (paths.Count > 0)
                    {
                        items.Add(new LayerInput { Name = name, FolderPath = folder, VectorPaths = paths });
                    }
                    if (texts.Count > 0)
                    {
                        items.Add(new LayerInput { Name = name, FolderPath = folder, TextRuns = texts });
                    }
                    continue;
                }

                // Any other unit is rendered as an image.
                control.UpdateLayout();
                items.Add(ToLayerInput(CaptureBitmap(control, rotate90, width, height, dpi), name, folder, false));
            }

            exportVm.Release();
            return items;
        }

        // Collects the text runs and paths a visual and its children draw, in points.
        // False when something in it can only be drawn as an image.
        private bool CollectVectors(Visual visual, Visual root, Matrix toPoints, Rect? clip, List<VectorPath> paths, List<TextRun> texts)
        {
            // Hidden or fully transparent elements add nothing and do not force an image.
            if (visual is UIElement ui && (ui.Visibility != Visibility.Visible || ui.Opacity == 0))
            {
                return true;
            }
            // Partial opacity, opacity masks and effects have no text or path form here, so the
            // whole unit falls back to an image.
            if (VisualTreeHelper.GetOpacity(visual) < 1 || VisualTreeHelper.GetOpacityMask(visual) != null || VisualTreeHelper.GetEffect(visual) != null)
            {
                return false;
            }
            // TransformToAncestor returns a general transform; only an affine Transform can be
            // carried into PDF coordinates.
            if (!(visual.TransformToAncestor(root) is Transform transform))
            {
                return false;
            }

            // m maps this visual's local coordinates to points: first local to the control, then
            // the control to points.
            Matrix m = transform.Value * toPoints;
            // The clip is narrowed for this visual and handed down to its children. Because Rect?
            // is a value, siblings each still start from the parent's clip.
            if (!ClipTo(VisualTreeHelper.GetClip(visual), m, ref clip))
            {
                return false;
            }

            // The visual's own drawing comes before its children, as WPF renders them, so output
            // order keeps the stacking order.
            DrawingGroup drawing = VisualTreeHelper.GetDrawing(visual);
            if (drawing != null && !CollectDrawing(drawing, m, clip, paths, texts))
            {
                return false;
            }

            // The first child that needs an image stops the walk.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                if (VisualTreeHelper.GetChild(visual, i) is Visual child && !CollectVectors(child, root, toPoints, clip, paths, texts))
                {
                    return false;
                }
            }
            return true;
        }

        private bool CollectDrawing(Drawing drawing, Matrix m, Rect? clip, List<VectorPath> paths, List<TextRun> texts)
        {
            switch (drawing)
            {
                case DrawingGroup group:
                    if (group.Opacity < 1 || group.OpacityMask != null || group.BitmapEffect != null)
                    {
                        return false;
                    }
                    // A group's own transform is applied inside the visual's matrix, and its clip
                    // is narrowed in that combined space.
                    Matrix inner = group.Transform == null ? m : group.Transform.Value * m;
                    if (!ClipTo(group.ClipGeometry, inner, ref clip))
                    {
                        return false;
                    }
                    // All stops at the first child that fails.
                    return group.Children.All(child => CollectDrawing(child, inner, clip, paths, texts));
                // Glyph runs count only when text output is on, and shapes only when vector output
                // is on. Any other drawing kind, such as an image, needs a bitmap.
                case GlyphRunDrawing glyphs:
                    return Model.TextAsText && AddText(glyphs, m, clip, texts);
                case GeometryDrawing shape:
                    return Model.VectorGraphics && AddPath(shape, m, clip, paths);
                default:
                    return false;
            }
        }

        // Narrows the clip to an axis-aligned rectangle; other clips need an image.
        private static bool ClipTo(Geometry geometry, Matrix m, ref Rect? clip)
        {
            // A missing clip leaves the current clip unchanged.
            if (geometry == null)
            {
                return true;
            }
            // Only an unrounded rectangle under a matrix without rotation or skew stays an
            // axis-aligned rectangle after transforming.
            if (!(geometry is RectangleGeometry rect) || rect.RadiusX != 0 || rect.RadiusY != 0 || m.M12 != 0 || m.M21 != 0)
            {
                return false;
            }

            Rect bounds = rect.Bounds;
            bounds.Transform(m);
            // For example, an outer clip of (0,0,100,100) and this one at (50,50,100,100)
            // intersect to (50,50,50,50).
            clip = clip.HasValue ? Rect.Intersect(clip.Value, bounds) : bounds;
            return true;
        }

        private bool AddText(GlyphRunDrawing drawing, Matrix m, Rect? clip, List<TextRun> texts)
        {
            GlyphRun run = drawing.GlyphRun;
            // A solid brush that is fully transparent adds nothing and needs no image.
            if (!(drawing.ForegroundBrush is SolidColorBrush brush) || brush.Color.A == 0 || brush.Opacity == 0)
            {
                return true;
            }
            // Text stays text only when it is fully opaque, unrotated, unskewed and uniformly
            // scaled by a positive factor. It must also have one character per glyph, run
            // horizontally and be left-to-right (even bidi level).
            if (brush.Color.A != 255 || brush.Opacity < 1 || m.M12 != 0 || m.M21 != 0 || m.M11 <= 0 || Math.Abs(m.M11 - m.M22) > 1e-9
                || run.Characters == null || run.Characters.Count != run.GlyphIndices.Count || run.IsSideways || run.BidiLevel % 2 != 0)
            {
                return false;
            }

            string family = RegisterFont(run.GlyphTypeface);
            if (family == null)
            {
                return false;
            }

            var glyphs = new List<Glyph>();
            // x walks the run's local coordinates by advance widths, and each glyph keeps only its
            // transformed x position. For example, an origin of 10 with advances 5 and 6 gives
            // local x values 10, 15 and 21.
            double x = run.BaselineOrigin.X;
            for (int k = 0; k < run.Characters.Count; k++)
            {
                glyphs.Add(new Glyph { Text = run.Characters[k].ToString(), XPt = m.Transform(new Point(x, run.BaselineOrigin.Y)).X });
                x += run.AdvanceWidths[k];
            }

            // The font size is the em size times the horizontal scale. For example, a 50 px em
            // under 0.24 gives 12 pt.
            var text = new TextRun
            {
                Glyphs = glyphs,
                BaselineYPt = m.Transform(run.BaselineOrigin).Y,
                SizePt = run.FontRenderingEmSize * m.M11,
                FontFamily = family,
                IsCmyk = m_cmyk,
                R = brush.Color.R, G = brush.Color.G, B = brush.Color.B
            };
            // CMYK values are added next to the RGB ones; text counts as text for the black-to-K
            // rule.
            if (m_cmyk)
            {
                (text.C, text.M, text.Y, text.K) = ToCmyk(brush.Color, true);
            }
            if (clip.HasValue)
            {
                (text.HasClip, text.ClipXPt, text.ClipYPt, text.ClipWPt, text.ClipHPt) = (true, clip.Value.X, clip.Value.Y, clip.Value.Width, clip.Value.Height);
            }
            texts.Add(text);
            return true;
        }

        // Registers the face's TrueType file for PDF text under its file path; null when it cannot be embedded.
        private static string RegisterFont(GlyphTypeface face)
        {
            // Fonts are keyed by file path, so each local font file is read and registered once,
            // and later runs find it already registered.
            if (!face.FontUri.IsFile || !File.Exists(face.FontUri.LocalPath))
            {
                return null;
            }

            string family = face.FontUri.LocalPath;
            if (!PdfTextFonts.IsRegistered(family, false, false))
            {
                byte[] bytes = File.ReadAllBytes(family);
                // The first four bytes are the sfnt tag; the two rejected tags are the ones named
                // in the comment below.
                string tag = Encoding.ASCII.GetString(bytes, 0, 4);
                if (tag == "OTTO" || tag == "ttcf")
                {
                    return null; // CFF outlines and collections are not TrueType faces
                }
                PdfTextFonts.Register(family, false, false, bytes);
            }
            return family;
        }

        private bool AddPath(GeometryDrawing drawing, Matrix m, Rect? clip, List<VectorPath> paths)
        {
            Brush fill = drawing.Brush;
            Pen pen = drawing.Pen;
            // Fills and strokes that are transparent or zero-width count as absent; a geometry
            // with neither adds nothing and needs no image.
            bool hasFill = fill != null && fill.Opacity > 0 && !(fill is SolidColorBrush clear && clear.Color.A == 0);
            bool hasStroke = pen != null && pen.Thickness > 0 && pen.Brush != null && pen.Brush.Opacity > 0
                && !(pen.Brush is SolidColorBrush none && none.Color.A == 0);
            if (drawing.Geometry == null || (!hasFill && !hasStroke))
            {
                return true;
            }

            // Only PathGeometry and GeometryGroup carry a fill rule here; every other geometry
            // type is treated as nonzero.
            var path = new VectorPath { EvenOdd = drawing.Geometry is PathGeometry pg ? pg.FillRule == System.Windows.Media.FillRule.EvenOdd : drawing.Geometry is GeometryGroup gg && gg.FillRule == System.Windows.Media.FillRule.EvenOdd };
            if (hasFill)
            {
                // A fill is kept as a vector only when it is an opaque solid colour or an opaque,
                // untransformed linear gradient with Pad spread. Anything else makes the unit an
                // image.
                if (fill is SolidColorBrush solid && solid.Color.A == 255 && solid.Opacity == 1)
                {
                    path.HasFill = true;
                    path.FillIsCmyk = m_cmyk;
                    (path.FR, path.FG, path.FB) = (solid.Color.R, solid.Color.G, solid.Color.B);
                    if (m_cmyk)
                    {
                        (path.FC, path.FM, path.FY, path.FK) = ToCmyk(solid.Color, false);
                    }
                }
                else if (fill is LinearGradientBrush linear && linear.Opacity == 1 && linear.SpreadMethod == GradientSpreadMethod.Pad
                    && (linear.Transform == null || linear.Transform.Value.IsIdentity) && (linear.RelativeTransform == null || linear.RelativeTransform.Value.IsIdentity)
                    && linear.GradientStops.All(s => s.Color.A == 255))
                {
                    path.Gradient = ToGradient(linear, drawing.Geometry.Bounds, m);
                }
                else
                {
                    return false;
                }
            }

            if (hasStroke)
            {
                // A stroke must be opaque and solid, undashed, with flat caps and mitre joins, to
                // stay a vector.
                if (!(pen.Brush is SolidColorBrush stroke) || stroke.Color.A != 255 || stroke.Opacity < 1
                    || (pen.DashStyle != null && pen.DashStyle.Dashes.Count > 0)
                    || pen.StartLineCap != PenLineCap.Flat || pen.EndLineCap != PenLineCap.Flat || pen.LineJoin != PenLineJoin.Miter)
                {
                    return false;
                }
                path.HasStroke = true;
                path.StrokeIsCmyk = m_cmyk;
                // Thickness is scaled by the square root of the determinant, which is the uniform
                // scale factor. For example, 4 px under a 0.24 scale gives 0.96 pt.
                path.StrokeWidthPt = pen.Thickness * Math.Sqrt(Math.Abs(m.Determinant));
                (path.SR, path.SG, path.SB) = (stroke.Color.R, stroke.Color.G, stroke.Color.B);
                if (m_cmyk)
                {
                    (path.SC, path.SM, path.SY, path.SK) = ToCmyk(stroke.Color, true);
                }
            }

            // The flattened geometry has its own transform applied; the visual's is applied here.
            var subPaths = new List<SubPath>();
            // Flattening at an absolute tolerance of 0.05 local units turns curves into line and
            // polyline segments, which is why every segment can be cast below.
            foreach (PathFigure figure in drawing.Geometry.GetFlattenedPathGeometry(0.05, ToleranceType.Absolute).Figures)
            {
                var segs = new List<Seg>();
                foreach (PathSegment segment in figure.Segments)
                {
                    IEnumerable<Point> points = segment is PolyLineSegment poly ? poly.Points : new[] { ((LineSegment)segment).Point };
                    foreach (Point point in points)
                    {
                        Point end = m.Transform(point);
                        segs.Add(new Seg { EX = end.X, EY = end.Y });
                    }
                }
                // Start points and segment ends are transformed to points; the closed flag is kept
                // with each figure.
                Point start = m.Transform(figure.StartPoint);
                subPaths.Add(new SubPath { StartX = start.X, StartY = start.Y, Segs = segs, Closed = figure.IsClosed });
            }
            path.SubPaths = subPaths;
            if (clip.HasValue)
            {
                (path.HasClip, path.ClipXPt, path.ClipYPt, path.ClipWPt, path.ClipHPt) = (true, clip.Value.X, clip.Value.Y, clip.Value.Width, clip.Value.Height);
            }
            paths.Add(path);
            return true;
        }

        private GradientFill ToGradient(LinearGradientBrush brush, Rect bounds, Matrix m)
        {
            Point start = brush.StartPoint;
            Point end = brush.EndPoint;
            // Relative points are mapped into the geometry's bounds before transforming. For
            // example, bounds (10,20,100,50) with a start of (0,0.5) and an end of (1,0.5) give
            // (10,45) and (110,45).
            if (brush.MappingMode == BrushMappingMode.RelativeToBoundingBox)
            {
                start = new Point(bounds.X + start.X * bounds.Width, bounds.Y + start.Y * bounds.Height);
                end = new Point(bounds.X + end.X * bounds.Width, bounds.Y + end.Y * bounds.Height);
            }
            start = m.Transform(start);
            end = m.Transform(end);

            var stops = new List<GradientColorStop>();
            foreach (GradientStop stop in brush.GradientStops)
            {
                var s = new GradientColorStop { Offset = stop.Offset, R = stop.Color.R, G = stop.Color.G, B = stop.Color.B };
                if (m_cmyk)
                {
                    (s.C, s.M, s.Y, s.K) = ToCmyk(stop.Color, false);
                }
                stops.Add(s);
            }
            // Both ends extend, matching the Pad spread that AddPath requires.
            return new GradientFill { IsCmyk = m_cmyk, ExtendStart = true, ExtendEnd = true, Stops = stops, X0 = start.X, Y0 = start.Y, X1 = end.X, Y1 = end.Y };
        }

        // Text and stroke blacks can go to the K plate only.
        private (double C, double M, double Y, double K) ToCmyk(Color color, bool textOrStroke)
        {
            // Only pure black text or strokes become K only, and only when BlackAsKOnly is set.
            // Fills and gradient stops always go through the profile conversion.
            if (textOrStroke && Model.BlackAsKOnly && color.R == 0 && color.G == 0 && color.B == 0)
            {
                return (0, 0, 0, 1);
            }
            return ColorManagedExporter.RgbToCmyk(color.R, color.G, color.B, m_profilePath, Model.RenderingIntent, Model.BlackPointCompensation);
        }

        // An image layer: JPEG (DCT) at the set quality, or raw samples at the set bit depth; transparency as a soft mask.
        private LayerInput ToLayerInput(RenderTargetBitmap bmp, string name, IReadOnlyList<string> folder, bool flatten)
        {
            using MagickImage image = m_cmyk
                ? ColorManagedExporter.ToCmyk(bmp, m_profilePath, Model.RenderingIntent, Model.BlackPointCompensation, flatten)
                : ColorManagedExporter.ToMagickImage(bmp);
            // In CMYK the flatten flag is handled inside the conversion. In RGB, flattening paints
            // the transparent areas white.
            if (flatten && !m_cmyk)
            {
                image.ColorAlpha(MagickColors.White);
            }

            // An image layer carries its pixel size, its colour space and whether it is stored
            // lossless.
            var input = new LayerInput
            {
                Name = name,
                FolderPath = folder,
                IsCmyk = m_cmyk,
                Lossless = Model.Compression == PdfImageCompression.Lossless,
                PixelWidth = (int)image.Width,
                PixelHeight = (int)image.Height
            };
            // The alpha channel becomes a gray soft mask whenever there is one. Raw colour samples
            // are read only for lossless output.
            using (IUnsafePixelCollection<byte> pixels = image.GetPixelsUnsafe())
            {
                if (image.HasAlpha)
                {
                    input.AlphaGray = pixels.ToByteArray("A");
                }
                if (input.Lossless)
                {
                    input.ImageBytes = pixels.ToByteArray(m_cmyk ? "CMYK" : "RGB");
                }
            }

            if (!input.Lossless)
            {
                // Alpha is switched off before JPEG encoding, since JPEG has no alpha; the mask
                // was already taken above.
                image.Alpha(AlphaAction.Off);
                image.Quality = (uint)Model.Quality;
                input.ImageBytes = image.ToByteArray(MagickFormat.Jpeg);
            }
            else if (Model.BitDepth == PsdBitDepth.Sixteen)
            {
                // Q8 samples widened to 16 bits (v * 257, big-endian).
                input.ImageBytes = input.ImageBytes.SelectMany(v => new[] { v, v }).ToArray();
                // Lossy JPEG data stays 8-bit; only raw samples are widened.
                input.BitsPerComponent = 16;
            }
            return input;
        }

        /// <summary>
        /// Sizes are in layout pixels. Removing the bleed shrinks both sides by twice the bleed:
        /// for example, 825 × 1125 with a 36 px bleed becomes 753 × 1053.
        /// </summary>
        private (bool rotate90, double width, double height) SetupControl(PreviewControl control, LayoutViewModel layoutVm, double dpi)
        {
            Layout layout = layoutVm.Model;
            double ratio = 96.0 / dpi;
            double width = layout.Width;
            double height = layout.Height;

            height = Model.RemoveBleed ? height - (layout.BleedArea * 2) : height;
            width = Model.RemoveBleed ? width - (layout.BleedArea * 2) : width;

            TransformGroup group = new TransformGroup();
            bool rotate90 = false;
            if (layout.Orientation == OrientationMode.Landscape)
            {
                // Turning 90° maps (x,y) to (−y,x), so shifting by the height moves the content
                // back into positive x. Turning −90° maps (x,y) to (y,−x) and is shifted down by
                // the width.
                if (Model.RotateLandscape == RotationType.Clockwise90)
                {
                    rotate90 = true;
                    group.Children.Add(new RotateTransform(90));
                    group.Children.Add(new TranslateTransform(height, 0));
                }
                if (Model.RotateLandscape == RotationType.CounterClockwise90)
                {
                    rotate90 = true;
                    group.Children.Add(new RotateTransform(-90));
                    group.Children.Add(new TranslateTransform(0, width));
                }
            }

            // Scaling comes after the turn and shift, so those are done in layout pixels. A layout
            // pixel then becomes 96/dpi device-independent units.
            group.Children.Add(new ScaleTransform(ratio, ratio));
            control.RenderTransform = group;
            // The control has no window, so it is measured, arranged and updated here before any
            // capture or visual-tree walk.
            control.SetLayout(layoutVm);
            control.Measure(new Size(width, height));
            control.Arrange(new Rect(new Size(width, height)));
            control.UpdateLayout();

            return (rotate90, width, height);
        }

        private RenderTargetBitmap CaptureBitmap(PreviewControl control, bool rotate90, double width, double height, double dpi)
        {
            double scale = Model.Scale;
            // Pixel size is the layout size times Scale, with the sides swapped when turned, and
            // the casts truncate. Rendering at dpi × Scale turns each 96/dpi unit back into Scale
            // pixels: for example, 753 px at Scale 2 gives 1506 pixels.
            int bitmapWidth = rotate90 ? (int)(height * scale) : (int)(width * scale);
            int bitmapHeight = rotate90 ? (int)(width * scale) : (int)(height * scale);
            var renderer = new RenderTargetBitmap(bitmapWidth, bitmapHeight, dpi * scale, dpi * scale, PixelFormats.Pbgra32);
            renderer.Render(control);
            return renderer;
        }

        // The file name context of the whole run.
        private FileNameContext RunContext()
        {
            // A new context is built on each call, so callers can add fields without affecting
            // each other.
            return new FileNameContext
            {
                Container = m_cleanContainerName,
                Project = m_cleanProjectName,
                Language = Model.Language,
                Timestamp = m_timestamp
            };
        }

        // The file name context of one card copy.
        private FileNameContext CardContext(string itemId, int copy, DataSource dataSource, bool isBack)
        {
            // Adds the card and copy fields to a fresh run context; copy numbers start at 1.
            FileNameContext context = RunContext();
            context.IsBack = isBack;
            context.DataSource = dataSource;
            context.ItemId = itemId;
            context.CopyNumber = copy;
            return context;
        }

        /// <summary>
        /// The interface members are implemented explicitly and pass through to the base view
        /// model's Properties and UndoContext.
        /// </summary>
        PropertyCollection IExporterViewModel.Properties
        {
            get { return base.Properties; }
            set { base.Properties = value; }
        }

        IUndoContext IExporterViewModel.UndoContext
        {
            get { return base.UndoContext; }
        }
    }
}
