using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Velmetix;
using Cocktail.Model.File;
using Cocktail.Model.Config;
using Cocktail.Model.Layers;
using Cocktail.Model.Animators;

namespace App.Views
{
    /// <summary>
    /// Dialog that lets the user choose the export options, either from an export profile or
    /// from one of the available exporters.
    /// </summary>
    public sealed partial class ExportOptionsDialog : Window
    {

        // where the export options come from
        private enum ExportSource
        {
            PROFILE = 0,
            SINGLE = 1
        }

        /// <summary>
        /// Changed only by the two Checked handlers.
        /// </summary>
        private ExportSource exportOptionType = ExportSource.SINGLE;


        /// <summary>
        /// List of available exporters to choose from.
        /// </summary>
        public List<IExporterViewModel> Exporters
        {
            get;
            private set;
        }


        /// <summary>
        /// The current exporter to use.  This is to indicate to the dialog what exporter to use
        /// when the current export options button is pressed.
        /// </summary>
        public IExporterViewModel CurrentExporter
        {
            get { return (IExporterViewModel)GetValue(CurrentExporterProperty); }
            set { SetValue(CurrentExporterProperty, value); }
        }
        /// <summary>
        /// A change to either the exporter or the profile recomputes SelectedExporter through
        /// OnTypeChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentExporterProperty =
            DependencyProperty.Register("CurrentExporter", typeof(IExporterViewModel), typeof(ExportOptionsDialog),
                new PropertyMetadata(new PropertyChangedCallback(OnTypeChanged)));


        /// <summary>
        /// The current export profile to use.  This is to indicate to the dialog what profile
        /// to use when the profile export options button is pressed.
        /// </summary>
        public ExportProfileVM CurrentExportProfile
        {
            get { return (ExportProfileVM)GetValue(CurrentExportProfileProperty); }
            set { SetValue(CurrentExportProfileProperty, value); }
        }
        public static readonly DependencyProperty CurrentExportProfileProperty =
            DependencyProperty.Register("CurrentExportProfile", typeof(ExportProfileVM), typeof(ExportOptionsDialog),
                new PropertyMetadata(new PropertyChangedCallback(OnTypeChanged)));


        /// <summary>
        /// Constructor.
        /// </summary>
        public ExportOptionsDialog()
        {
            InitializeComponent();

            string defaultLanguage = (string)AppSession.Instance.CurrentProject.DefaultLanguage;
            // Images comes first, and Window_Loaded selects index 0 as the initial exporter. Each
            // exporter has its own undo context and starts with the project's default language.
            Exporters = new List<IExporterViewModel>
            {
                        new ImagesExporterViewModel(new Cocktail.Model.Export.ImagesExporter()
                            {
                                Language = defaultLanguage
                            }, new Velmetix.Core.Undo.UndoContext(null)),
                        new ImageSheetExporterViewModel(new Cocktail.Model.Export.ImageSheetExporter()
                            {
                                Language = defaultLanguage
                            }, new Velmetix.Core.Undo.UndoContext(null))
            };
        }


        // select the initial options once the dialog is loaded
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set first so that SelectedExporter has a value whichever option is chosen below.
            CurrentExporter = Exporters[0];
            // Priority: a profile preset by the caller, then the project's first profile, then the
            // single exporter.
            if (CurrentExportProfile != null)
            {
                // exportOptionType is not set here; it changes only in the Checked handlers.
                profileRadioButton.IsChecked = true;
                return;
            }

            if (AppSession.Instance.MainWindowVM.Project.ExportProfiles.Count > 0)
            {
                CurrentExportProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles[0];
                profileRadioButton.IsChecked = true;
                return;
            }

            exporterRadioButton.IsChecked = true;
        }


