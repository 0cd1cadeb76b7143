/*
 * Code-behind for the main window, binding each menu and toolbar command to a CanExecute/Executed
 * pair that reads the shared Globals singleton and the MainWindowViewModel set as DataContext.
 * Project lifecycle commands (new, open, save, close) go through the view model and, before
 * closing, through CheckForSave, whose true result means the user cancelled. Undo, redo, export,
 * print, copy and paste act on Globals.SelectedItem first and fall back to Globals.CurrentTabItem.
 * The properties tab strip is kept in step with selection through weak PropertyChanged handlers
 * registered on load and removed on unload. A drag adorner over the main grid is created, moved,
 * shown, hidden and destroyed by the drag handlers.
 */
using Cocktail.Model;
using Cocktail.Model.Data;
using NewProjectDialog = App.Views.NewProjectDialog;
using ConfigViewModel = App.Views.ConfigDocument;
using Cocktail.Utility;
using Cocktail.View;
using Cocktail.ViewModel;
using Cocktail.ViewModel.Export;
using Cocktail.ViewModel.LayoutEditor;
using Microsoft.Win32;
using Velmetix;
using Velmetix.Controls;
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Cocktail
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Adorner that follows the pointer during a drag; it is null unless ShowDragAdorner has
		/// run and HideDragAdorner has not yet cleared it, and every drag handler checks for null
		/// first.
		/// </summary>
		DragAdorner _dragAdorner;

		public static Cocktail.View.LayoutEditor LayoutEditor
		{
			get
			{
				return null;
			}
		}

		#region UI Commands

		/// <summary>
		/// New is enabled only while a view model is bound and no project is loaded; Open uses the
		/// same rule, so a project must be closed before another is started.
		/// </summary>
		private void OnNewProjectCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project == null);
		}

		private async void OnNewProjectExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NewProjectDialog dialog = new NewProjectDialog();
			dialog.Owner = this;
			if (dialog.ShowDialog() == true)
			{
				MainWindowViewModel vm = this.DataContext as MainWindowViewModel;

				// GetFullPath turns a relative folder from the dialog into an absolute path based
				// on the process's current directory.
				string projectFolder = System.IO.Path.GetFullPath(dialog.ProjectFolder);

				if (!System.IO.Directory.Exists(projectFolder))
				{
					// try to create the directory
					try
					{
						// If creation throws, the error is logged and the handler returns before
						// any project is created.
						System.IO.Directory.CreateDirectory(projectFolder);
					}
					catch
					{
						Globals.Instance.Log.Error(Strings.InvalidProjectDirectory1 + projectFolder + Strings.InvalidProjectDirectory2);
						return;
					}
				}

				if (dialog.GetCreateFromTemplate() == true) // extract archive
				{
					// An empty result from Extract means the template could not be unpacked, so
					// nothing is loaded.
					string extractedFilePath = Archive.Extract(dialog.TemplateFile, projectFolder, dialog.ProjectName);
					if (string.IsNullOrEmpty(extractedFilePath))
					{
						Globals.Instance.Log.Error(Strings.ExtractProjectFromTemplateFailed1 + dialog.TemplateFile + Strings.ExtractFromTemplateFailed2);
						return;
					}
					await vm.LoadProject(extractedFilePath);
					// LoadProject leaves Project null when the extracted file cannot be loaded,
					// which ends the handler here.
					if (vm.Project == null) // template is bad
					{
						return;
					}
					vm.Project.Properties[Strings.NamePropertyKey].Value = dialog.ProjectName; // on first load, this wasn't the chosen name
				}
				else // make a project from scratch
				{
					// The project file is the chosen name plus the project extension, placed
					// directly in the project folder.
					string projectFile = System.IO.Path.Combine(projectFolder, dialog.ProjectName + Strings.CocktailExtension);
					vm.NewProject(dialog.ProjectName, projectFile);
				}
				vm = null;
			}
		}

		private async void OnOpenProjectExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog {};
			openFileDialog.Filter = Strings.ProjectFileFilter;
			if (openFileDialog.ShowDialog() == true)
			{
				MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
				await viewModel.LoadProject(openFileDialog.FileName);
			}
		}

		private void OnOpenProjectCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project == null);
		}


		private void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// this needs to work for any tab focus
			MainWindowViewModel.SaveCurrent(false);


		}

		private void OnSaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Save and Save Copy depend only on a document tab being current, not on which tab
			// type it is.
			e.CanExecute = (Globals.Instance.CurrentTabItem != null);
		}

		private void OnSaveCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Globals.Instance.CurrentTabItem != null);
		}

		private void OnSaveCopyExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel.SaveCurrent(true);
		}

		private void OnSaveAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm != null &&
				vm.Project != null)
			{
				// Save All is enabled only when a project is loaded.
				e.CanExecute = true;
			}
		}

		private void OnSaveAllExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).SaveAll();
		}

		private void OnCloseProjectCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm != null && vm.Project != null)
			{
				e.CanExecute = true;
			}
		}

		private void OnCloseProjectExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			// CheckForSave returns true when closing must stop, so the project is torn down only
			// when it returns false.
			if (vm != null && vm.Project != null && CheckForSave(vm) == false) // user did not choose to cancel
			{
				// The tab list is copied before Clear so the deferred release below still has
				// every tab that was open.
				var oldTabs = new List<TabItemViewModel>(vm.TabItems);
				vm.TabItems.Clear();
				vm.PropertiesTabItems.Clear();
				// After closing, the properties panel holds only the Settings tab, which is also
				// selected.
				vm.PropertiesTabItems.Add(Globals.Instance.Settings);
				this.PropertiesTabControl.SelectedItem = Globals.Instance.Settings;
				vm.CancelThumbnailRendering();
				Globals.Instance.SelectedItem = null;
				Globals.Instance.CurrentTabItem = null;
				Dispatcher.BeginInvoke((Action)(() =>
				{
					// need to wait for all tabs to clean up
					vm.ReleaseTabItems(oldTabs);
					vm.Project = null;
					Globals.Instance.CurrentProject = null;
					// Project just became null, so this asks WPF to re-evaluate every CanExecute
					// handler and enable New and Open again.
					CommandManager.InvalidateRequerySuggested();
				}), System.Windows.Threading.DispatcherPriority.Background);
			}
		}

		// bool condition evaluated in CommandBinding handler
		private void OnUndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The selected item's undo history wins over the current tab's; if neither has one,
			// CanExecute stays at its default of false.
			if (Globals.Instance.SelectedItem != null && Globals.Instance.SelectedItem.UndoContext != null)
			{
				e.CanExecute = Globals.Instance.SelectedItem.UndoContext.CanUndo;
			}
			else if (Globals.Instance.CurrentTabItem != null && Globals.Instance.CurrentTabItem.UndoContext != null)
			{
				e.CanExecute = Globals.Instance.CurrentTabItem.UndoContext.CanUndo;
			}
		}

		private void OnUndoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Uses the same precedence as OnUndoCanExecute so the undone step is the one the menu
			// state described.
			if (Globals.Instance.SelectedItem != null && Globals.Instance.SelectedItem.UndoContext != null)
			{
				Globals.Instance.SelectedItem.UndoContext.Undo();
			}
			else if (Globals.Instance.CurrentTabItem != null)
			{
				Globals.Instance.CurrentTabItem.UndoContext.Undo();
			}
		}

		// bool condition evaluated in CommandBinding handler
		private void OnRedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Redo follows the same selected-item-then-tab precedence as undo.
			if (Globals.Instance.SelectedItem != null && Globals.Instance.SelectedItem.UndoContext != null)
			{
				e.CanExecute = Globals.Instance.SelectedItem.UndoContext.CanRedo;
			}
			else if (Globals.Instance.CurrentTabItem != null && Globals.Instance.CurrentTabItem.UndoContext != null)
			{
				e.CanExecute = Globals.Instance.CurrentTabItem.UndoContext.CanRedo;
			}
		}

		private void OnRedoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (Globals.Instance.SelectedItem != null && Globals.Instance.SelectedItem.UndoContext != null)
			{
				Globals.Instance.SelectedItem.UndoContext.Redo();
			}
			else if (Globals.Instance.CurrentTabItem != null)
			{
				Globals.Instance.CurrentTabItem.UndoContext.Redo();
			}
		}

		private void OnShowLogCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm != null && vm.Project != null)
			{
				e.CanExecute = true;
			}
		}

		private void OnShowLogExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm != null && vm.Project != null)
			{
				// The macro store is added as a tab only once; a second Show Log just makes the
				// existing tab current.
				if (vm.TabItems.Contains(vm.Project.MacroStore) == false)
				{
					vm.TabItems.Add(vm.Project.MacroStore);
				}
				Globals.Instance.CurrentTabItem = vm.Project.MacroStore;
			}
		}

		private void OnShowLayoutEditorCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OnShowLayoutEditorExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;

			// The properties panel is reset to Settings before the layout editor opens.
			this.PropertiesTabControl.SelectedItem = Globals.Instance.Settings;

			vm.ShowLayoutEditor();
		}

		private void OnCloseAllTabsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;

			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			// Close All Tabs is enabled only when at least one document tab is open.
			if (vm != null && vm.TabItems != null && vm.TabItems.Count > 0)
			{
				e.CanExecute = true;
			}
		}

		private void OnCloseAllTabsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			// Only the document tabs are cleared; the properties tabs are left as they are.
			vm.TabItems.Clear();
			Globals.Instance.CurrentTabItem = null;
			e.Handled = true;
		}

		// on window closing
		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm != null)
			{
				// Setting Cancel to true keeps the window open when the user cancels the save
				// prompt or a save fails.
				e.Cancel = CheckForSave(vm);
			}
		}

		/// <summary>
		/// Decides whether a close must stop: returns true when the user cancels the prompt or
		/// chooses Save and SaveAll returns false, and false when nothing is unsaved, there is no
		/// project, or the user discards. A project counts as saved only when the project, every
		/// data source, every layout and every set report IsSaved and the project has no untracked
		/// changes.
		/// </summary>
		private static bool CheckForSave(MainWindowViewModel vm)
		{
			if (vm.Project != null)
			{
				bool isSaved = vm.Project.UndoContext.IsSaved && vm.Project.HasUntrackedChanges == false;

				// Each loop condition includes isSaved, so checking stops at the first unsaved
				// item and later collections are skipped.
				for (int i = 0; isSaved && i < vm.Project.DataSources.Count; ++i)
				{
					if (vm.Project.DataSources[i].UndoContext.IsSaved == false)
					{
						isSaved = false;
					}
				}

				for (int i = 0; isSaved && i < vm.Project.Layouts.Count; ++i)
				{
					if (vm.Project.Layouts[i].UndoContext.IsSaved == false)
					{
						isSaved = false;
					}
				}

				for (int i = 0; isSaved && i < vm.Project.Sets.Count; ++i)
				{
					if (vm.Project.Sets[i].UndoContext.IsSaved == false)
					{
						isSaved = false;
					}
				}

				if (!isSaved)
				{
					ChoiceDialog cd = new ChoiceDialog()
					{
						Message = Strings.UnsavedChanges,
						Option1 = Strings.DiscardAndClose,
						Option2 = Strings.Save,
						IsCancelEnabled = true
					};
					if (cd.ShowDialog() == true)
					{
						// Choosing Option1 (discard) falls through to return false, so the close
						// goes ahead without saving.
						if (cd.Choice == Choice.Option2 && !Globals.Instance.MainWindowVM.SaveAll())
						{
							return true;
						}
					}
					else // cancel
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Closes the tab whose button was clicked by removing its view model from both the
		/// document and properties collections.
		/// </summary>
		private void MinimizeTab_Click(object sender, RoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (sender is FrameworkElement button)
			{
				TabItemViewModel tabItemVM = button.DataContext as TabItemViewModel;
				if (tabItemVM != null)
				{
					if (vm.TabItems.Contains(tabItemVM))
					{
						vm.TabItems.Remove(tabItemVM);
					}
					if (vm.PropertiesTabItems.Contains(tabItemVM))
					{
						vm.PropertiesTabItems.Remove(tabItemVM);
					}
					if (Globals.Instance.CurrentTabItem == tabItemVM)
					{
						// The current tab is cleared only if it is the tab being closed.
						Globals.Instance.CurrentTabItem = null;
					}
					e.Handled = true;

					if (vm.TabItems.Count == 0)
					{
						// When the last document tab closes, selection falls back to the project
						// itself.
						Globals.Instance.SelectedItem = Globals.Instance.MainWindowVM.Project;
					}
				}
			}
		}

		private void OnExportProfileCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Export is enabled when either the selected item or the current tab can export;
			// Execute gives the selected item precedence.
			if (Globals.Instance.SelectedItem is IExportable ||
				Globals.Instance.CurrentTabItem is IExportable)
			{
				e.CanExecute = true;
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void OnExportProfileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			IExportable vm = Globals.Instance.SelectedItem as IExportable;
			if (vm != null)
			{
				vm.Export();
				return;
			}

			IExportable tvm = Globals.Instance.CurrentTabItem as IExportable;
			if (tvm != null)
			{
				tvm.Export();
				return;
			}
		}

		private void OnPrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Globals.Instance.SelectedItem is IPrintable ||
				Globals.Instance.CurrentTabItem is IPrintable)
			{
				// Printing also needs the current project to have at least one layout.
				if (Globals.Instance.CurrentProject.Layouts != null && Globals.Instance.CurrentProject.Layouts.Count > 0)
				{
					e.CanExecute = true;
					return;
				}
			}
			e.CanExecute = false;
		}

		private void OnRefreshDataSourceCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Globals.Instance.SelectedItem is DataSourceViewModel)
			{
				e.CanExecute = true;
				return;
			}
			e.CanExecute = false;
		}

		private void OnRefreshDataSourceExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DataSourceViewModel dsvm = Globals.Instance.SelectedItem as DataSourceViewModel;
			if (dsvm != null)
			{
				// Refresh is passed true and applies only when a data source is the selected item.
				dsvm.Refresh(true);
			}
		}

		private void OnPrintLayoutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// As with export, the selected item is printed in preference to the current tab.
			IPrintable lvm = Globals.Instance.SelectedItem as IPrintable;
			if (lvm != null)
			{
				lvm.Print();
				return;
			}

			IPrintable tvm = Globals.Instance.CurrentTabItem as IPrintable;
			if (tvm != null)
			{
				tvm.Print();
				return;
			}
		}

		#endregion // UI Commands

		public MainWindow()
		{
			InitializeComponent();

			// The view model comes from the Globals singleton, so every DataContext cast in this
			// class resolves to that shared instance.
			this.DataContext = Globals.Instance.MainWindowVM;
		}

		private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// First time use; show wizard
			await CheckForFirstTime(false);

			// Loading the startup file is queued on the dispatcher rather than run directly, so it
			// starts only after work already queued there has been processed.
			await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Func<Task>(async () =>
			{
				if (!string.IsNullOrEmpty(Globals.Instance.StartupFile))
				{
					await Globals.Instance.MainWindowVM.LoadProject(Globals.Instance.StartupFile);
				}
			}));
		}

		private void OnNewLayoutCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			// Each New command below is enabled only when a project is loaded.
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private void OnNewLayoutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).NewLayout();
		}

		private void OnNewQRCodeLayoutCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = (this.DataContext as MainWindowViewModel);
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private void OnNewQRCodeLayoutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).NewQRCodeLayout();
		}

		private void OnNewSetCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private void OnNewSetExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).NewSet();
		}

		private void OnNewConfigCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private void OnNewConfigExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).NewConfig();
		}

		private void OnNewExportProfileCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private void OnNewExportProfileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).NewExportProfile();
		}

		private void OnNewMacroCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private void OnNewMacroExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			(this.DataContext as MainWindowViewModel).NewMacro();
		}

		private void OnNewDataSourceCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private async void OnNewDataSourceExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
			NewDataSourceDialog dialog = new NewDataSourceDialog()
			{
				Owner = this
			};
			if (dialog.ShowDialog() == true)
			{
				// For a Google Sheets source the entered text may be a full address; the ID is cut
				// out of it, while a bare ID that lacks the marker is passed through unchanged.
				if (dialog.SelectedType == DataSourceType.GoogleSheets)
				{
					string id = dialog.SpreadsheetId;
					if (id.Contains(Strings.spreadsheets_d) == true)
					{
						int i = id.LastIndexOf(Strings.spreadsheets_d_);
						if (i >= 0)
						{
							// The start moves three characters past where the last marker begins.
							// Example: marker found at index 20 gives i = 23; if the next
							// separator is at index 67, j becomes 67 - 23 = 44 and the 44
							// characters from index 23 are kept.
							i += 3;
							// A separator is appended before searching so an ID that runs to the
							// end of the text still has an end point.
							int j = (id + Strings.slash).IndexOf(Strings.slash, i);
							if (j >= 0)
							{
								j -= i;
								id = id.Substring(i, j);
							}
						}
					}

					await AddGoogleSheetDataSource(viewModel, id);
				}
				else // must be a file type
				{
					if (dialog.SelectedType == DataSourceType.Excel)
					{
						string realFile = dialog.FileName;

						await AddExcelDataSource(viewModel, realFile);
					}
					else if (dialog.SelectedType == DataSourceType.Csv)
					{
						string realFile = dialog.FileName;

						await AddCsvDataSource(viewModel, realFile);
					}
				}
			}
		}

		/// <summary>
		/// The source is initialized before it is handed to the view model, so AddDataSource
		/// receives a source that has already loaded its data. The CSV and Google Sheets helpers
		/// follow the same order.
		/// </summary>
		private static async Task AddExcelDataSource(MainWindowViewModel vm, string realFile)
		{
			ExcelDataSource ds = new ExcelDataSource();
			ds.FileName = (FilePath)realFile;
			await ds.Initialize();
			vm.AddDataSource(ds);
		}

		private static async Task AddCsvDataSource(MainWindowViewModel vm, string realFile)
		{
			CsvDataSource ds = new CsvDataSource();
			ds.FileName = (FilePath)realFile;
			await ds.Initialize();
			vm.AddDataSource(ds);
		}

		private static async Task AddGoogleSheetDataSource(MainWindowViewModel vm, string realFile)
		{
			GoogleSheetsDataSource ds = new GoogleSheetsDataSource();
			ds.SpreadsheetId = realFile;
			await ds.Initialize();
			vm.AddDataSource(ds);
		}

		/// <summary>
		/// Shows the welcome wizard; a false result terminates the whole process with exit code 0,
		/// so any return from this method yields true. At startup manualLaunch is false.
		/// </summary>
		private async Task<bool> CheckForFirstTime(bool manualLaunch)
		{
			WelcomeWizard ww = new WelcomeWizard();
			bool res = await ww.ShowDialog(manualLaunch);
			if (!res)
			{
				System.Environment.Exit(0);
			}
			return true;
		}

		private void OnAboutCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OnAboutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			new AboutDialog() { Owner = this }.ShowDialog();
		}

		private void OnHelpShowWelcomeCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private async void OnHelpShowWelcomeExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Opened from the Help menu with manualLaunch true; its result is ignored here, so
			// closing the wizard does not exit the application.
			await new WelcomeWizard().ShowDialog(true);
		}

		private void OnExitCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OnExitExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		private void DocumentTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the first newly selected item is used; it becomes the current tab and is
			// selected in the properties panel as well.
			if (e.AddedItems != null & e.AddedItems.Count > 0)
			{
				TabItemViewModel tabItemVM = e.AddedItems[0] as TabItemViewModel;
				if (tabItemVM != null)
				{
					// IsSelected is set only when false, which avoids raising a change
					// notification that has no effect.
					if (!tabItemVM.IsSelected)
						tabItemVM.IsSelected = true;
					Globals.Instance.CurrentTabItem = tabItemVM;
					this.PropertiesTabControl.SelectedItem = tabItemVM;
				}
			}
		}

		private void OnCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Copy is enabled only for a selected item that implements IClipboardObject; the
			// current tab is not considered.
			e.CanExecute = (Globals.Instance.SelectedItem is IClipboardObject);
		}

		private void OnCopyExecute(object sender, ExecutedRoutedEventArgs e)
		{
			IClipboardObject co = Globals.Instance.SelectedItem as IClipboardObject;
			if (co != null)
			{
				Globals.Instance.Clipboard.Copy(co);
			}
		}

		private void OnPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IClipboardTarget target = Globals.Instance.SelectedItem as IClipboardTarget;
			if (target != null)
			{
				// Paste is enabled only when the clipboard holds a recognised data type and the
				// selected target accepts that type.
				ClipboardType type = ClipboardManager.GetDataType();
				if (type != ClipboardType.NotSet && target.CanPaste(type))
				{
					e.CanExecute = true;
					return;
				}
			}

			e.CanExecute = false;
		}

		private void OnPasteExecute(object sender, ExecutedRoutedEventArgs e)
		{
			IClipboardTarget target = Globals.Instance.SelectedItem as IClipboardTarget;
			if (target != null)
			{
				Globals.Instance.Clipboard.Paste(target);
			}
		}


		private void MainWindow_PreviewDragOver(object sender, DragEventArgs e)
		{
			if (_dragAdorner != null)
			{
				// use the position of the event args for the entire window. 
				Point p = e.GetPosition(this.cocktailMainGrid);
				_dragAdorner.UpdatePosition(p.X, p.Y);
			}
		}

		private void MainWindow_PreviewDragEnter(object sender, DragEventArgs e)
		{
			if (_dragAdorner != null)
			{
				// The adorner is shown when a drag enters the window and collapsed when it leaves,
				// keeping it only while the pointer is over the window.
				_dragAdorner.Visibility = Visibility.Visible;
			}
		}

		private void MainWindow_PreviewDragLeave(object sender, DragEventArgs e)
		{
			if (_dragAdorner != null)
			{
				_dragAdorner.Visibility = Visibility.Collapsed;
			}
		}

		internal void ShowDragAdorner(object o, DataTemplate t)
		{
			// The adorner is placed on the main grid's adorner layer; a later call replaces the
			// stored adorner without destroying the earlier one.
			_dragAdorner = new DragAdorner(o, t, this.cocktailMainGrid, AdornerLayer.GetAdornerLayer(this.cocktailMainGrid));
		}

		internal void HideDragAdorner()
		{
			if (_dragAdorner != null)
			{
				// Destroy is called before the field is cleared, so later drag events find null
				// and do nothing.
				_dragAdorner.Destroy();
				_dragAdorner = null;
			}
		}


		private void OnVisitHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OnVisitHelpExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// UseShellExecute makes the operating system open the help address with its default
			// handler.
			Process.Start(new ProcessStartInfo(Strings.httpsGitHubComDaltaRoCocktailOverview) { UseShellExecute = true });
		}

		private void OnContactCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OnContactExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Any exception from gathering the system information is logged with its message,
				// not rethrown.
				GetSystemInfo.Info(null);
			}
			catch (Exception exc)
			{
				Globals.Instance.Log.Error(Strings.SendingInfoFailed + exc.Message);
			}
		}


		private void OnReportIssueCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OnReportIssueExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens the issue page the same way as the help page.
			Process.Start(new ProcessStartInfo(Strings.httpsGithubComDaltaRoCocktail) { UseShellExecute = true });
		}

		private void OnSubmitTemplateCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			e.CanExecute = (vm != null && vm.Project != null);
		}

		private async void OnSubmitTemplateExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;

			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				InitialDirectory = Globals.Instance.RootPath,
				FileName = !string.IsNullOrEmpty(vm.Project.Model.Name) ? vm.Project.Model.Name : "CustomCocktailTemplate",
				DefaultExt = Strings.TemplateExtension,
				Filter = Strings.TemplateFileFilter
			};

			if (saveFileDialog.ShowDialog() == true)
			{
				// The archive is built from the whole project view model and written to the chosen
				// file.
				await new Archive().Create(vm.Project, saveFileDialog.FileName);
			}
		}

		private void PropertiesTabControl_Loaded(object sender, RoutedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm != null)
			{
				// Settings is the first properties tab; selection changes later insert other items
				// ahead of it.
				vm.PropertiesTabItems.Add(Globals.Instance.Settings);
				this.PropertiesTabControl.SelectedItem = Globals.Instance.Settings;
				// PropertyChangedEventManager holds these handlers weakly, so the long-lived
				// Globals instance does not keep the window alive; both are removed again on
				// unload.
				System.ComponentModel.PropertyChangedEventManager.AddHandler(Globals.Instance, Globals_SelectedItemChanged, nameof(Globals.SelectedItem));
				System.ComponentModel.PropertyChangedEventManager.AddHandler(Globals.Instance, Globals_SelectedPointChanged, nameof(Globals.SelectedPoint));
			}
		}

		private void PropertiesTabControl_Unloaded(object sender, RoutedEventArgs e)
		{
			System.ComponentModel.PropertyChangedEventManager.RemoveHandler(Globals.Instance, Globals_SelectedItemChanged, nameof(Globals.SelectedItem));
			System.ComponentModel.PropertyChangedEventManager.RemoveHandler(Globals.Instance, Globals_SelectedPointChanged, nameof(Globals.SelectedPoint));
		}

		/// <summary>
		/// Keeps at most one point tab: every existing point tab is removed, then the newly
		/// selected point, if any, is put at the front and selected.
		/// </summary>
		private void Globals_SelectedPointChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm == null)
			{
				return;
			}

			ObservableCollection<ViewModelBase> items = vm.PropertiesTabItems;

			// only one point is shown at a time
			foreach (PointViewModel oldPoint in items.OfType<PointViewModel>().ToList())
			{
				items.Remove(oldPoint);
			}

			PointViewModel point = Globals.Instance.SelectedPoint;
			if (point != null)
			{
				items.Insert(0, point);
				this.PropertiesTabControl.SelectedItem = point;
				return;
			}

			ViewModelBase selected = Globals.Instance.SelectedItem;
			// With no point selected, the panel returns to the selected item only if it already
			// has a tab.
			if (selected != null && items.Contains(selected))
			{
				this.PropertiesTabControl.SelectedItem = selected;
			}
		}

		/// <summary>
		/// Adds the newly selected item as the front properties tab and selects it, trimming older
		/// tabs from the front so the strip stays small. Nothing happens for a null selection or a
		/// project folder.
		/// </summary>
		private void Globals_SelectedItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			ViewModelBase selected = Globals.Instance.SelectedItem;
			if (selected == null || selected is ProjectFolderViewModel)
			{
				return;
			}

			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (vm == null)
			{
				return;
			}

			ObservableCollection<ViewModelBase> items = vm.PropertiesTabItems;
			// Layouts, sets, data sources, export profiles and configs count as project items,
			// which may replace a layout tab at the front.
			bool isProjectItem = selected is LayoutViewModel ||
				selected is SetViewModel ||
				selected is DataSourceViewModel ||
				selected is ExportProfileViewModel ||
				selected is ConfigViewModel;

			if (!items.Contains(selected))
			{
				// With four tabs the front one is always dropped, and a second one too when a
				// project item arrives. Example: four tabs and a set selected leaves two, and
				// inserting the set makes three.
				if (items.Count == 4)
				{
					items.Remove(items.FirstOrDefault());
					if (isProjectItem)
					{
						items.Remove(items.FirstOrDefault());
					}
				}
				else if (items.Count == 3)
				{
					// With three tabs and a layout at the front, the layout is kept unless a
					// project item arrives; any other front tab is dropped. Example: a layout in
					// front and a non-project item selected keeps the layout, and the insert
					// brings the count to four.
					if (items.FirstOrDefault() is LayoutViewModel)
					{
						if (isProjectItem)
						{
							items.Remove(items.FirstOrDefault());
						}
					}
					else
					{
						items.Remove(items.FirstOrDefault());
					}
				}
				items.Insert(0, selected);
			}
			else if (items.Count > 3 && selected is LayoutViewModel)
			{
				items.Remove(items.FirstOrDefault());
			}

			this.PropertiesTabControl.SelectedItem = selected;
		}
	}
}
