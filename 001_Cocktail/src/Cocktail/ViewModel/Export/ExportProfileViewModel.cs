/*
 * Wraps an ExportProfile so it can be edited, saved to a .cex XML file, copied, pasted and used to
 * export cards. The constructor mirrors the model's layout-exporter maps into a synced collection
 * of view models. It also builds a default exporter view model from the model, and rebuilds it
 * whenever the DefaultExporterType property changes. Export hands each card to the first map whose
 * layout ids include its front layout, and the rest go to the default exporter. The per-exporter
 * results are merged into one ExportResult, which is exposed as LastResult.
 */
using Cocktail.Model;
using Cocktail.Model.Export;
using Cocktail.Utility;
using Microsoft.Win32;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Cocktail.ViewModel.Export
{
    public class ExportProfileViewModel : TabItemViewModel, IExporterViewModel, IClipboardObject, IClipboardTarget
    {
        /// <summary>
        /// Constructs an ExportProfileViewModel instance.
        /// </summary>
        /// <param name="model">The 'file' to wrap a view model around.</param>
        /// <param name="context">The undo context.</param>
        public ExportProfileViewModel(ExportProfile model, IUndoContext context) : base(model, context)
        {
            // The constructor writes the backing field directly, so no IsLocked change
            // notification is raised here.
            _IsLocked = true; // Assume this profile is used in project files until project file explicitly disagres

            Model = model;

            // Each model entry is wrapped by WrapLayoutExporterMap, so any entry that is not a
            // LayoutExporterMap becomes a null view model in the collection.
            LayoutExporterMaps = new SyncedCollection<LayoutExporterMapViewModel>( model.LayoutExporterMaps, UndoContext, o => WrapLayoutExporterMap(o) );

            // Builds the default exporter once now; the handler below rebuilds it, so the
            // DefaultExporterType entry must already exist in the Properties collection set up by
            // the base constructor.
            SetExporter();
            Properties[ "DefaultExporterType" ].ValueChanged += ( s, e ) => { SetExporter(); };
        }
        #region Public members

        #region Properties

        ///<inheritdoc/>
        public ExportProfile Model
        {
            get
            {
                return _Model;
            }
            set
            {
                _Model = value;
                OnPropertyChanged( nameof( Model ) );
            }
        }

        /// <summary>
        /// Gets/sets whether this export profile can be edited.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return _IsLocked;
            }
            set
            {
                _IsLocked = value;
                OnPropertyChanged( nameof( IsLocked ) );
            }
        }

        // Can return null.
        public IExporterViewModel DefaultExporter
        {
            get
            {
                return _DefaultExporter;
            }
            protected set
            {
                _DefaultExporter = value;
                OnPropertyChanged( nameof( DefaultExporter ) );
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns false if the dialog is cancelled or the write throws; returns true only after
        /// the file is written and the undo context is marked saved.
        /// </summary>
        public override bool Save(bool saveAs = false)
        {
            if (saveAs || string.IsNullOrEmpty( Model.FileName ))
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = Globals.Instance.RootPath; // App's directory
                // An unnamed profile is offered Globals.cDefaultProfileName as its file name.
                dlg.FileName = Model.Name ?? Globals.cDefaultProfileName; 
                dlg.DefaultExt = ".cex"; 
                dlg.Filter = "Cocktail export profile files (.cex)|*.cex";

                if (dlg.ShowDialog() == true)
                {
                    Model.FileName = dlg.FileName;
                    // Raised on the model itself so that anything bound to the model's FileName
                    // sees the path chosen in the dialog.
                    Model.OnPropertyChanged( nameof( Model.FileName ) );

                    // The profile's file name changed, so the open project is flagged as having
                    // untracked changes.
                    Globals.Instance.MainWindowVM.Project.HasUntrackedChanges = true;
                }
                else
                {
                    return false;
                }
            }

            try
            {
                ResilientFile.Write(Model.FileName, fileStream => 
                    {
                        XmlSerializer ser = new XmlSerializer( typeof( ExportProfile ), string.Empty );
                        ser.Serialize( fileStream, Model );
                    } );
            }
            catch( Exception ex )
            {
                Globals.Instance.Log.Error( $"Failed to save Export Profile: {Model.Name ?? "Untitled"} to {Model.FileName}.", ex );
                return false;
            }

            // Reached only after a successful write, so a failed save leaves the undo context
            // unsaved.
            UndoContext.SetSaved();
            return true;
        }

        /// <summary>
        /// Only DefaultExporterType and a deep copy of DefaultExporter carry over; the name, file
        /// name and layout-exporter maps are left at ExportProfile defaults. The copy gets its own
        /// new undo context.
        /// </summary>
        public ExportProfileViewModel MakeCopy()
        {
            // Copy the default exporter via serialization.
            using (var stream = new MemoryStream())
            {
                // Serialize model to the memory stream...
                XmlSerializer ser = new XmlSerializer(typeof(Exporter), string.Empty);
                ser.Serialize(stream, Model.DefaultExporter);

                // ...then deserialize to create the copied exporter.
                stream.Position = 0;
                // The stream is rewound first so the whole XML is read back; "as" gives null if
                // the result is not an Exporter.
                Exporter copiedExporter = ser.Deserialize(stream) as Exporter;

                ExportProfile copiedProfile = new ExportProfile() 
                    { 
                        DefaultExporterType = this.Model.DefaultExporterType, 
                        DefaultExporter = copiedExporter
                    };
                return new ExportProfileViewModel( copiedProfile, new UndoContext( null ) );
            }
        }

        #endregion

        #endregion
        #region Private Members

        #region Methods

        /// <summary>
        /// Leaves DefaultExporter unchanged when the model has no exporter, or when WrapExporter
        /// does not recognise its type and returns null.
        /// </summary>
        void SetExporter()
        {
            if( Model.DefaultExporter != null )
            {
                DefaultExporter = WrapExporter( Model.DefaultExporter ) ?? DefaultExporter;
            }

        }

        /// <summary>
        /// Only the four exporter types below get a view model; any other object, including null,
        /// yields null.
        /// </summary>
        IExporterViewModel WrapExporter( object exporter )
        {
            switch( exporter )
            {
            case ImagesExporter e:
                return new ImagesExporterViewModel( e, UndoContext );
            case ImageSheetExporter e:
                return new ImageSheetExporterViewModel( e, UndoContext );
            case PsdExporter e:
                return new PsdExporterViewModel( e, UndoContext );
            case PdfExporter e:
                return new PdfExporterViewModel( e, UndoContext );
            default:
                return null;
            }
        }

        LayoutExporterMapViewModel WrapLayoutExporterMap(object obj)
        {
            if (obj is LayoutExporterMap model)
            {
                return new LayoutExporterMapViewModel(model, UndoContext);
            }
            return null;
        }

        #endregion

        #region IClipboardTarget

        /// <summary>
        /// Only accepts clipboard content of this object's own type, CocktailExportProfile.
        /// </summary>
        public bool CanPaste( ClipboardType clipboardType )
        {
            return clipboardType == CliboardObjectType;
        }

        public void Paste( object obj )
        {
            // Pasting is handed to the current project rather than handled by the profile.
            Globals.Instance.MainWindowVM.Project.Paste( obj );
        }

        #endregion

        #region IClipboardObject

        public ClipboardType CliboardObjectType => ClipboardType.CocktailExportProfile;

        #endregion

        #region IExporterViewModel

        // Items whose layout a layout-exporter map names go to that map's exporter, the rest to the default one.
        public async Task Export( IList<SetElement> setItems, string containerName )
        {
            // For example, with five items and one map listing layout X matched by two of them,
            // the map's exporter gets those two and the default exporter gets the other three.
            var result = new ExportResult();
            var rest = new List<SetElement>( setItems );
            foreach( LayoutExporterMapViewModel map in LayoutExporterMaps )
            {
                IExporterViewModel exporter = WrapExporter( map.Model.Exporter );
                // Only the front of each card is resolved; a card without a front layout searches
                // LayoutIds for a null id.
                var mapped = rest.Where( item => map.Model.LayoutIds != null && map.Model.LayoutIds.Contains( CardResolver.Resolve( item, false ).FrontLayout?.UniqueId ) ).ToList();
                // A map with an unrecognised exporter, or one matching no remaining items, is
                // skipped, and its items stay available to later maps and the default.
                if( exporter == null || mapped.Count == 0 )
                {
                    continue;
                }
                // Claimed items are removed so no later map or the default exporter exports them
                // again.
                rest.RemoveAll( mapped.Contains );
                await exporter.Export( mapped, containerName );
                AddResult( result, exporter.LastResult );
            }
            // With no default exporter, leftover items are logged once in total and recorded one
            // by one as failed.
            if( rest.Count > 0 && DefaultExporter == null )
            {
                Globals.Instance.Log.Error( $"Export Profile {Model.Name ?? "Untitled"} has no exporter: {rest.Count} cards were not exported." );
                rest.ForEach( item => result.Record( item.ItemId, CardOutcome.Failed, "The export profile has no exporter." ) );
            }
            else if( rest.Count > 0 )
            {
                await DefaultExporter.Export( rest, containerName );
                AddResult( result, DefaultExporter.LastResult );
            }
            // Assigned only after every await completes, so LastResult shows the previous run
            // while an export is still running.
            _LastResult = result;
        }

        /// <summary>
        /// Copies every entry of a sub-exporter's result into the combined one; a null part adds
        /// nothing.
        /// </summary>
        static void AddResult( ExportResult result, ExportResult part )
        {
            foreach( CardOutcomeEntry entry in part?.Entries ?? new List<CardOutcomeEntry>() )
            {
                result.Record( entry.ItemId, entry.Outcome, entry.Message, entry.IsBack );
            }
        }

        public ExportResult LastResult => _LastResult;

        /// <summary>
        /// Explicit interface members forward to the inherited Properties and UndoContext.
        /// </summary>
        PropertyCollection IExporterViewModel.Properties
        {
            get => Properties;
            set => Properties = value;
        }

        IUndoContext IExporterViewModel.UndoContext => UndoContext;

        #endregion
        #region Members

        #region Properties

        /// <summary>
        /// Holds a collection of layout-to-exporter view models.
        /// </summary>
        internal SyncedCollection<LayoutExporterMapViewModel> LayoutExporterMaps
        {
            // Set once in the constructor and never replaced afterwards.
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Backing field for Model; the constructor assigns it through the Model setter.
        /// </summary>
        ExportProfile _Model = null;
        bool _IsLocked;
        IExporterViewModel _DefaultExporter;
        ExportResult _LastResult;
        #endregion
        #endregion
    }
}
