/*
 * Wraps an ExportProfile model for editing. It keeps a synced collection of layout exporter map
 * view models and a view model for the profile's default exporter, whose class is chosen from the
 * runtime type of the model's exporter. The constructor builds the map collection through a
 * factory, builds the default exporter view model, then subscribes to the DefaultExporter property
 * entry so later changes rebuild it. Profiles are read from and written to XML with XmlSerializer.
 * Save asks for a path when none is set, and CloneProfile copies only the default exporter, by
 * serialising it through memory.
 */
using Cocktail.Model;
using Cocktail.Model.Export;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace App.Views
{
    public sealed class ExportProfileVM : ProfileViewModelBase, IExporterViewModel, IClipboardSource
    {
        private SyncedCollection<LayoutExporterMapViewModel> exporterMaps;
        private ExportProfile model;
        /// <summary>
        /// Built by UpdateDefaultExporter; stays null until the model holds one of the two handled
        /// exporter types.
        /// </summary>
        private IExporterViewModel defaultExporter;
        private Boolean isLocked;

        public ExportProfileVM(
            ExportProfile model,
            IUndoContext undoContext
        ) : base(model, undoContext) {
            // Profiles start locked; nothing in this class clears the flag, so it changes only
            // through the public IsLocked setter.
            this.isLocked = true;
            this.Model = model;
            // The collection is built over model.LayoutExporterMaps with LayoutExporterMap_Factory
            // as its item factory, and it shares this profile's undo context.
            this.SetLayoutExporterMaps(new SyncedCollection<LayoutExporterMapViewModel>(
                model.LayoutExporterMaps,
                this.UndoContext,
                this.LayoutExporterMap_Factory
            ));

            // Set per type values
            this.UpdateDefaultExporter();
            // Subscribing after the first UpdateDefaultExporter call means the initial build
            // happens once, directly, and later value changes of that property entry rebuild it
            // through OnDefaultExporterTypeChanged.
            this.Properties[nameof(this.DefaultExporter)].ValueChanged += OnDefaultExporterTypeChanged;
        }

        // --------------
        // Public members
        // --------------

        public ExportProfile Model { get => this.model; set { this.model = value; OnPropertyChanged(); } }

        public Boolean IsLocked { get => this.isLocked; set { this.isLocked = value; OnPropertyChanged(); } }

        public IExporterViewModel DefaultExporter {
            get => this.defaultExporter;
            protected set {
                this.defaultExporter = value;
                OnPropertyChanged();
            }
        }

        // ------------------
        // Non-public members
        // ------------------

        // Sets the default exporter view model based on the type of the model's default exporter
        private void UpdateDefaultExporter() {
            // Only ImagesExporter and ImageSheetExporter get a view model. For a null exporter or
            // any other type, DefaultExporter keeps its previous value, which is null on the first
            // build.
            ModelBase exporter = this.Model.DefaultExporter;
            if (exporter != null)
            {
                if (exporter is ImagesExporter imagesExport)
                {
                    this.DefaultExporter = new ImagesExporterViewModel(
                        imagesExport,
                        base.UndoContext
                    );
                }
                else if (exporter is ImageSheetExporter imageSheetExport)
                {
                    this.DefaultExporter = new ImageSheetExporterViewModel(
                        imageSheetExport,
                        base.UndoContext
                    );
                }
            }
        }

        // --------------
        // Public members
        // --------------

        internal SyncedCollection<LayoutExporterMapViewModel> GetLayoutExporterMaps() => this.exporterMaps;

        private void SetLayoutExporterMaps(SyncedCollection<LayoutExporterMapViewModel> value) => this.exporterMaps = value;

        /// <summary>
        /// Tags clipboard copies of this view model as an export profile.
        /// </summary>
        public ClipboardObjectKind CliboardObjectType => ClipboardObjectKind.CocktailExportProfile;

        /// <summary>
        /// Returns null for any item that is not a LayoutExporterMap.
        /// </summary>
        private LayoutExporterMapViewModel LayoutExporterMap_Factory(Object o) {
            if (o is LayoutExporterMap exporterMap)
            {
                return new LayoutExporterMapViewModel(exporterMap, this.UndoContext);
            }
            return null;
        }

        /// <returns>Returns the newly opened profile</returns>
        public static ExportProfileVM LoadFromFile(String path, IUndoContext undoContext) {
            // The file is opened read-only and shared for reading, and the reader uses default
            // XmlDictionaryReaderQuotas.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
            {
                // Uses the same type and empty default namespace as the serialiser in Save, so
                // files written by Save load here.
                XmlSerializer serialiser = new XmlSerializer(typeof(ExportProfile), String.Empty);
                return new ExportProfileVM(serialiser.Deserialize(reader) as ExportProfile, undoContext);
            }
        }

        /// <summary>
        /// Returns false only when the user cancels the dialog. Otherwise it writes the model and
        /// marks the undo context saved; exceptions from writing propagate to the caller.
        /// </summary>
        public override Boolean Save(Boolean saveAs = false) {
            // A dialog is shown when saveAs is set or the model has no file name yet, so Save() on
            // a profile that was never saved behaves like Save(true).
            if (saveAs || String.IsNullOrEmpty((String)this.Model.FileName))
            {
                // Save a new file
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
                {
                    InitialDirectory = AppSession.Instance.RootPath,
                    FileName = this.Model.Name ?? "New Export",
                    DefaultExt = ".xml",
                    Filter = "Export profiles (*.xml) | *.xml"
                };

                // Show save file dialog box
                if (sfd.ShowDialog() == true)
                {
                    // After a path is chosen, a Name change is raised on the model and the open
                    // project is flagged as having untracked changes.
                    this.Model.FileName = (FilePath)sfd.FileName;
                    this.Model.OnPropertyChanged(nameof(this.Model.Name));
                    AppSession.Instance.MainWindowVM.Project.HasUntrackedChanges = true;
                }
                else
                {
                    return false;
                }
            }

            // FileMode.Create replaces any existing file at that path.
            using (FileStream fs = new FileStream((String)this.Model.FileName, FileMode.Create))
            {
                XmlSerializer serialiser = new XmlSerializer(typeof(ExportProfile), String.Empty);
                serialiser.Serialize(fs, this.Model);
            }

            // Reached only after serialisation completes, so a failed write leaves the undo
            // context unsaved.
            base.UndoContext.SetSaved();
            return true;
        }

        /// <summary>
        /// Deep-copies only the default exporter, by round-tripping it through XML. The clone gets
        /// the same DefaultExporterType and a fresh UndoContext, so its edits are not recorded in
        /// this profile's undo history; Name, FileName and LayoutExporterMaps are not copied.
        /// </summary>
        public ExportProfileVM CloneProfile() {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serialiser = new XmlSerializer(typeof(Exporter), String.Empty);
                serialiser.Serialize(ms, this.Model.DefaultExporter);
                // Rewind so Deserialize reads from the start of what was just written.
                ms.Position = 0;
                Exporter exporter = serialiser.Deserialize(ms) as Exporter;
                return new ExportProfileVM(
                    new ExportProfile
                    {
                        DefaultExporterType = this.Model.DefaultExporterType,
                        DefaultExporter = exporter
                    },
                    new UndoContext(null)
                );
            }
        }

        /// <summary>
        /// Delegates to the default exporter view model, so DefaultExporter must already be built,
        /// which needs the model's exporter to be one of the two handled types.
        /// </summary>
        public void ExportSetElements(IList<SetElement> outputTypes, String defaultType) {
            this.DefaultExporter.ExportSetElements(outputTypes, defaultType);
        }

        /// <summary>
        /// Exposes the base property collection and undo context through IExporterViewModel, so
        /// this profile can be used wherever an exporter view model is expected.
        /// </summary>
        PropertyCollection IExporterViewModel.Properties { get => base.Properties; set => base.Properties = value; }

        IUndoContext IExporterViewModel.GetUndoContext() => base.UndoContext;

        private void OnDefaultExporterTypeChanged(Object? sender, ValueChangedEventArgs e) {
            UpdateDefaultExporter();
        }
    }

}
