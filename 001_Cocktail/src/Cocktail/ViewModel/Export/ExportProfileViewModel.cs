using Cocktail.Model;
using Cocktail.Model.Export;
using Cocktail.Utility;
using Microsoft.Win32;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.IO;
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
            _IsLocked = true; // Assume this profile is used in project files until project file explicitly disagres

            Model = model;

            LayoutExporterMaps = new SyncedCollection<LayoutExporterMapViewModel>( model.LayoutExporterMaps, UndoContext, o => WrapLayoutExporterMap(o) );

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
                OnPropertyChanged( nameof( Model.DefaultExporterType ) );
            }
        }
        #endregion

        #region Methods

        public override bool Save(bool saveAs = false)
        {
            if (saveAs || string.IsNullOrEmpty( Model.FileName ))
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = Globals.Instance.RootPath; // App's directory
                dlg.FileName = Model.Name ?? Globals.cDefaultProfileName; 
                dlg.DefaultExt = ".cex"; 
                dlg.Filter = "Cocktail export profile files (.cex)|*.cex";

                if (dlg.ShowDialog() == true)
                {
                    Model.FileName = dlg.FileName;
                    Model.OnPropertyChanged( nameof( Model.FileName ) );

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

            UndoContext.SetSaved();
            return true;
        }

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

        void SetExporter()
        {
            if( Model.DefaultExporter != null )
            {
                switch( Model.DefaultExporter )
                {
                case ImagesExporter e:
                    DefaultExporter = new ImagesExporterViewModel( e, UndoContext );
                    break;
                case ImageSheetExporter e:
                    DefaultExporter = new ImageSheetExporterViewModel( e, UndoContext );
                    break;
                case PsdExporter e:
                    DefaultExporter = new PsdExporterViewModel( e, UndoContext );
                    break;
                case PdfExporter e:
                    DefaultExporter = new PdfExporterViewModel( e, UndoContext );
                    break;
                default:
                    break;
                }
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

        public bool CanPaste( ClipboardType clipboardType )
        {
            return clipboardType == CliboardObjectType;
        }

        public void Paste( object obj )
        {
            Globals.Instance.MainWindowVM.Project.Paste( obj );
        }

        #endregion

        #region IClipboardObject

        public ClipboardType CliboardObjectType => ClipboardType.CocktailExportProfile;

        #endregion

        #region IExporterViewModel

        public Task Export( IList<SetElement> setItems, string containerName )
        {
            return DefaultExporter.Export( setItems, containerName );
        }

        public ExportResult LastResult => DefaultExporter?.LastResult;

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
            get;
            private set;
        }
        #endregion

        ExportProfile _Model = null;
        bool _IsLocked;
        IExporterViewModel _DefaultExporter;
        #endregion
        #endregion
    }
}
