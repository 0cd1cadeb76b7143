/*
 * Exports each resolved card of the given sets as a Photoshop file. Export fixes the per-run
 * naming state and the export folder, then runs ExportPsdAsync under a progress dialog.
 * ExportPsdAsync works on one STA thread with a single PreviewControl reused for every card, and
 * calls ExportCard for each front and, when asked, each back. ExportCard always renders a
 * composite image and, outside SingleRender, asks RenderLayers for one transparent bitmap per
 * layer unit; it writes the PSD once and copies it for the remaining copies. Problems with a card
 * are recorded in the shared ExportResult, and the loop goes on with the next item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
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

namespace Cocktail.ViewModel.Export
{
    // The PSD exporter. Renders the layout through the same visual pipeline as the
    // other exporters, then assembles a Photoshop document from the bitmaps. In
    // SingleRender mode the PSD holds the whole card as one flat image. Otherwise
    // every layer is rendered on its own with the rest of the layout made transparent,
    // and each bitmap is placed on its own PSD layer.
    internal class PsdExporterViewModel : ViewModelBase, IExporterViewModel
    {
        /// <summary>
        /// Set by Export before the render task starts and read on the STA thread by CardContext
        /// and the post-export command, so every file of one run shares these names, this timestamp
        /// and this folder.
        /// </summary>
        private string m_cleanContainerName;
        private string m_cleanProjectName;
        private DateTime m_timestamp;
        private string m_projectFolder;

        public PsdExporterViewModel(PsdExporter model, IUndoContext context) : base(model, context)
        {
            this.Model = model;
            Name = "PSD Exporter";
        }

        /// <summary>
        /// Hides the base Model with the typed exporter so its settings can be read without casts.
        /// </summary>
        public new PsdExporter Model { get; private set; }

        public string Name { get; protected set; }

        // Per-card outcomes of the last export.
        public ExportResult LastResult { get; private set; }

        public Task Export(IList<SetElement> setItems, string containerName)
        {
            // Cleared first so an early return on a folder error leaves no result from an earlier
            // run; ExportPsdAsync assigns the new one.
            LastResult = null;
            m_cleanContainerName = FileUtility.CleanFileName(containerName, String.Empty);
            m_cleanProjectName = FileUtility.CleanFileName(Globals.Instance.CurrentProject.Name, String.Empty);
            // Taken once, so every file name and the post-export command of this run use the same
            // time.
            m_timestamp = DateTime.Now;
            FileNameFormatter.ResetWarnings();
            m_projectFolder = Globals.Instance.RootPath;

            // On failure nothing is exported, the returned task is already complete and LastResult
            // stays null.
            if (!Model.ExportFolder.EnsureFolderExists(true))
            {
                Globals.Instance.Log.Error("Unable to create the export folder: " + Model.ExportFolder.FullPath);
                return Task.CompletedTask;
            }

            // The progress maximum counts written copies, for example items with 3 and 2 copies
            // give 5, or 10 with backs; the back branch in ExportPsdAsync advances by the copy
            // count even when no back is rendered, so the two stay in step.
            int total = setItems.Aggregate(0, (a, b) => a + b.Count);
            if (Model.ExportBacks)
            {
                total *= 2;
            }

            var task = new ProgressOptions { Message = "Export", MaxValue = total, Target = (string)Model.ExportFolder };
            // The dialog supplies the progress sink and the cancellation token passed into the
            // render loop.
            return new DialogUtility().RunAsyncWithDialog(task,
                (p, ct) => ExportPsdAsync(setItems, Model.ExportBacks, Model.Language, p, ct));
        }

        // Renders the cards on an STA thread, since the preview control is WPF.
        protected async Task<int> ExportPsdAsync(IList<SetElement> setItems, bool exportBacks, string language,
            IProgress<ProgressData> progress, CancellationToken ct)
        {
            var result = new ExportResult();
            this.LastResult = result;
            // The project's pixel density becomes dots per inch; with centimeter units, 118 pixels
            // per cm times 2.54 gives about 299.7 dpi.
            double dpi = Globals.Instance.CurrentProject.PixelDensity;
            if (Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters)
            {
                // Convert from pixels/cm:
                dpi *= 2.54;
            }

            await Utility.StaTask.Start(() =>
            {
                try
                {
                    int exportedImages = 0;
                    // AutoSetLayout is off because SetupControl assigns each layout itself before
                    // measuring and rendering.
                    var control = new PreviewControl
                    {
                        AutoSetLayout = false,
                        CurrentLanguage = language,
                        RemoveBleed = this.Model.RemoveBleed,
                        ReportErrors = true
                    };

                    for (int i = 0; i < setItems.Count; i++)
                    {
                        // Cancellation is checked only between set items, so the current card
                        // finishes; returning here also skips the post-export command and the
                        // dispatcher shutdown.
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }

                        // Cards that cannot be resolved are recorded as failed and skipped.
                        CardResolution resolution = CardResolver.Resolve(setItems[i], exportBacks);
                        if (!resolution.IsResolved)
                        {
                            result.Record(resolution.ItemId, CardOutcome.Failed, resolution.Problem, false);
                            Globals.Instance.Log.Error(resolution.Problem);
                            continue;
                        }

                        string itemId = resolution.ItemId;
                        DataSource dataSource = resolution.DataSource;
                        // Each side gets its own view model, released right after its card is
                        // written.
                        LayoutViewModel frontVM = new LayoutViewModel(resolution.FrontLayout, null);
                        // The counter is passed by reference so ExportCard advances the same
                        // progress count the back branch uses.
                        ExportCard(control, setItems, progress, result, ref exportedImages, i, itemId, dataSource, frontVM, false, dpi);
                        frontVM.Release();

                        if (exportBacks)
                        {
                            if (resolution.BackLayout != null)
                            {
                                LayoutViewModel backVM = new LayoutViewModel(resolution.BackLayout, null);
                                ExportCard(control, setItems, progress, result, ref exportedImages, i, itemId, dataSource, backVM, true, dpi);
                                backVM.Release();
                            }
                            else
                            {
                                // A missing back is recorded as skipped only when the resolver
                                // gave a reason; either way progress advances by the copy count.
                                if (resolution.BackProblem != null)
                                {
                                    result.Record(resolution.ItemId, CardOutcome.Skipped, resolution.BackProblem, true);
                                    Globals.Instance.Log.Warning(resolution.BackProblem);
                                }

                                exportedImages += setItems[i].Count;
                                progress.Report(new ProgressData(exportedImages, result.HasErrors));
                            }
                        }
                    }

                    // The command is formatted from the same per-run fields as the file names and
                    // only queued, after the loop has finished without cancellation.
                    if (!string.IsNullOrEmpty(Model.CommandLine.PostExport))
                    {
                        string cmd = FileNameFormatter.Format(Model.CommandLine.PostExport, new FileNameContext
                        {
                            Container = m_cleanContainerName,
                            Project = m_cleanProjectName,
                            Language = Model.Language,
                            Timestamp = m_timestamp,
                            ExportFolder = (string)Model.ExportFolder,
                            ProjectFolder = m_projectFolder
                        });
                        CommandLineQueue.AddCommands(cmd);
                    }

                    // Shutdown is queued at SystemIdle, so Run first processes the dispatcher work
                    // left by rendering and then ends this thread's dispatcher.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.SystemIdle);
                    System.Windows.Threading.Dispatcher.Run();
                }
                catch (Exception e)
                {
                    // A failure outside the per-card handling ends the whole loop and is recorded
                    // under a pseudo item id.
                    result.Record("(export)", CardOutcome.Failed, "The PSD export stopped because of an unexpected error.", false);
                    Globals.Instance.Log.Error("Unable to export the PSD file", e);
                }
            });

            // The Errors value of the result that LastResult also holds.
            return result.Errors;
        }

        // Renders one card (front or back), builds the PSD and writes it once per copy.
        private void ExportCard(PreviewControl control, IList<SetElement> setItems,
            IProgress<ProgressData> progress, ExportResult result, ref int exportedImages,
            int i, string itemId, DataSource dataSource, LayoutViewModel layoutVm, bool back, double dpi)
        {
            // Declared outside the try so the finally disposes whatever images were created, even
            // when a later step fails.
            IMagickImage<byte> flat = null;
            List<(string Name, IMagickImage<byte> Image)> layers = null;
            try
            {
                control.DataSource = dataSource;
                control.ItemId = itemId;

                // A white background flattens the whole-card image; layer renders keep their transparency.
                bool opaque = Model.Background == ExportBackground.White;
                // The composite is always rendered; in layered mode it is passed along with the
                // layers to WriteLayered.
                flat = ToMagick(RenderWholeCard(control, layoutVm, dpi), opaque);
                // SingleRender gives an empty layer list, which selects WriteFlat below.
                layers = Model.LayerMode == PsdLayerMode.SingleRender
                    ? new List<(string, IMagickImage<byte>)>()
                    : RenderLayers(control, layoutVm, dpi);

                // Render once, write the first file and copy it for the other copies.
                string first = null;
                for (int copy = 0; copy < setItems[i].Count; copy++)
                {
                    // Copy numbers given to the name pattern start at 1.
                    string fileName = FileNameFormatter.Format(Model.FileNamePattern, CardContext(itemId, copy + 1, dataSource, back));
                    string path = FileNameFormatter.ResolvePath((string)Model.ExportFolder, fileName, ".psd");

                    if (first == null)
                    {
                        // Without rendered layers the document is written flat.
                        if (layers.Count > 0)
                        {
                            PsdDocumentBuilder.WriteLayered(flat, layers, path);
                        }
                        else
                        {
                            PsdDocumentBuilder.WriteFlat(flat, path);
                        }
                        first = path;
                    }
                    else if (!string.Equals(first, path, StringComparison.OrdinalIgnoreCase))
                    {
                        // An existing file at the target path is overwritten.
                        File.Copy(first, path, true);
                    }

                    // Each copy is recorded as exported, including copies that shared the first
                    // path.
                    result.Record(itemId, CardOutcome.Exported, null, back);
                    progress.Report(new ProgressData(++exportedImages, result.HasErrors));
                }

                control.SetLayout(null); // Release the rendered objects
                control.DataSource = null;
                // An empty callback at SystemIdle priority makes the thread process pending
                // dispatcher work before the next card is rendered.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, (System.Windows.Threading.DispatcherOperationCallback)delegate { return null; }, null);
            }
            catch (Exception e)
            {
                // Other cards keep exporting.
                string problem = "The " + (back ? "back of the " : string.Empty) + "card with id " + itemId + " with data source " + dataSource.Name + " and layout " + layoutVm.Model.Name + " was not exported and it was skipped";
                result.Record(itemId, CardOutcome.Failed, problem, back);
                Globals.Instance.Log.Error(problem, e);
            }
            finally
            {
                // The images are disposed here on success and failure alike.
                flat?.Dispose();
                if (layers != null)
                {
                    foreach (var unit in layers)
                    {
                        unit.Image?.Dispose();
                    }
                }
            }
        }

        // Renders each layer as its own bitmap: all layer containers are made
        // transparent except the layer in focus and its ancestors, so one render
        // captures exactly one layer.
        private List<(string Name, IMagickImage<byte> Image)> RenderLayers(PreviewControl control, LayoutViewModel layoutVm, double dpi)
        {
            var result = new List<(string Name, IMagickImage<byte> Image)>();

            // The clone gives new Layer objects; the enabled map and the container map below are
            // both keyed by these objects, which works only because exportVm wraps the clone too.
            Layout exportLayout = CloneLayout(layoutVm.Model);
            var enabled = new Dictionary<Layer, bool>();
            // Filled for every layer at every depth, so the lookups in the loop below always find
            // their key.
            ForEachLayer(exportLayout, a => enabled[a] = ResolveEnabled(a, control.DataSource, control.ItemId, control.CurrentLanguage));
            LayoutViewModel exportVm = new LayoutViewModel(exportLayout, null);

            (bool rotate90, double width, double height) = SetupControl(control, exportVm, dpi);

            var elementByLayer = new Dictionary<Layer, FrameworkElement>();
            // Only layers whose ListViewItem exists in the visual tree after the layout pass
            // appear in the map.
            CollectLayerContainers(control, elementByLayer);

            List<LayerUnit> units = GetUnits(exportLayout, Model.LayerMode);
            int index = 0;
            foreach (LayerUnit unit in units)
            {
                // Only layers that would otherwise render produce a PSD layer, a
                // layer inside a disabled group is skipped.
                if (!enabled[unit.Layer])
                {
                    continue;
                }
                if (unit.GetAncestors().Any(a => !enabled[a]))
                {
                    continue;
                }

                // The kept set is the unit's ancestors plus its whole subtree; for a unit G inside
                // group P, P, G and all of G's children stay opaque and every other container gets
                // opacity 0.
                var visible = new HashSet<Layer>(unit.GetAncestors());
                ForEachLayer(unit.Layer, a => visible.Add(a));

                foreach (var kvp in elementByLayer)
                {
                    // Opacity 0 hides a container without changing layout, so every layer keeps
                    // its position; each pass resets all containers, undoing the previous unit's
                    // settings.
                    kvp.Value.Opacity = visible.Contains(kvp.Key) ? 1.0 : 0.0;
                }
                control.UpdateLayout();

                var bitmap = CaptureBitmap(control, rotate90, width, height, dpi);
                // Layers are not flattened so their transparency survives; the index advances only
                // for emitted units, so fallback names number the PSD layers.
                result.Add((UnitName(unit.Layer, index++), ToMagick(bitmap, false)));
            }

            // The control still shows this layout until ExportCard calls SetLayout(null).
            exportVm.Release();
            return result;
        }

        // The PSD layer name: the layer's own name when it has one, otherwise a numbered name.
        internal static string UnitName(Layer layer, int index)
        {
            if (!String.IsNullOrWhiteSpace(layer.Name))
            {
                return layer.Name;
            }

            // Index 0 gives "Layer 1".
            return "Layer " + (index + 1);
        }

        // The units of a layout, in the order the layers read on the card. In
        // FlatStack mode non-empty groups other than warps are descended into.
        internal static List<LayerUnit> GetUnits(Layout layout, PsdLayerMode mode)
        {
            // For layers A, group G holding B and C, and warp W holding D, FlatStack gives A, B
            // and C with ancestor G, and W; other modes give A, G and W.
            var result = new List<LayerUnit>();
            foreach (Layer layer in layout.Layers)
            {
                CollectUnits(layer, new List<Layer>(), mode, result);
            }
            return result;
        }

        private static void CollectUnits(Layer layer, List<Layer> ancestors, PsdLayerMode mode, List<LayerUnit> units)
        {
            // An empty group or any warp stays a single unit even in FlatStack.
            bool descend = mode == PsdLayerMode.FlatStack
                && layer is Cocktail.Model.Layers.GroupLayer group
                && !(layer is Cocktail.Model.Layers.WarpLayer)
                && group.Layers.Count > 0;

            if (descend)
            {
                // A new path list per group; siblings share that list, which is not changed
                // afterwards.
                var path = new List<Layer>(ancestors) { layer };
                foreach (Layer child in ((Cocktail.Model.Layers.GroupLayer)layer).Layers)
                {
                    CollectUnits(child, path, mode, units);
                }
            }
            else
            {
                units.Add(new LayerUnit(layer, ancestors));
            }
        }

        internal static void ForEachLayer(Layout layout, Action<Layer> action)
        {
            foreach (Layer layer in layout.Layers)
            {
                ForEachLayer(layer, action);
            }
        }

        internal static void ForEachLayer(Layer layer, Action<Layer> action)
        {
            // Pre-order: a group is visited before its children.
            action(layer);
            if (layer is Cocktail.Model.Layers.GroupLayer group)
            {
                foreach (Layer child in group.Layers)
                {
                    ForEachLayer(child, action);
                }
            }
        }

        // Round trips the layout through its own serializer to get an independent
        // copy the export can change without touching the live design.
        internal static Layout CloneLayout(Layout model)
        {
            // The new objects share no references with the live layout, so changes for the export
            // leave the design untouched.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Layout), string.Empty);
            using var ms = new System.IO.MemoryStream();
            serializer.Serialize(ms, model);
            ms.Position = 0;
            return (Layout)serializer.Deserialize(ms);
        }

        // A layer without a link is enabled; a linked value that cannot be
        // resolved falls back to the design value.
        internal static bool ResolveEnabled(Layer layer, DataSource source, string itemId, string locale)
        {
            DataLink<bool> link = layer.IsEnabled;
            if (link == null)
            {
                return true;
            }
            // Without a data source, item id or linked column the design value is used.
            if (source == null || string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(link.LinkedColumn))
            {
                return link.DesignValue;
            }

            string cell = source.GetCell(link.LinkedColumn, itemId, locale, true) as string;
            if (string.IsNullOrEmpty(cell))
            {
                return link.DesignValue;
            }

            if (link.LinkType == LinkType.Mapped)
            {
                // The first map entry whose column value equals the cell wins; its value may be a
                // bool or text that parses as one.
                ValueMap map = link.ValueMap.FirstOrDefault(m => m.ColumnValue == cell);
                if (map?.Value == null)
                {
                    return link.DesignValue;
                }
                return map.Value is bool b ? b : (bool.TryParse(map.Value.ToString(), out var mapped) ? mapped : link.DesignValue);
            }

            if (link.LinkType == LinkType.Direct)
            {
                // bool.TryParse accepts "True" or "false" in any case, but a cell of "1" falls
                // back to the design value.
                return bool.TryParse(cell, out var direct) ? direct : link.DesignValue;
            }

            // Any other link type uses the design value.
            return link.DesignValue;
        }

        /// <summary>
        /// Walks the visual tree depth-first; if two containers hold the same layer, the one found
        /// last is kept.
        /// </summary>
        internal static void CollectLayerContainers(DependencyObject root, Dictionary<Layer, FrameworkElement> map)
        {
            if (root is ListViewItem item && item.DataContext is LayerViewModel vm && vm.Model != null)
            {
                map[vm.Model] = item;
            }

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                CollectLayerContainers(VisualTreeHelper.GetChild(root, i), map);
            }
        }

        private IMagickImage<byte> ToMagick(RenderTargetBitmap bmp, bool flatten)
        {
            IMagickImage<byte> image;
            if (Model.ExportCMYK)
            {
                // A profile path is passed only when a relative path is set, otherwise null.
                string profile = string.IsNullOrEmpty(Model.ColorProfile.RelativePath) ? null : Model.ColorProfile.FullPath;
                image = ColorManagedExporter.ToCmyk(bmp, profile, Model.RenderingIntent, Model.BlackPointCompensation, flatten);
            }
            else
            {
                image = ColorManagedExporter.ToMagickImage(bmp);
                if (flatten)
                {
                    // Composite onto white.
                    image.ColorAlpha(ImageMagick.MagickColors.White);
                }
            }

            // The depth is set on both the CMYK and the RGB image.
            image.Depth = Model.BitDepth == PsdBitDepth.Eight ? 8u : 16u;
            return image;
        }

        // Sizes and renders the card as the exporter prints it and returns the bitmap.
        private RenderTargetBitmap RenderWholeCard(PreviewControl control, LayoutViewModel layoutVm, double dpi)
        {
            (bool rotate90, double width, double height) = SetupControl(control, layoutVm, dpi);
            return CaptureBitmap(control, rotate90, width, height, dpi);
        }

        private (bool rotate90, double width, double height) SetupControl(PreviewControl control, LayoutViewModel layoutVm, double dpi)
        {
            Layout layout = layoutVm.Model;
            // The layout is sized in output pixels and scaled down to 96-dpi units, so rendering
            // at the export dpi gives the pixels back: width 750 at 300 dpi gives a ratio of 0.32,
            // that is 240 units, and 240 times 300/96 is 750 pixels.
            double ratio = 96.0 / dpi;
            double width = layout.Width;
            double height = layout.Height;

            // Bleed is removed on both sides, so a height of 750 with a bleed of 36 becomes 678.
            height = Model.RemoveBleed ? height - (layout.BleedArea * 2) : height;
            width = Model.RemoveBleed ? width - (layout.BleedArea * 2) : width;

            TransformGroup group = new TransformGroup();
            bool rotate90 = false;
            if (layout.Orientation == OrientationMode.Landscape)
            {
                if (Model.RotateLandscape == RotationType.Clockwise90)
                {
                    rotate90 = true;
                    // Rotating 90 degrees clockwise moves the content to negative x; shifting by
                    // the height brings it back. The counterclockwise case shifts by the width in
                    // y. Both shifts come before the scale, so they are in layout units.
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

            group.Children.Add(new ScaleTransform(ratio, ratio));
            control.RenderTransform = group;
            control.SetLayout(layoutVm);
            // Measured and arranged at the unscaled size; the render transform shrinks only the
            // drawn output.
            control.Measure(new Size(width, height));
            control.Arrange(new Rect(new Size(width, height)));
            control.UpdateLayout();

            return (rotate90, width, height);
        }

        private RenderTargetBitmap CaptureBitmap(PreviewControl control, bool rotate90, double width, double height, double dpi)
        {
            double scale = Model.Scale;
            // A rotated card swaps the bitmap's width and height; the casts truncate fractions.
            int bitmapWidth = rotate90 ? (int)(height * scale) : (int)(width * scale);
            int bitmapHeight = rotate90 ? (int)(width * scale) : (int)(height * scale);
            // Scale raises both the pixel size and the dpi, so the content fills the larger
            // bitmap.
            var pngRenderer = new RenderTargetBitmap(bitmapWidth, bitmapHeight, dpi * scale, dpi * scale, PixelFormats.Pbgra32);
            pngRenderer.Render(control);
            return pngRenderer;
        }

        // The file name context of one card copy.
        private FileNameContext CardContext(string itemId, int copy, DataSource dataSource, bool isBack)
        {
            // Unlike the post-export context, this one carries the card and copy but no folders.
            return new FileNameContext
            {
                Container = m_cleanContainerName,
                Project = m_cleanProjectName,
                Language = Model.Language,
                Timestamp = m_timestamp,
                IsBack = isBack,
                DataSource = dataSource,
                ItemId = itemId,
                CopyNumber = copy
            };
        }

        PropertyCollection IExporterViewModel.Properties
        {
            // The explicit interface members forward to the base view model.
            get { return base.Properties; }
            set { base.Properties = value; }
        }

        IUndoContext IExporterViewModel.UndoContext
        {
            get { return base.UndoContext; }
        }

        // A layer rendered as one PSD layer, with the groups it sits in.
        internal sealed class LayerUnit
        {
            private readonly Layer m_layer;
            private readonly List<Layer> m_ancestors;

            public LayerUnit(Layer layer, List<Layer> ancestors)
            {
                m_layer = layer;
                m_ancestors = ancestors;
            }

            public Layer Layer
            {
                get { return m_layer; }
            }

            public List<Layer> GetAncestors()
            {
                // Returns the list itself, which sibling units can share.
                return m_ancestors;
            }
        }
    }
}
