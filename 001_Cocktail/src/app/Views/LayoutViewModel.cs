/*
 * View model for one layout document. It wraps a Layout model and keeps a synced collection of
 * layer view models, built per layer type by CreateLayerViewModel. It owns a fixed set of drawing
 * tools, of which ToolChanged keeps at most one current, and it handles pasting layers and
 * layouts. It saves and loads the layout as XML and renders it off-screen to a PNG. It shares
 * state through the AppSession.Instance singleton: the constructor attaches handlers to two
 * project properties, and Release must detach them and release the tools and layers before the
 * base release.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Velmetix;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Views
{
    /// <summary>
    /// The view model for the layout docuement.
    /// </summary>
    public sealed class LayoutViewModel : DocumentBase, global::IClipboardSource, IClipboardSource2, IDropTarget
    {
        #region Fields

        /// <summary>
        /// The layout.
        /// </summary>
        private Layout _layout;

        /// <summary>
        /// The current tool.
        /// </summary>
        private SelectableItem _currentTool;

        /// <summary>
        /// The tool options.
        /// </summary>
        private ObservableCollection<SelectableItem> _tools;

        /// <summary>
        /// The layers.
        /// </summary>
        private SyncedCollection<LayerVM> _layers;

        /// <summary>
        /// Both scale centers only store the value and raise a change notification; nothing else in
        /// this class reads them.
        /// </summary>
        double _scaleCenterX;
        double _scaleCenterY;
        ScrollState _scrollInfo = new ScrollState();
        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutViewModel"/> class.
        /// </summary>
        public LayoutViewModel()
            : base(null, new UndoContext(null))
        {
            // No layout is given here, so Layers stays null and no project property handlers are
            // attached; only the tools are created.
            InitializeTools();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutViewModel"/> class.
        /// </summary>
        /// <param name="layout">The layout model.</param>
        /// <param name="undoContext">The undo context.</param>
        public LayoutViewModel(Layout layout, IUndoContext undoContext)
            : base(layout, undoContext)
        {
            // The field initializer already made a ScrollState, so this replaces it with another
            // fresh instance.
            _scrollInfo = new ScrollState();
            _layout = layout;
            InitializeTools();
            // The collection is given the model's layer list, the undo context and CreateLayer,
            // which turns each layer model into a LayerVM with this document as parent.
            Layers = new SyncedCollection<LayerVM>(
                _layout.Layers, UndoContext, CreateLayer);
            // Attached before any removal can happen, so a deleted layer never stays the session's
            // selected item.
            Layers.CollectionChanged += Handle_LayersCollectionChanged;
            // These two subscriptions are mirrored in Release; the pair must stay matched, or the
            // project keeps calling into a released document.
            AppSession.Instance.MainWindowVM.Project.Properties[ResourceStrings.Lookup(66539263)].ValueChanged += Update_CurrentDPI;
            AppSession.Instance.MainWindowVM.Project.Properties[ResourceStrings.Lookup(66526303)].ValueChanged += Update_CurrentDPI;
        }


        #region Event Handlers

        void Handle_LayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Only removals matter; every removed layer is compared with the global selection.
                foreach (LayerVM oldItem in e.OldItems)
                {
                    // The object cast forces a reference comparison, so only the very instance
                    // that was removed clears the selection.
                    if ((object)AppSession.Instance.SelectedItem == oldItem)
                    {
                        AppSession.Instance.SelectedItem = null;
                    }
                }
            }
        }

        void Update_CurrentDPI(object sender, ValueChangedEventArgs e)
        {
            // When either project property changes, two of this document's own properties
            // recompute their values.
            Properties[ResourceStrings.Lookup(66527029)].UpdateValue();
            Properties[ResourceStrings.Lookup(66527009)].UpdateValue();
        }

        #endregion
        #endregion


        #region Properties

        /// <summary>
        /// Gets the layout.
        /// </summary>
        public Layout Model
        {
            get
            {
                return _layout;
            }
            set
            {
                _layout = value;
                // Setting a new model also rebuilds Properties over it with the same undo context;
                // Layers is not rebuilt here.
                Properties = new PropertyCollection(_layout, UndoContext);
                OnPropertyChanged(ResourceStrings.Lookup(66533549));
            }
        }

        /// <summary>
        /// Gets or sets the scale center X.
        /// </summary>
        /// <value>The scale center X.</value>
        public double ScaleCenterX
        {
            get { return _scaleCenterX; }
            set
            {
                _scaleCenterX = value;
                OnPropertyChanged(ResourceStrings.Lookup(66539242));
            }
        }

        /// <summary>
        /// Gets or sets the scale center Y.
        /// </summary>
        /// <value>The scale center Y.</value>
        public double ScaleCenterY
        {
            get { return _scaleCenterY; }
            set
            {
                _scaleCenterY = value;
                OnPropertyChanged(ResourceStrings.Lookup(66539289));
            }
        }


        /// <summary>
        /// Gets the layers.
        /// </summary>
        public SyncedCollection<LayerVM> Layers
        {
            get
            {
                return _layers;
            }
            set
            {
                _layers = value;
                OnPropertyChanged(ResourceStrings.Lookup(66527153));
            }
        }

        /// <summary>
        /// Gets the tool options.
        /// </summary>
        public ObservableCollection<SelectableItem> Tools
        {
            get
            {
                return _tools;
            }
            set
            {
                _tools = value;
                OnPropertyChanged(ResourceStrings.Lookup(66539276));
            }
        }
        
        /// <summary>
        /// Gets or sets the current tool.
        /// </summary>
        public SelectableItem CurrentTool
        {
            get
            {
                return _currentTool;
            }
            set
            {
                _currentTool = value;
                // The toolbar shows the new tool's properties; a null tool sets the toolbar
                // properties to null.
                AppSession.Instance.MainWindowVM.ToolBarProperties = _currentTool?.Properties;
                OnPropertyChanged(ResourceStrings.Lookup(66539320));
            }
        }


        /// <summary>
        /// Gets or sets the scroll info.
        /// </summary>
        /// <value>The scroll info.</value>
        public ScrollState ScrollInfo
        {
            get { return _scrollInfo; }
            // Unlike the other setters, this raises no change notification.
            set { _scrollInfo = value; }
        }

        /// <summary>
        /// Gets the type of the copied object.
        /// </summary>
        /// <value>The type of the copied object.</value>
        public ClipboardKind CliboardObjectType
        {
            get { return ClipboardKind.CocktailLayout; }
        }


        /// <summary>
        /// Determines whether the specified object type can be copied to this container.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if the specified object can be copied to this container; otherwise, <c>false</c>.
        /// </returns>
        public bool IsClipboardTypeSupported(ClipboardKind type)
        {
            // Both plain objects and whole layouts are accepted, matching the two cases
            // PasteObject handles.
            return type == ClipboardKind.Object ||
                type == ClipboardKind.CocktailLayout;
        }


        /// <summary>
        /// Pastes the specified copied object.
        /// </summary>
        /// <param name="o">The o.</param>
        public void PasteObject(object o)
        {
            // The layer model is added to the collection, which creates its view model; that view
            // model is then found by model reference and selected.
            if (o is Layer)
            {
                Layers.Add(o);
                LayerVM newLayer =
                    Layers.FirstOrDefault(x => x.Model == o);
                if (newLayer != null)
                {
                    newLayer.IsSelected = true;
                }
            }

            if (o is Layout)
            {
                int index;
                // The pasted layout is inserted at this layout's index, so it lands just before
                // it: with this layout at index 2, the copy takes 2 and this one moves to 3.
                index = AppSession.Instance.MainWindowVM.Project.Layouts.IndexOf(Model);
                AppSession.Instance.MainWindowVM.Project.Layouts.Insert(index, o);
                LayoutViewModel newLayout =
                    AppSession.Instance.MainWindowVM.Project.Layouts.FirstOrDefault(
                        x => x.Model == o);
                if (newLayout != null)
                {
                    newLayout.IsSelected = true;
                }
            }
        }


        /// <summary>
        /// Releases the tools and layers and detaches the event handlers.
        /// </summary>
        public override void Release()
        {
            // The same two project properties as in the constructor are unsubscribed first, so no
            // DPI update reaches a half-released document.
            AppSession.Instance.MainWindowVM.Project.Properties[ResourceStrings.Lookup(66539263)].ValueChanged -= Update_CurrentDPI;
            AppSession.Instance.MainWindowVM.Project.Properties[ResourceStrings.Lookup(66526303)].ValueChanged -= Update_CurrentDPI;
            // Each tool is unhooked before its own Release, so nothing it raises while releasing
            // reaches ToolChanged.
            foreach (SelectableItem t in Tools)
            {
                t.PropertyChanged -= ToolChanged;
                t.Release();
            }

            Tools.Clear();
            foreach (LayerVM l in Layers)
            {
                l.Release();
            }

            // Layers is released after its items and then nulled; base.Release runs last, once
            // this class's state is gone.
            Layers.Release();
            Layers = null;
            base.Release();
        }


        /// <summary>
        /// Called when the selected item in the document view changes.
        /// </summary>
        protected override void OnSelect()
        {
            // Selecting the document makes it the session's selection and current layout, and puts
            // the current tool's properties back on the toolbar.
            AppSession.Instance.SelectedItem = this;
            AppSession.Instance.MainWindowVM.SetCurrentLayout(this);
            AppSession.Instance.MainWindowVM.ToolBarProperties = _currentTool?.Properties;
            Model.CheckToolEnabledOptions();
        }
        #endregion


        #region Methods

        /// <summary>
        /// Finds the layer for a model (recursive).
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The layer VM, or null if none is found.</returns>
        internal LayerVM FindLayerByUniqueId(string id)
        {
            // Depth-first search: each layer is checked, then its children through
            // ILayerContainer, before the next sibling, so the first match in that order is
            // returned.
            foreach (LayerVM childLayer in Layers)
            {
                if (childLayer.Model.UniqueId.Equals(id))
                {
                    return childLayer;
                }

                ILayerContainer childContainer = childLayer as ILayerContainer;
                if (childContainer != null)
                {
                    LayerVM resultLayer = childContainer.FindLayerByUniqueId(id);
                    if (resultLayer != null)
                    {
                        return resultLayer;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Initializes the tools.
        /// </summary>
        protected void InitializeTools()
        {
            // Fourteen tools, each given this document; the first entry becomes the default tool.
            Tools = new ObservableCollection<SelectableItem> {
                new SelectToolDefinition(this), new PolygonTool(this),
                new RectangleTool(this), new EllipseTool(this),
                new LineTool(this), new StarToolViewModel(this), new ImageToolDefinition(this), new SvgLayerTool(this),
                new TextTool(this), new DistributeTool(this),
                new GuideTool(this), new GridTool(this), new RulerTool(this),
                new QrCodeToolItem(this)
            };
            // The first tool is selected before the handlers are attached, so this selection does
            // not reach ToolChanged and CurrentTool is set directly instead.
            Tools[0].IsSelected = true;
            CurrentTool = Tools[0];
            foreach (SelectableItem t in Tools)
            {
                t.PropertyChanged += ToolChanged;
            }
        }


        /// <summary>
        /// Creates a layer VM from a layer model.
        /// </summary>
        /// <param name="obj">The model.</param>
        /// <returns>The new layer VM.</returns>
        private LayerVM CreateLayer(object obj)
        {
            // This document is the parent of every top-level layer view model made through the
            // synced collection.
            return CreateLayerViewModel(obj, this);
        }

        /// <summary>
        /// Creates a layer VM from a layer model.
        /// </summary>
        /// <param name="obj">The model.</param>
        /// <returns>The new layer VM.</returns>
        public LayerVM CreateLayerViewModel(object obj, ViewModelBase parent)
        {
            // The first five types are tested with separate if statements; from LineLayer on, an
            // else-if chain stops at the first match. An object of none of these types yields
            // null.
            LayerVM l = null;
            RectangleLayer r = obj as RectangleLayer;
            if (r != null)
            {
                l = new RectangleLayerVM(
                    r, UndoContext, parent);
            }

            EllipseLayer e = obj as EllipseLayer;
            if (e != null)
            {
                l = new EllipseLayerViewModel(
                    e, UndoContext, parent);
            }

            PolygonLayer p = obj as PolygonLayer;
            if (p != null)
            {
                l = new PolygonLayerVM(
                    p, UndoContext, parent);
            }

            StarLayer s = obj as StarLayer;
            if (s != null)
            {
                l = new StarLayerEditor(
                    s, UndoContext, parent);
            }

            LineLayer li = obj as LineLayer;
            if (li != null)
            {
                l = new LineLayerVM(li, UndoContext, parent);
            }
            else if (obj is TextLayer tl)
            {
                l = new TextLayerViewModel(
                    tl, UndoContext, parent);
            }
            else if (obj is TextGeometryLayer tgl)
            {
                l = new TextGeometryLayerViewModel(
                    tgl, UndoContext, parent);
            }
            else if (obj is ImageLayer il)
            {
                l = new ImageLayerViewModel(
                    il, UndoContext, parent);
            }
            else if (obj is SvgLayer vl)
            {
                l = new SvgLayerVM(
                    vl, UndoContext, parent);
            }
            else if (obj is StackLayer st)
            {
                l = new StackLayerViewModel(
                    st, UndoContext, parent);
            }
            else if (obj is GridLayer gl)
            {
                l = new GridLayerProperties(
                    gl, UndoContext, parent);
            }
            else if (obj is GroupLayer gml)
            {
                l = new GroupLayerViewModel(
                    gml, UndoContext, parent);
            }
            else if (obj is QrCodeLayer qrl)
            {
                l = new QrCodeLayerVM(
                    qrl, UndoContext, parent);
            }

            return l;
        }


        /// <summary>
        /// Handles property changes on the tools.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> 
        /// instance containing the event data.</param>
        private void ToolChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only one property name, looked up from resources, is handled; all other tool
            // notifications are ignored.
            if (e.PropertyName == ResourceStrings.Lookup(66533593))
            {
                SelectableItem tool = sender as SelectableItem;
                if (tool != null)
                {
                    // keep track of the current tool
                    if (CurrentTool == tool && !tool.IsSelected)
                    {
                        CurrentTool = null;
                        return;
                    }

                    // The newly selected tool becomes current before the old one is deselected. If
                    // that deselection raises the handled notification, the re-entrant call
                    // matches neither branch, because the old tool is no longer current.
                    if (CurrentTool != tool && tool.IsSelected)
                    {
                        SelectableItem oldTool = CurrentTool;
                        CurrentTool = tool;
                        if (oldTool != null)
                        {
                            oldTool.IsSelected = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region Persistence

        /// <summary>
        /// Saves the document.
        /// </summary>
        public override bool Save(bool saveAs = false)
        {
            // A dialog is shown for Save As or when the model has no file name yet; cancelling
            // returns false and nothing is written.
            if (saveAs || string.IsNullOrEmpty(
                (string)Model.FileName))
            {
                SaveFileDialog sfd = new SaveFileDialog {
                    InitialDirectory = AppSession.Instance.RootPath,
                    FileName = Model.Name ?? ResourceStrings.Lookup(66521963),
                    DefaultExt = ResourceStrings.Lookup(66539310),
                    Filter = ResourceStrings.Lookup(66539349)
                };
                bool? dialogResult = sfd.ShowDialog();
                if (dialogResult == true)
                {
                    // The chosen name is stored on the model, announced, and the project is
                    // flagged as having untracked changes.
                    Model.FileName = (FilePath)sfd.FileName;
                    Model.OnPropertyChanged(ResourceStrings.Lookup(66523012));
                    AppSession.Instance.MainWindowVM.Project.HasUntrackedChanges = true;
                }
                else
                {
                    return false;
                }
            }

            // FileMode.Create truncates an existing file, so the whole layout is rewritten. The
            // serializer uses an empty default namespace, as Load does.
            using (FileStream fs = new FileStream((string)Model.FileName, FileMode.Create))
            {
                XmlSerializer ser = new XmlSerializer(typeof(Layout), string.Empty);
                ser.Serialize(fs, Model);
            }

            // set as saved
            UndoContext.SetSaved();
            // The undo context is marked saved only after serialization finished; an exception
            // while writing skips it and propagates.
            return true;
        }

        public void Load(string path)
        {
            // The file is opened read-only and other readers may share it.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, quotas))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(Layout), string.Empty);
                    // Assigning Model also rebuilds Properties through the setter; the layer view
                    // models are not rebuilt.
                    Model = ser.Deserialize(fs) as Layout;
                }
            }

            // The file name is set from the path actually opened, and Properties is rebuilt again
            // over the updated model.
            Model.FileName = (Cocktail.Model.FilePath)path;
            Properties = new PropertyCollection(Model, UndoContext);
        }

        internal void CheckVersion()
        {
            var v = Model.Version;
            // The version object's tests receive the file name the layout was saved to or loaded
            // from.
            v.RunTests((string)Model.FileName);
        }
        #endregion


        public void ExportImages()
        {
            SaveFileDialog sfd = new SaveFileDialog {
                DefaultExt = ResourceStrings.Lookup(66519526),
                Filter = ResourceStrings.Lookup(66539388)
            };

            if (!string.IsNullOrEmpty(AppSession.Instance.RootPath))
            {
                sfd.InitialDirectory = AppSession.Instance.RootPath;
            }

            // Nothing is exported unless the user confirms a target file.
            if (sfd.ShowDialog() == true)
            {
                string path = sfd.FileName;

                // The progress dialog gets this source, so cancellation requested through it
                // reaches the token passed to ExportPng.
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                CancellationToken cancellationToken = cancellationTokenSource.Token;

                ProgressDialog2 progressBox = new ProgressDialog2() {
                    Owner = Application.Current.MainWindow,
                    Message = ResourceStrings.Lookup(66539398) +
                    Model.Name +
                    ResourceStrings.Lookup(66539201) +
                    path +
                    ResourceStrings.Lookup(66522386)
                };

                // The export counts as a single step; the continuation reports step 1 when it
                // completes.
                progressBox.MaxValue = 1;
                progressBox.SetCancellationTokenSource(cancellationTokenSource);
                Progress<ProgressReport> progress = new Progress<ProgressReport>(progressBox.UpdateProgress);

                Task<int> t = ExportPng(path, progress, cancellationToken);
                // The continuation goes through the UI dispatcher because it updates the dialog;
                // ShowDialog below runs a nested message loop, so the invoke can run while the
                // dialog is open.
                t.ContinueWith(x => Application.Current.Dispatcher.Invoke(() =>
                {
                    // ExportPng's returned count decides the report flag and which message the
                    // dialog shows.
                    progressBox.UpdateProgress(new ProgressReport(1, t.Result > 0));
                    // Exactly one, more than one, or any other count each select their own
                    // message; every branch shows the chosen path and marks the dialog finished.
                    if (t.Result == 1)
                    {
                        progressBox.Message = ResourceStrings.Lookup(66532589);
                        progressBox.OutputMessage = path;
                        progressBox.IsFinished = true;
                    }
                    else if (t.Result > 1)
                    {
                        progressBox.Message = t.Result.ToString() +
                            ResourceStrings.Lookup(66532675);
                        progressBox.OutputMessage = path;
                        progressBox.IsFinished = true;
                    }
                    else
                    {
                        progressBox.Message = ResourceStrings.Lookup(66539179) +
                            Model.Name +
                            ResourceStrings.Lookup(66539201) +
                            path +
                            ResourceStrings.Lookup(66539255);
                        progressBox.OutputMessage = path;
                        progressBox.IsFinished = true;
                    }
                }));
                progressBox.ShowDialog();
            }
        }

        private async Task<int> ExportPng(
            string path, IProgress<ProgressReport> reporter, CancellationToken cancellationToken)
        {
            // The project's pixel density sets both the bitmap DPI and the view's scale. At 192
            // the view is scaled by 96/192 = 0.5 and each device-independent unit becomes two
            // pixels, so an 800-wide layout fills 800 pixels.
            double dpiScale = AppSession.Instance.CurrentProject.PixelDensity;
            int errorCount = 0;
            await TaskRunner.Run(() =>
            {
                // Cancellation is checked only once, before the render starts; a request after
                // that does not stop the export.
                if (cancellationToken.IsCancellationRequested) { return; }
                // A fresh view with refresh disabled and no data source renders the layout alone,
                // apart from the view on screen.
                LayoutView newVM = new LayoutView();
                newVM.SetRefreshEnabled(false);
                newVM.DataSource = null;
                newVM.ItemId = string.Empty;
                newVM.CurrentLanguage = (string)AppSession.Instance.CurrentProject.DefaultLanguage;
                newVM.RenderTransform = new ScaleTransform(96.0 / dpiScale, 96.0 / dpiScale);

                Layout layoutModel;
                // A separate view model over the same model is made for the render; its
                // constructor attaches the project handlers, so the finally block must release it.
                LayoutViewModel layoutVM = 
                    new LayoutViewModel(Model, null);
                try
                {
                    layoutModel = Model;
                    newVM.SetLayout(layoutVM);
                    // The view is not in a window, so measure, arrange and update are run by hand;
                    // without them it has no size and renders nothing.
                    newVM.Measure(new Size(layoutModel.Width, layoutModel.Height));
                    newVM.Arrange(new Rect(
                        new Size(layoutModel.Width,
                        layoutModel.Height)));
                    newVM.UpdateLayout();

                    // The casts truncate fractional layout sizes, so a width of 800.7 gives an
                    // 800-pixel bitmap.
                    RenderTargetBitmap rtbOut = new RenderTargetBitmap(
                        (int)layoutModel.Width, (int)layoutModel.Height, 
                        dpiScale, dpiScale, PixelFormats.Pbgra32);
                    rtbOut.Render(newVM);

                    PngBitmapEncoder png = new PngBitmapEncoder();
                    png.Frames.Add(BitmapFrame.Create(rtbOut));
                    // File.Create overwrites any existing file at the chosen path.
                    using (Stream stm = File.Create(path))
                    {
                        png.Save(stm);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are counted and logged rather than rethrown, so the task still
                    // completes and the continuation receives the count.
                    errorCount++;
                    AppSession.Instance.Log.Error(ResourceStrings.Lookup(66531935) + Model.Name + ResourceStrings.Lookup(66526953));
                    AppSession.Instance.Log.Error(ex.Message);
                }
                finally
                {
                    // Runs on success and failure alike, detaching the layout and releasing the
                    // temporary view model with its event handlers.
                    newVM.SetLayout(null);
                    newVM.DataContext = null;
                    layoutVM.Release();
                }
            });
            // There is one render attempt, so the count is 0 or 1; a cancelled export also returns
            // 0.
            return errorCount;
        }        
    }
}
