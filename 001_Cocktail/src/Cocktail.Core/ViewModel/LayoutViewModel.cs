/*
 * Backs one layout editor tab by wrapping a Layout model, mirroring its layers as layer view
 * models through a synced collection, owning the drawing tools and tracking which one is current.
 * It merges validation errors from its own properties and from its top-level layers into one
 * dictionary that drives HasErrors and GetErrors. The constructor that takes a model wires the
 * layer add and remove handlers and subscribes to the project's pixel density and base unit
 * properties, and Release undoes those subscriptions. It also pastes layers and layouts from the
 * clipboard, saves the model as XML to a .tlayout file and exports a rendered PNG on a separate
 * STA thread.
 */
using Velmetix.Core;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.Utility;
using Cocktail.View;
using Cocktail.ViewModel.LayoutEditor;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using static Cocktail.ViewModel.MainWindowViewModel;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel
{
    public class LayoutViewModel : TabItemViewModel, IClipboardObject, IClipboardTarget, INotifyDataErrorInfo, IExportable
    {
        /// <summary>
        /// Project-wide properties watched so that Width and Height refresh when the unit or the
        /// density changes; kept in fields so Release can unsubscribe from them.
        /// </summary>
        private Property _pixelDensityProperty;
        private Property _baseUnitsProperty;
        private Layout _model;
        private ToolViewModel _currentTool;
        private ObservableCollection<ToolViewModel> _tools;
        private SyncedCollection<LayerViewModel> _layers;
        private double _scaleCenterX;
        private double _scaleCenterY;
        private ScrollInfoViewModel _scrollInfo = new ScrollInfoViewModel();
        /// <summary>
        /// Flattened error set: errors of this layout's own properties are keyed by the property
        /// name, and layer errors by the layer name, Globals.PropValueSeperator and the layer's
        /// property name.
        /// </summary>
        private readonly Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();
        /// <summary>
        /// Stores the exact delegate attached to each layer's ErrorsChanged, so the same delegate
        /// can be detached when the layer is removed; a freshly built lambda would not match it.
        /// </summary>
        private readonly Dictionary<LayerViewModel, EventHandler<DataErrorsChangedEventArgs>> _layerErrorsChangedHandlers = new Dictionary<LayerViewModel, EventHandler<DataErrorsChangedEventArgs>>();

        /// <summary>
        /// Builds tools and validation without a model; Layers stays null here, so
        /// SetupPropertyValidation skips its layer loop.
        /// </summary>
        public LayoutViewModel() : base(null, new UndoContext(null))
        {
            InitTools();
            SetupPropertyValidation();
        }

        public LayoutViewModel(Layout model, IUndoContext undoContext) : base(model, undoContext)
        {
            _validationErrors = new Dictionary<string, ICollection<string>>();

            _model = model;

            InitTools();

            // Each model layer gets its view model from CreateLayerViewModel with this layout as
            // parent, and the Layers setter then hooks ErrorsChanged on every layer present at
            // this point.
            Layers = new SyncedCollection<LayerViewModel>(model.Layers, UndoContext, a => CreateLayerViewModel(a, this));
            // Keeps the error handlers and the merged error dictionary in step with layers that
            // are added or removed after construction.
            Layers.CollectionChanged += (a, b) =>
            {
                if (b.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (LayerViewModel removedItem in b.OldItems)
                    {
                        // Clears the global selection so it does not keep pointing at a layer that
                        // has left the layout.
                        if (Globals.Instance.SelectedItem == removedItem)
                        {
                            Globals.Instance.SelectedItem = null;
                        }
                        
                        if (_layerErrorsChangedHandlers.Remove(removedItem, out var handler))
                        {
                            removedItem.ErrorsChanged -= handler;
                        }
                        
                        // Drops every entry whose key starts with the removed layer's name
                        // followed by the separator, so all of that layer's property errors leave
                        // the merged set together.
                        foreach (KeyValuePair<string, ICollection<string>> item in _validationErrors)
                        {
                            if (item.Key.StartsWith(removedItem.Model.Name + Globals.PropValueSeperator, StringComparison.Ordinal))
                            {
                                _validationErrors.Remove(item.Key);
                            }
                        }
                    }
                }
                else if (b.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (LayerViewModel newItem in b.NewItems)
                    {
                        // The lambda captures newItem and reads its name when the event fires, so
                        // errors are filed under the layer's name at that moment.
                        EventHandler<DataErrorsChangedEventArgs> handler = (a, b) => OnErrorsChanged(a, b, newItem.Model.Name);
                        newItem.ErrorsChanged += handler;
                        _layerErrorsChangedHandlers[newItem] = handler;
                        
                        // Errors the layer already holds are copied now, because no ErrorsChanged
                        // event will report them to this handler.
                        if (newItem.HasErrors)
                        {
                            foreach (KeyValuePair<string, ICollection<string>> item in newItem.ValidationErrors)
                            {
                                var tempString = newItem.Model.Name + Globals.PropValueSeperator + item.Key;

                                _validationErrors[tempString] = item.Value;
                            }
                        }
                    }
                }

                // Raised for every collection change, including actions such as Move or Reset that
                // the branches above do not handle.
                OnPropertyChanged(nameof(HasErrors));
            };

            // When no project is loaded the chain yields null, both fields stay null and no
            // handler is attached.
            PropertyCollection globalProps = Globals.Instance?.MainWindowVM?.Project?.Properties;
            _pixelDensityProperty = globalProps?["PixelDensity"];
            _baseUnitsProperty = globalProps?["Base"];

            if (_pixelDensityProperty != null)
            {
                _pixelDensityProperty.ValueChanged += OnPixelDensityOrBaseUnitsChanged;
            }
            if (_baseUnitsProperty != null)
            {
                _baseUnitsProperty.ValueChanged += OnPixelDensityOrBaseUnitsChanged;
            }

            SetupPropertyValidation();
        }

        /// <summary>
        /// Width and Height are re-read so their shown values follow the new unit or density, and
        /// bindings on PixelsPerUnit are told to refresh.
        /// </summary>
        private void OnPixelDensityOrBaseUnitsChanged(object sender, ValueChangedEventArgs e)
        {
            Properties["Width"].UpdateValue();
            Properties["Height"].UpdateValue();
            OnPropertyChanged(nameof(PixelsPerUnit));
        }

        public Layout Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Replacing the model rebuilds Properties from the new model; the layers and the
                // validation errors are not rebuilt by this setter.
                _model = value;
                Properties = new PropertyCollection(_model, UndoContext);
                OnPropertyChanged(nameof(Model));
            }
        }

        public double ScaleCenterX
        {
            get
            {
                return _scaleCenterX;
            }
            set
            {
                _scaleCenterX = value;
                OnPropertyChanged(nameof(ScaleCenterX));
            }
        }

        public double ScaleCenterY
        {
            get
            {
                return _scaleCenterY;
            }
            set
            {
                _scaleCenterY = value;
                OnPropertyChanged(nameof(ScaleCenterY));
            }
        }

        /// <summary>
        /// Pixels per unit of the project's base unit (changes with the unit and the pixel density).
        /// </summary>
        public double PixelsPerUnit
        {
            get
            {
                // Falls back to 1.0 when there is no project, so one unit then maps to one pixel.
                return Globals.Instance?.MainWindowVM?.Project?.PixelsPerUnit ?? 1.0;
            }
        }

        public SyncedCollection<LayerViewModel> Layers
        {
            get
            {
                return _layers;
            }
            set
            {
                // Handlers are attached only for the layers present at assignment; later additions
                // go through the constructor's CollectionChanged handler. Assigning null, as
                // Release does, attaches nothing.
                _layers = value;
                OnPropertyChanged(nameof(Layers));

                if (_layers != null)
                {
                    foreach (LayerViewModel layer in _layers)
                    {
                        EventHandler<DataErrorsChangedEventArgs> handler = (a, b) => OnErrorsChanged(a, b, layer.Model.Name);
                        layer.ErrorsChanged += handler;
                        _layerErrorsChangedHandlers[layer] = handler;
                    }
                }
            }
        }

        public ObservableCollection<ToolViewModel> Tools
        {
            get { return _tools; }
            set
            {
                _tools = value;
                OnPropertyChanged(nameof(Tools));
            }
        }

        public ToolViewModel CurrentTool
        {
            get { return _currentTool; }
            set
            {
                // The current tool's property set is pushed to the main window's tool bar; a null
                // tool clears it.
                _currentTool = value;
                if (Globals.Instance?.MainWindowVM != null)
                {
                    Globals.Instance.MainWindowVM.ToolBarProperties = _currentTool?.Properties;
                }
                OnPropertyChanged(nameof(CurrentTool));
            }
        }

        public ScrollInfoViewModel ScrollInfo
        {
            get
            {
                return _scrollInfo;
            }
            set
            {
                _scrollInfo = value;
            }
        }

        /// <summary>
        /// Places the layer inside the group that LayerOperations.GetTargetGroup returns when there
        /// is one and it accepts the layer, returning the matching child view model. Otherwise it
        /// adds the layer at top level, selects its view model and returns it, or returns null if
        /// no view model was built.
        /// </summary>
        public LayerViewModel AddLayer(Layer layer)
        {
            BaseGroupLayerViewModel edit = LayerOperations.GetTargetGroup();

            if (edit != null && LayerOperations.AddLayerToGroup(edit, layer))
            {
                return edit.ChildLayers.FirstOrDefault(a => a.Model == layer);
            }
            else
            {
                Layers.Add(layer);

                var layerVm = Layers.FirstOrDefault(a => a.Model == layer);

                if (layerVm != null)
                {
                    layerVm.IsSelected = true;
                }

                return layerVm;
            }
        }

        /// <summary>
        /// Moves a layer that was already added at top level into the target group. Returns false
        /// only when there is no target group; if the group refuses the layer, it is added back at
        /// the end of the top level and selected, and true is still returned.
        /// </summary>
        public bool MoveNewLayerToActiveGroup(Layer layer)
        {
            BaseGroupLayerViewModel edit = LayerOperations.GetTargetGroup();
            
            if (edit == null)
            {
                return false;
            }

            // The layer leaves the top-level collection before the group add, so its model is held
            // in one collection at a time.
            Layers.Remove(layer);
            if(!LayerOperations.AddLayerToGroup(edit, layer))
            {
                Layers.Add(layer);

                var layerVm = Layers.FirstOrDefault(a => a.Model == layer);

                if (layerVm != null)
                {
                    layerVm.IsSelected = true;
                }
            }
            return true;
        }

        public ClipboardType CliboardObjectType
        {
            get { return ClipboardType.CocktailLayout; }
        }
        
        /// <summary>
        /// Accepts only the generic clipboard kind and the layout kind.
        /// </summary>
        public bool CanPaste(ClipboardType clipboardType)
        {
            return clipboardType == ClipboardType.Everything || clipboardType == ClipboardType.CocktailLayout;
        }

        /// <summary>
        /// A Layer is appended to this layout and its view model selected. A Layout is inserted
        /// into the project's layout list at this layout's index, which places it just before this
        /// one, and its view model is selected. Objects of any other type are ignored.
        /// </summary>
        public void Paste(object obj)
        {
            if (obj is Layer)
            {
                Layers.Add(obj);

                var layerVm = Layers.FirstOrDefault(a => a.Model == obj);

                if (layerVm != null)
                {
                    layerVm.IsSelected = true;
                }
            }

            if (obj is Layout)
            {
                int index = Globals.Instance.MainWindowVM.Project.Layouts.IndexOf(this.Model);
                Globals.Instance.MainWindowVM.Project.Layouts.Insert(index, obj);

                var layoutVm = Globals.Instance.MainWindowVM.Project.Layouts.FirstOrDefault(a => a.Model == obj);

                if (layoutVm != null)
                {
                    layoutVm.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Detaches the handlers added in the constructor and InitTools so the project properties
        /// and tools no longer call into this view model, then releases each tool, each layer and
        /// the synced collection before the base class.
        /// </summary>
        public override void Release()
        {
            if (_pixelDensityProperty != null)
            {
                _pixelDensityProperty.ValueChanged -= OnPixelDensityOrBaseUnitsChanged;
                _pixelDensityProperty = null;
            }
            if (_baseUnitsProperty != null)
            {
                _baseUnitsProperty.ValueChanged -= OnPixelDensityOrBaseUnitsChanged;
                _baseUnitsProperty = null;
            }

            // Tools.Clear runs after every tool is released, leaving an empty collection rather
            // than null.
            foreach (ToolViewModel tool in Tools)
            {
                tool.PropertyChanged -= OnToolPropertyChanged;
                tool.Release();
            }
            Tools.Clear();

            foreach (LayerViewModel layer in Layers)
            {
                layer.Release();
            }
            Layers.Release();
            Layers = null;

            base.Release();
        }

        /// <summary>
        /// Selecting the tab makes this layout the global selection and the main window's active
        /// layout, shows the current tool's properties, and lets the model add its default colors
        /// to the palette.
        /// </summary>
        protected override void OnSelected()
        {
            Globals.Instance.SelectedItem = this;
            Globals.Instance.MainWindowVM.SelectedLayoutVM = this;
            Globals.Instance.MainWindowVM.ToolBarProperties = _currentTool?.Properties;
            Model.AddDefaultColorsToPalette();
        }

        /// <summary>
        /// Walks the top-level layers in order; when a group's own id does not match, FindLayer
        /// searches inside that group. The first match wins, and null comes back when nothing
        /// matches. string.Equals compares ordinally.
        /// </summary>
        public LayerViewModel GetLayerById(string uniqueId)
        {
            foreach (LayerViewModel item in Layers)
            {
                if (item.Model.UniqueId.Equals(uniqueId))
                {
                    return item;
                }
                else if (item is BaseGroupLayerViewModel group)
                {
                    var nested = group.FindLayer(uniqueId);
                    if (nested != null)
                    {
                        return nested;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates one view model per tool kind, then selects the first one and makes it current
        /// before the PropertyChanged handlers are attached, so that first IsSelected change never
        /// reaches OnToolPropertyChanged.
        /// </summary>
        protected void InitTools()
        {
            Tools = new ObservableCollection<ToolViewModel>
            {
                new SelectToolViewModel(this),
                new TextToolViewModel(this),
                new TextGeometryToolViewModel(this),
                new ImageToolViewModel(this),
                new SvgToolViewModel(this),
                new RectangleToolViewModel(this),
                new EllipseToolViewModel(this),
                new PolygonToolViewModel(this),
                new StarToolViewModel(this),
                new LineToolViewModel(this),
                new ShapeToolViewModel(this),
                new QrCodeToolViewModel(this),
                new GroupToolViewModel(this),
                new GridToolViewModel(this),
                new StackToolViewModel(this),
                new WarpToolViewModel(this)
            };
            Tools[0].IsSelected = true;
            CurrentTool = Tools[0];
            foreach (ToolViewModel tool in Tools)
            {
                tool.PropertyChanged += OnToolPropertyChanged;
            }
        }

        /// <summary>
        /// Maps a model layer to its view model type and returns null for an unknown type or null
        /// input. The first four tests are separate ifs, and the rest form one else-if chain
        /// starting at LineLayer. Within the chain only the earliest matching test applies, so
        /// StackLayer, GridLayer and WarpLayer are tried before GroupLayer; across the separate
        /// tests, the last matching assignment wins.
        /// </summary>
        public LayerViewModel CreateLayerViewModel(object obj, ViewModelBase parent)
        {
            LayerViewModel result = null;

            var rectangleLayer = obj as RectangleLayer;
            if (rectangleLayer != null)
            {
                result = new RectangleLayerViewModel(rectangleLayer, UndoContext, parent);
            }

            var ellipseLayer = obj as EllipseLayer;
            if (ellipseLayer != null)
            {
                result = new EllipseLayerViewModel(ellipseLayer, UndoContext, parent);
            }

            var polygonLayer = obj as PolygonLayer;
            if (polygonLayer != null)
            {
                result = new PolygonLayerViewModel(polygonLayer, UndoContext, parent);
            }

            var starLayer = obj as StarLayer;
            if (starLayer != null)
            {
                result = new StarLayerViewModel(starLayer, UndoContext, parent);
            }

            var lineLayer = obj as LineLayer;
            if (lineLayer != null)
            {
                result = new LineLayerViewModel(lineLayer, UndoContext, parent);
            }
            else if (obj is TextLayer textLayer)
            {
                result = new TextLayerViewModel(textLayer, UndoContext, parent);
            }
            else if (obj is TextGeometryLayer textGeometryLayer)
            {
                result = new TextGeometryLayerViewModel(textGeometryLayer, UndoContext, parent);
            }
            else if (obj is ImageLayer imageLayer)
            {
                result = new ImageLayerViewModel(imageLayer, UndoContext, parent);
            }
            else if (obj is SvgLayer svgLayer)
            {
                result = new SvgLayerViewModel(svgLayer, UndoContext, parent);
            }
            else if (obj is StackLayer stackLayer)
            {
                result = new StackLayerViewModel(stackLayer, UndoContext, parent);
            }
            else if (obj is GridLayer gridLayer)
            {
                result = new GridLayerViewModel(gridLayer, UndoContext, parent);
            }
            else if (obj is WarpLayer warpLayer)
            {
                result = new WarpLayerViewModel(warpLayer, UndoContext, parent);
            }
            else if (obj is GroupLayer groupLayer)
            {
                result = new GroupLayerViewModel(groupLayer, UndoContext, parent);
            }
            else if (obj is QrCodeLayer qrCodeLayer)
            {
                result = new QrCodeLayerViewModel(qrCodeLayer, UndoContext, parent);
            }
            else if (obj is ShapeLayer shapeLayer)
            {
                result = new ShapeLayerViewModel(shapeLayer, UndoContext, parent);
            }

            return result;
        }

        /// <summary>
        /// Keeps at most one tool selected. Deselecting the current tool leaves no current tool;
        /// selecting another tool makes it current and then deselects the previous one. That
        /// deselection raises IsSelected again, but previous is then neither current nor selected,
        /// so neither branch matches and the chain ends.
        /// </summary>
        private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ToolViewModel.IsSelected))
            {
                ToolViewModel toolViewModel = sender as ToolViewModel;
                if (toolViewModel != null)
                {
                    if (CurrentTool == toolViewModel && !toolViewModel.IsSelected)
                    {
                        CurrentTool = null;

                    }
                    else if (CurrentTool != toolViewModel && toolViewModel.IsSelected)
                    {
                        ToolViewModel previous = CurrentTool;
                        // CurrentTool is switched before previous is deselected; the reverse order
                        // would first hit the branch that sets CurrentTool to null, clearing the
                        // tool bar for a moment.
                        CurrentTool = toolViewModel;
                        if (previous != null)
                        {
                            previous.IsSelected = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks for a path when saving as or when the model has no file name yet, and returns false
        /// with nothing written if the dialog is cancelled. Choosing a new path updates the model's
        /// FileName and sets the project's HasUntrackedChanges flag.
        /// </summary>
        public override bool Save(bool saveAs = false)
        {
            if (saveAs || string.IsNullOrEmpty((string)_model.FileName))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = Globals.Instance.RootPath;
                saveFileDialog.FileName = _model.Name ?? "Layout";
                saveFileDialog.DefaultExt = ".tlayout";
                saveFileDialog.Filter = "Template Layout files (.tlayout)|*.tlayout";

                if (saveFileDialog.ShowDialog() == true)
                {
                    _model.FileName = (FilePath)saveFileDialog.FileName;
                    _model.OnPropertyChanged(nameof(Cocktail.Model.Layout.FileName));
                    Globals.Instance.MainWindowVM.Project.HasUntrackedChanges = true;
                }
                else
                {
                    return false;
                }
            }

            try
            {
                // ResilientFile.Write receives a callback that serializes into the stream it
                // supplies. Any exception is logged and reported as false, leaving the undo
                // context's saved mark unchanged.
                ResilientFile.Write((string)_model.FileName, stream => WriteXml(stream));
            }
            catch (Exception ex)
            {
                Globals.Instance.Log.Error($"Unable to save '{_model.Name ?? "Unnamed"}' to '{(string)_model.FileName}'.", ex);
                return false;
            }

            // The undo context records the saved point only after a successful write.
            UndoContext.SetSaved();
            return true;
        }

        private void WriteXml(Stream stream)
        {
            // The empty string is passed as the default XML namespace of the serializer.
            XmlSerializer serializer = new XmlSerializer(typeof(Layout), string.Empty);
            serializer.Serialize(stream, Model);
        }

        internal void CheckVersion()
        {
            _model.Version.CheckVersion((string)_model.FileName);
        }

        /// <summary>
        /// Asks for a PNG path, starts the render in the background and shows a modal progress
        /// dialog that holds the cancellation source. The continuation reports the outcome through
        /// the UI dispatcher, because dialog members may only be touched on the UI thread.
        /// </summary>
        public void Export()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.DefaultExt = ".png";
            saveFileDialog.Filter = "Png files (.png)|*.png";

            if (!string.IsNullOrEmpty(Globals.Instance.RootPath))
            {
                saveFileDialog.InitialDirectory = Globals.Instance.RootPath;
            }

            if (saveFileDialog.ShowDialog() == true)
            {
                var path = saveFileDialog.FileName;
                var cts = new CancellationTokenSource();
                var ct = cts.Token;

                App.Views.ProgressDialog dialog;
                dialog = new App.Views.ProgressDialog() { Owner = Application.Current.MainWindow, Message = $"Generating Layout {Model.Name} and save it to {path}.", MaxValue = 1 };
                dialog.SetCancellationSource(cts);

                var progress = new Progress<ProgressData>(data => dialog.UpdateProgress(data));

                var t = ExportImageAsync(path, progress, ct);
                // The progress bar is filled to 1, flagged as an error when Result is positive.
                // Result 0 shows success, a value above 1 shows an error count, and the remaining
                // case shows a failure message that points to the log file.
                t.ContinueWith(a => { Application.Current.Dispatcher.Invoke(new Action(() => { dialog.UpdateProgress(new ProgressData(1, (a.Result > 0))); if (a.Result == 0) { dialog.Message = $"Layout exported succesfully."; dialog.Target = path; dialog.IsFinished = true; } else if (a.Result > 1) { dialog.Message = $"{a.Result.ToString()} error(s) have occured."; dialog.Target = path; dialog.IsFinished = true; } else { dialog.Message = $"Unable to generate layout '{Model.Name}' and save it to {path}. See the log-file for more info."; dialog.Target = path; dialog.IsFinished = true; } })); });

                // ShowDialog runs a nested message loop, so the continuation's Dispatcher.Invoke
                // still gets processed while this call waits.
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Renders the layout off-screen on an STA thread, as WPF visuals require, and writes the
        /// result as PNG. Returns 1 if rendering or writing threw and 0 otherwise. The pixel
        /// density is read once, before the thread starts.
        /// </summary>
        async private Task<int> ExportImageAsync(string path, IProgress<ProgressData> progress, CancellationToken cancellationToken)
        {
            bool threadExceptionOccurred = false;

            double pixelDensity = Globals.Instance.CurrentProject.PixelDensity;
            await StaTask.Start(() =>
            {
                // A cancellation that is already requested skips the render entirely, and nothing
                // is written.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The 96/density scale cancels the bitmap's DPI scaling so that one model unit
                // becomes one pixel; at 300 dpi the transform is 0.32 and the bitmap scales by
                // 300/96 = 3.125, giving 1.
                var preview = new PreviewControl()
                {
                    AutoSetLayout = false,
                    DataSource = null,
                    ItemId = string.Empty,
                    CurrentLanguage = (string)Globals.Instance.CurrentProject.DefaultLanguage,
                    RenderTransform = new ScaleTransform(96.0 / pixelDensity, 96.0 / pixelDensity)
                };

                // A second view model over the same model feeds the preview and is released in
                // finally, leaving this tab's instance untouched.
                LayoutViewModel layout = new LayoutViewModel(Model, null);
                try
                {
                    Layout model = Model;
                    preview.SetLayout(layout);
                    // The control is never shown, so layout is forced by hand; otherwise it has no
                    // size when rendered.
                    preview.Measure(new Size(model.Width, model.Height));
                    preview.Arrange(new Rect(new Size(model.Width, model.Height)));
                    preview.UpdateLayout();
                    // Width and Height are truncated to whole pixels, so a width of 800.7 gives
                    // 800 columns.
                    RenderTargetBitmap rtb = new RenderTargetBitmap((int)model.Width, (int)model.Height, pixelDensity, pixelDensity, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(preview);
                    PngBitmapEncoder pngImage = new PngBitmapEncoder();
                    pngImage.Frames.Add(BitmapFrame.Create(rtb));
                    using (Stream fileStream = File.Create(path))
                    {
                        pngImage.Save(fileStream);
                    } 
                }
                catch (Exception ex)
                {
                    threadExceptionOccurred = true;
                    Globals.Instance.Log.Error($"Unable to export image for layout '{Model.Name}'.", ex);
                }
                finally
                {
                    // Runs on success and after a logged failure alike, detaching the preview from
                    // the temporary view model before that view model is released.
                    preview.SetLayout(null);
                    preview.DataContext = null;
                    layout.Release();
                }
            });

            return threadExceptionOccurred ? 1 : 0;
        }

        public Dictionary<string, ICollection<string>> ValidationErrors => _validationErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Rebuilds the merged error set from scratch. Each own property gets an ErrorsChanged
        /// handler and, if it already has errors, an entry under its own key; each top-level
        /// layer's current errors are copied under its layer-prefixed key. Every call attaches
        /// another handler to each property.
        /// </summary>
        public void SetupPropertyValidation()
        {
            _validationErrors.Clear();

            // Properties may be null, in which case the loop runs over an empty sequence.
            foreach (KeyValuePair<string, Property> entry in Properties ?? Enumerable.Empty<KeyValuePair<string, Property>>())
            {
                var check = entry.Value;

                check.ErrorsChanged += (a, b) => OnErrorsChanged(a, b, entry.Key);

                if (check.HasErrors)
                {
                    // Add would throw on a duplicate key; the Clear above ensures each property
                    // key enters only once from this loop.
                    _validationErrors.Add(entry.Key, (ICollection<string>)check.GetErrors(string.Empty));
                    OnPropertyChanged(nameof(HasErrors));
                }
            }

            // No layer handlers are attached here; the Layers setter and the CollectionChanged
            // handler do that.
            foreach (LayerViewModel layer in Layers ?? Enumerable.Empty<LayerViewModel>())
            {
                if (layer.HasErrors)
                {
                    foreach (KeyValuePair<string, ICollection<string>> item in layer.ValidationErrors)
                    {
                        var tempString = layer.Model.Name + Globals.PropValueSeperator + item.Key;

                        _validationErrors[tempString] = item.Value;
                    }
                    OnPropertyChanged(nameof(HasErrors));
                }
            }
        }

        /// <summary>
        /// A null or empty name, or a name with no entry, returns null rather than the whole set; a
        /// layer error is found only by its full prefixed key.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
            {
                return null;
            }

            return _validationErrors[propertyName];
        }

        public bool HasErrors => _validationErrors.Count > 0;

        /// <summary>
        /// propName is a property key when the sender is a Property, and a layer name when the
        /// sender is a layer. A Property entry is refreshed from Properties[propName] or removed
        /// once it has no errors. For a layer named Title reporting Width, the key is Title, the
        /// separator and Width, set from layer.GetErrors or removed when that returns null.
        /// </summary>
        private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e, string propName)
        {
            if (sender is Property property)
            {
                if (Properties[propName].HasErrors)
                {
                    _validationErrors[propName] = (ICollection<string>)Properties[propName].GetErrors(e.PropertyName);
                }
                else
                {
                    _validationErrors.Remove(propName);
                }
            }
            else if (sender is LayerViewModel layer)
            {
                var tempstring = propName + Globals.PropValueSeperator + e.PropertyName;
                
                if (layer.GetErrors(e.PropertyName) != null)
                {
                    _validationErrors[tempstring] = (ICollection<string>)layer.GetErrors(e.PropertyName);
                }
                else
                {
                    _validationErrors.Remove(tempstring);
                }
            }

            // Raised after every update so bindings on HasErrors re-read whether any entry is
            // left.
            OnPropertyChanged(nameof(HasErrors));
        }
    }
}
