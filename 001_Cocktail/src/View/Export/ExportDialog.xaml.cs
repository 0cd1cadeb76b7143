/*
 * Lets the user pick either one of four built-in exporter view models or a project export profile,
 * with a private mode flag that the two toggle buttons set. Changes to the current exporter, the
 * current profile or the mode all run SelectedExporterUpdated, which recomputes SelectedExporter;
 * the undo and redo commands act on that exporter's undo context. Saving changes asks for a name,
 * adds a new profile to the current project and makes it current. On load the dialog prefers a
 * profile set beforehand, then the project's first profile, and otherwise uses exporter mode.
 */
using Cocktail.Model.Export;
using App.Views;
using Cocktail.ViewModel.Export;
using Velmetix.Core.Undo;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Cocktail.View
{
public partial class ExportDialog
{
	/// <summary>
	/// In ExportProfile mode SelectedExporter follows the current profile's default exporter; in
	/// Exporter mode it follows CurrentExporter. Only the two Checked handlers change this flag.
	/// </summary>
	private ExportDialogState _exporterState = ExportDialogState.Exporter;

	public ExportDialog()
	{
		// Each view model gets a fresh factory-made exporter and its own UndoContext, so edits and
		// undo history stay separate per exporter; the list is filled before InitializeComponent
		// runs.
		AllExporters = new List<IExporterViewModel>()
		{
			new ImagesExporterViewModel((ImagesExporter)ExporterFactory.CreateExporter(ExporterType.Images), new UndoContext(null)),
			new ImageSheetExporterViewModel((ImageSheetExporter)ExporterFactory.CreateExporter(ExporterType.ImageSheet), new UndoContext(null)),
			new PsdExporterViewModel((PsdExporter)ExporterFactory.CreateExporter(ExporterType.Psd), new UndoContext(null)),
			new PdfExporterViewModel((PdfExporter)ExporterFactory.CreateExporter(ExporterType.Pdf), new UndoContext(null)),
		};
		InitializeComponent();
	}

	/// <summary>
	/// Both this property and CurrentExportProfile share one change callback, so SelectedExporter
	/// is recomputed whichever one changes.
	/// </summary>
	public static readonly DependencyProperty CurrentExporterProperty = DependencyProperty.Register("CurrentExporter", typeof(IExporterViewModel), typeof(ExportDialog), new PropertyMetadata(new PropertyChangedCallback(ExporterOrProfileChanged)));

	public static readonly DependencyProperty CurrentExportProfileProperty = DependencyProperty.Register("CurrentExportProfile", typeof(ExportProfileViewModel), typeof(ExportDialog), new PropertyMetadata(new PropertyChangedCallback(ExporterOrProfileChanged)));

	/// <summary>
	/// Registered without a callback: its value is only derived, written by SelectedExporterUpdated
	/// and btnOk_Click.
	/// </summary>
	public static readonly DependencyProperty SelectedExporterProperty = DependencyProperty.Register("SelectedExporter", typeof(IExporterViewModel), typeof(ExportDialog));

	
	
	#region Public Properties

	public List<IExporterViewModel> AllExporters { get; private set; }

	/// <summary>
	/// The currently selected exporter.
	/// </summary>
	public IExporterViewModel CurrentExporter
	{
		get { return (IExporterViewModel)GetValue(CurrentExporterProperty); }
		set { SetValue(CurrentExporterProperty, value); }
	}

	/// <summary>
	/// The currently selected export profile.
	/// </summary>
	public ExportProfileViewModel CurrentExportProfile
	{
		get { return (ExportProfileViewModel)GetValue(CurrentExportProfileProperty); }
		set { SetValue(CurrentExportProfileProperty, value); }
	}
	#endregion

	private static void ExporterOrProfileChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
	{
		ExportDialog ed = sender as ExportDialog;
		if (ed != null)
		{
			ed.SelectedExporterUpdated();
		}
	}

	private void btnExporter_Checked(object sender, RoutedEventArgs e)
	{
		_exporterState = ExportDialogState.Exporter;
		SelectedExporterUpdated();
	}

	private void btnExportProfile_Checked(object sender, RoutedEventArgs e)
	{
		_exporterState = ExportDialogState.ExportProfile;
		SelectedExporterUpdated();
	}

	/// <summary>
	/// A profile with no current profile yields null; for example, choosing exporter mode with the
	/// PSD view model current sets SelectedExporter to that view model.
	/// </summary>
	public void SelectedExporterUpdated()
	{
		if (_exporterState == ExportDialogState.ExportProfile)
		{
			if (CurrentExportProfile != null)
			{
				SelectedExporter = CurrentExportProfile.DefaultExporter;
			}
			else
			{
				SelectedExporter = null;
			}
		}
		else
		{
			SelectedExporter = CurrentExporter;
		}
	}

	public IExporterViewModel SelectedExporter
	{
		get { return (IExporterViewModel)GetValue(SelectedExporterProperty); }
		set { SetValue(SelectedExporterProperty, value); }
	}

	private void btnSaveChanges_Click(object sender, RoutedEventArgs e)
	{
		// In profile mode with no current profile there is nothing to copy, so no name is asked
		// for.
		if (_exporterState == ExportDialogState.ExportProfile && CurrentExportProfile == null)
		{
			return;
		}

		var dlg = new ProfileNameDialog();
		dlg.Owner = this;
		if (dlg.ShowDialog().GetValueOrDefault() == true)
		{
			var name = dlg.ProfileName;
			if (_exporterState == ExportDialogState.ExportProfile)
			{
				var newEp = CurrentExportProfile.MakeCopy();
				newEp.Model.Name = name;
				Globals.Instance.CurrentProject.ExportProfiles.Add(newEp.Model);
				// The new model is found through the main window's project view model by
				// reference; if no wrapper matches, the current profile stays as it was.
				var epvm = Globals.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(f => f.Model == newEp.Model);
				if (epvm != null)
				{
					CurrentExportProfile = epvm;
				}
			}
			else
			{
				Model.Export.Exporter exp = null;
				var exporterType = ExporterType.Images;
				// Picks the model and its matching ExporterType; a view model matching none of
				// these branches leaves exp null with type Images.
				if (CurrentExporter is ImagesExporterViewModel)
				{
					exp = (CurrentExporter as ImagesExporterViewModel).Model;
				}
				else if (CurrentExporter is ImageSheetExporterViewModel && (CurrentExporter as ImageSheetExporterViewModel).Model is ImageSheetExporter)
				{
					exporterType = ExporterType.ImageSheet;
					exp = (CurrentExporter as ImageSheetExporterViewModel).Model as ImageSheetExporter;
				}
				else if (CurrentExporter is PsdExporterViewModel)
				{
					exporterType = ExporterType.Psd;
					exp = (CurrentExporter as PsdExporterViewModel).Model;
				}
				else if (CurrentExporter is PdfExporterViewModel)
				{
					exporterType = ExporterType.Pdf;
					exp = (CurrentExporter as PdfExporterViewModel).Model;
				}
				// Serialising and then deserialising the model gives a separate copy, so later
				// edits in the dialog do not change the saved profile.
				using (var strm = new MemoryStream())
				{
					var xs = new XmlSerializer(typeof(Model.Export.Exporter), string.Empty);
					xs.Serialize(strm, exp);
					strm.Position = 0;
					var exporter = xs.Deserialize(strm) as Model.Export.Exporter;
					var profile = new ExportProfile();
					profile.DefaultExporterType = exporterType;
					profile.DefaultExporter = exporter;
					profile.Name = name;
					Globals.Instance.CurrentProject.ExportProfiles.Add(profile);
					var epvm = Globals.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(f => f.Model == profile);
					if (epvm != null)
					{
						CurrentExportProfile = epvm;
						// Setting CurrentExportProfile first still leaves exporter mode active;
						// checking the button then switches the mode and recomputes
						// SelectedExporter from the new profile.
						btnExportProfile.IsChecked = true;
					}
				}
			}
		}
	}

	private void btnOk_Click(object sender, RoutedEventArgs e)
	{
		if (_exporterState == ExportDialogState.ExportProfile)
		{
			// On OK in profile mode, SelectedExporter receives the profile view model itself, not
			// its DefaultExporter as during editing.
			SelectedExporter = CurrentExportProfile;
		}
		else
		{
			SelectedExporter = CurrentExporter;
		}
		DialogResult = true;
		Close();
	}

	private void btnCancel_Click(object sender, RoutedEventArgs e)
	{
		// Closing without setting DialogResult makes ShowDialog return false.
		Close();
	}

	private void CommandBinding_CanUndo(object sender, CanExecuteRoutedEventArgs e)
	{
		// The command stays disabled when nothing is selected or it has no undo context, which the
		// Undo handler depends on.
		e.CanExecute = SelectedExporter?.UndoContext != null && SelectedExporter.UndoContext.CanUndo;
	}

	private void CommandBinding_Undo(object sender, ExecutedRoutedEventArgs e)
	{
		SelectedExporter.UndoContext.Undo();
	}

	private void CommandBinding_CanRedo(object sender, CanExecuteRoutedEventArgs e)
	{
		e.CanExecute = SelectedExporter?.UndoContext != null && SelectedExporter.UndoContext.CanRedo;
	}

	private void CommandBinding_Redo(object sender, ExecutedRoutedEventArgs e)
	{
		SelectedExporter.UndoContext.Redo();
	}

	private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
	{
		// The images exporter always becomes the current exporter, even when the dialog opens in
		// profile mode.
		CurrentExporter = AllExporters[0];
		if (CurrentExportProfile != null)
		{
			btnExportProfile.IsChecked = true;
		}
		else if (Globals.Instance.MainWindowVM.Project.ExportProfiles.Count > 0)
		{
			CurrentExportProfile = Globals.Instance.MainWindowVM.Project.ExportProfiles[0];
			btnExportProfile.IsChecked = true;
		}
		else
		{
			btnExporter.IsChecked = true;
		}
	}

	private enum ExportDialogState
	{
		ExportProfile,
		Exporter
	}
}
}