        // new profile type was selected, so update
        private static void OnTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ExportOptionsDialog dlg = sender as ExportOptionsDialog;
            if (dlg != null)
            {
                // update controls
                dlg.UpdateSelectedExporter();
            }
        }


        // user wants to use new set up (changed all by hand)
        void changeExport_Checked(object sender, RoutedEventArgs e)
        {
            exportOptionType = ExportSource.SINGLE;
            UpdateSelectedExporter();
        }

        // user wants to use previous set up
        void prevExport_Checked(object sender, RoutedEventArgs e)
        {
            exportOptionType = ExportSource.PROFILE;
            UpdateSelectedExporter();
        }


        /// <summary>
        /// Updates the export options.
        /// </summary>
        public void UpdateSelectedExporter()
        {
            // PROFILE mode without a profile falls back to CurrentExporter.
            if (exportOptionType == ExportSource.PROFILE && CurrentExportProfile != null)
                SelectedExporter = CurrentExportProfile.DefaultExporter;
            else
                SelectedExporter = CurrentExporter;
        }


        /// <summary>
        /// The currently selected exporter, taken either from the current export profile or from
        /// the current exporter.
        /// </summary>
        public IExporterViewModel SelectedExporter
        {
            get { return (IExporterViewModel)GetValue(SelectedExporterProperty); }
            set { SetValue(SelectedExporterProperty, value); }
        }
        public static readonly DependencyProperty SelectedExporterProperty =
                    DependencyProperty.Register("SelectedExporter", typeof(IExporterViewModel), typeof(ExportOptionsDialog));


        /// <summary>
        /// Called when the user clicks Add profile -- get new name from user to add a new profile
        /// based on current export settings (if a profile is used, then a copy of that profile
        /// is saved instead)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void editCommand_Executed(object sender, RoutedEventArgs e)
        {
            // In profile mode there is nothing to copy without a profile.
            if (exportOptionType == ExportSource.PROFILE && CurrentExportProfile == null)
                return;

            ProfileNameDialog dlg = new ProfileNameDialog();
            dlg.Owner = this;
            // ShowDialog returns a nullable bool, so only an explicit true proceeds.
            if (dlg.ShowDialog() == true)
            {
                string profileName = dlg.ProfileName;

                // if a profile is used, we save a copy of the current profile settings
                if (exportOptionType == ExportSource.PROFILE)
                {
                    // The clone is renamed, so the original profile keeps its name.
                    ExportProfileVM createdProfile = CurrentExportProfile.CloneProfile();
                    createdProfile.Model.Name = profileName;

                    // Update the Model
                    AppSession.Instance.CurrentProject.ExportProfiles.Add(createdProfile.Model);

                    // Update the VM (will trigger change in the main window)
                    ExportProfileVM newProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(vm => vm.Model == createdProfile.Model);
                    // If no view-model matches the new model, the current profile stays as it was.
                    if (newProfile != null)
                        CurrentExportProfile = newProfile;
                }

                // Have new profile use the custom options
                else
                {
                    // Defaults to Images; it switches to ImageSheet only when the view-model's
                    // model really is an ImageSheetExporter.
                    Cocktail.Model.Export.ExporterType exporterType = Cocktail.Model.Export.ExporterType.Images;
                    Cocktail.Model.Export.Exporter exporter = null;

                    // determine vm type
                    ImagesExporterViewModel imagesExporter = CurrentExporter as ImagesExporterViewModel;
                    if (imagesExporter != null)
                        exporter = imagesExporter.Model;
                    else
                    {
                        ImageSheetExporterViewModel imageSheetExporter = CurrentExporter as ImageSheetExporterViewModel;
                        if (imageSheetExporter != null)
                        {
                            Cocktail.Model.Export.ImageSheetExporter isheetModel = imageSheetExporter.Model as Cocktail.Model.Export.ImageSheetExporter;
                            if (isheetModel != null)
                            {
                                exporterType = Cocktail.Model.Export.ExporterType.ImageSheet;
                                exporter = isheetModel;
                            }
                        }
                    }

                    // export profile references a clone model so it won't be changed outside of settings
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                    {
                        // An XML round trip produces a separate copy, so only the members that
                        // XmlSerializer writes are carried into the profile.
                        System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(Cocktail.Model.Export.Exporter), string.Empty);
                        ser.Serialize(stream, exporter);
                        // The stream must be rewound before reading back what was just written.
                        stream.Position = 0;
                        Cocktail.Model.Export.Exporter clonedExporter = ser.Deserialize(stream) as Cocktail.Model.Export.Exporter;

                        Cocktail.Model.Export.ExportProfile profile = new Cocktail.Model.Export.ExportProfile();
                        profile.DefaultExporterType = exporterType;
                        profile.DefaultExporter = clonedExporter;
                        profile.Name = profileName;

                        // Update the Model
                        AppSession.Instance.CurrentProject.ExportProfiles.Add(profile);

                        // Update the VM (will trigger change in the main window)
                        ExportProfileVM newProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(vm => vm.Model == profile);
                        if (newProfile != null)
                        {
                            CurrentExportProfile = newProfile;
                            // Switches to profile mode so that the new profile becomes the
                            // selection.
                            profileRadioButton.IsChecked = true;
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Called when the user clicks Ok button -- sets the selected exporter and closes the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (exportOptionType == ExportSource.PROFILE)
                SelectedExporter = CurrentExportProfile;
            else
                SelectedExporter = CurrentExporter;


            DialogResult = true;
            this.Close();
        }


        // Called when user just wants to close
        void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        // undo all edits
        void EditUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Undo and redo act on the selected exporter's own undo context, not on the project's.
            e.CanExecute = (SelectedExporter.UndoContext != null && SelectedExporter.UndoContext.CanUndo);
        }
        void EditUndo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedExporter.UndoContext.Undo();
        }


        // redo all edits
        void EditRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedExporter.UndoContext != null && SelectedExporter.UndoContext.CanRedo);
        }
        void EditRedo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedExporter.UndoContext.Redo();
        }
    }
}
