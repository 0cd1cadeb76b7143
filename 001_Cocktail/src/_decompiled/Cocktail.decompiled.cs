/*
 * Code-behind for the main WPF window: it connects routed commands, window events and drag
 * feedback to the MainWindowViewModel that the constructor takes from the AppSession singleton and
 * stores in DataContext. Most CanExecute handlers enable a command by checking whether a project
 * is open. Undo, redo, preview and cut first try the session's SelectedItem and then fall back to
 * CurrentTabItem. The Close Project command and window closing both go through
 * ConfirmCloseProject, where true means "cancel the close". A drag overlay follows the order
 * ShowAdorner, then the preview drag events, then HideAdorner.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.View;

namespace App.Views
{
	public sealed partial class MainWindow2 : Window
	{
		/// <summary>
		/// Drag overlay that is live between ShowAdorner and HideAdorner; while it is null, the
		/// preview drag handlers do nothing.
		/// </summary>
		private DropAdorner dropAdorner;

		public static LayoutDesignerView GetStartupPage()
		{
			return null;
		}

		public MainWindow2()
		{
			InitializeComponent();
			// Every handler below reads the view model back through a DataContext cast, so this
			// assignment must happen before any command can run; with a null or empty StartupFile,
			// the window opens with no project.
			base.DataContext = AppSession.Instance.MainWindowVM;
			if (!string.IsNullOrEmpty(AppSession.Instance.StartupFile))
			{
				AppSession.Instance.MainWindowVM.OpenProject(AppSession.Instance.StartupFile);
			}
		}

		internal void ShowAdorner(object content, DataTemplate template)
		{
			// The overlay sits on MainGrid's adorner layer, and Window_PreviewDragOver positions
			// it in MainGrid coordinates, so both must use the same element.
			dropAdorner = new DropAdorner(content, template, MainGrid, AdornerLayer.GetAdornerLayer(MainGrid));
		}

		internal void HideAdorner()
		{
			// The field is cleared after Remove, so later drag events skip the overlay and a
			// second HideAdorner call does nothing.
			DropAdorner adorner = dropAdorner;
			if (adorner != null)
			{
				adorner.Remove();
				dropAdorner = null;
			}
		}

		private void NewProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			// New and Open are offered only while no project is open; a project must be closed
			// before another can be started.
			e.CanExecute = viewModel != null && viewModel.Project == null;
		}

		private void NewProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			NewProjectDialog newProjectDialog = new NewProjectDialog
			{
				Owner = this
			};
			bool? flag = newProjectDialog.ShowDialog();
			// ShowDialog returns a nullable bool; only an explicit true continues, and both false
			// and null return without changes.
			if (!(flag.GetValueOrDefault() == true & flag.HasValue))
			{
				return;
			}
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			// The chosen folder is made absolute and created if missing; a creation failure is
			// logged and ends the command with no project made.
			string text = Path.GetFullPath(newProjectDialog.ProjectFolder);
			if (!Directory.Exists(text))
			{
				try
				{
					Directory.CreateDirectory(text);
				}
				catch
				{
					AppSession.Instance.Log.Error("Unable to create folder " + text);
					return;
				}
			}
			// From a template, the generator returns the new project file path, which is opened
			// first; ProjectName is written only after opening, because Project is set by
			// OpenProject.
			if (newProjectDialog.GetCreateFromTemplate())
			{
				string text2 = ProjectGenerator.CreateFromTemplate(newProjectDialog.TemplateFile, text, newProjectDialog.ProjectName);
				viewModel.OpenProject(text2);
				viewModel.Project.Properties["ProjectName"].Value = newProjectDialog.ProjectName;
				return;
			}
			// Without a template, the file is the project name plus ".kaj" inside the folder; for
			// example, folder C:\Work and name Album give C:\Work\Album.kaj.
			string text3 = Path.Combine(text, newProjectDialog.ProjectName + ".kaj");
			viewModel.CreateProject(newProjectDialog.ProjectName, text3);
		}

		private void OpenProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project == null;
		}

		private void OpenProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.Filter = "Kaitai Album files (*.kaj)|*.kaj|All files (*.*)|*.*";
			Microsoft.Win32.OpenFileDialog openFileDialog2 = openFileDialog;
			bool? flag = openFileDialog2.ShowDialog();
			if (flag.GetValueOrDefault() == true & flag.HasValue)
			{
				viewModel.OpenProject(openFileDialog2.FileName);
			}
		}

		private void SplitHorizontal_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Splitting needs a current tab; horizontal passes false and vertical passes true to
			// the static SplitView.
			e.CanExecute = AppSession.Instance.CurrentTabItem != null;
		}

		private void SplitHorizontal_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel.SplitView(false);
		}

		private void SplitVertical_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = AppSession.Instance.CurrentTabItem != null;
		}

		private void SplitVertical_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel.SplitView(true);
		}

		private void SaveProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if ((base.DataContext as MainWindowViewModel)?.Project != null)
			{
				e.CanExecute = true;
			}
		}

		private void SaveProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).SaveProject();
		}

		private void CloseProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			if ((base.DataContext as MainWindowViewModel)?.Project != null)
			{
				e.CanExecute = true;
			}
		}

		private void CloseProject_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			// ConfirmCloseProject returns false when closing may go ahead, so this block runs when
			// the user saved, chose not to save, or had nothing unsaved.
			if (viewModel != null && viewModel.Project != null && !ConfirmCloseProject(viewModel))
			{
				viewModel.TabItems.Clear();
				AppSession.Instance.SelectedItem = null;
				AppSession.Instance.CurrentTabItem = null;
				// Clearing Project is queued at Background priority, so it runs after the tab and
				// selection changes have been handled; the requery then re-checks every CanExecute
				// that depends on Project, so New and Open become available again.
				base.Dispatcher.BeginInvoke(new Action(() =>
				{
					viewModel.Project = null;
					CommandManager.InvalidateRequerySuggested();
				}), DispatcherPriority.Background);
			}
		}

		private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The selected item's undo history wins over the open tab's; if neither has one,
			// CanExecute keeps its default.
			if (AppSession.Instance.SelectedItem != null && AppSession.Instance.SelectedItem.UndoContext != null)
			{
				e.CanExecute = AppSession.Instance.SelectedItem.UndoContext.CanUndo;
			}
			else if (AppSession.Instance.CurrentTabItem != null && AppSession.Instance.CurrentTabItem.UndoContext != null)
			{
				e.CanExecute = AppSession.Instance.CurrentTabItem.UndoContext.CanUndo;
			}
		}

		private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem != null && AppSession.Instance.SelectedItem.UndoContext != null)
			{
				AppSession.Instance.SelectedItem.UndoContext.Undo();
			}
			else if (AppSession.Instance.CurrentTabItem != null)
			{
				AppSession.Instance.CurrentTabItem.UndoContext.Undo();
			}
		}

		private void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem != null && AppSession.Instance.SelectedItem.UndoContext != null)
			{
				e.CanExecute = AppSession.Instance.SelectedItem.UndoContext.CanRedo;
			}
			else if (AppSession.Instance.CurrentTabItem != null && AppSession.Instance.CurrentTabItem.UndoContext != null)
			{
				e.CanExecute = AppSession.Instance.CurrentTabItem.UndoContext.CanRedo;
			}
		}

		private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem != null && AppSession.Instance.SelectedItem.UndoContext != null)
			{
				AppSession.Instance.SelectedItem.UndoContext.Redo();
			}
			else if (AppSession.Instance.CurrentTabItem != null)
			{
				AppSession.Instance.CurrentTabItem.UndoContext.Redo();
			}
		}

		private void EditMacros_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			if ((base.DataContext as MainWindowViewModel)?.Project != null)
			{
				e.CanExecute = true;
			}
		}

		private void EditMacros_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			if (viewModel?.Project != null)
			{
				// The macro store is added to the tabs only once; running the command again just
				// brings the existing tab to the front.
				if (!viewModel.TabItems.Contains(viewModel.Project.MacroStore))
				{
					viewModel.TabItems.Add(viewModel.Project.MacroStore);
				}
				AppSession.Instance.CurrentTabItem = viewModel.Project.MacroStore;
			}
		}

		private void Preferences_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Preferences_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).ShowPreferences();
		}

		private void CloseAllTabs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			// Close All Tabs is enabled only while at least one tab is open.
			if ((base.DataContext as MainWindowViewModel)?.TabItems != null && (base.DataContext as MainWindowViewModel).TabItems.Count > 0)
			{
				e.CanExecute = true;
			}
		}

		private void CloseAllTabs_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).TabItems.Clear();
			// Marking the event handled stops the command from routing past this window.
			e.Handled = true;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			if (viewModel != null)
			{
				// Setting Cancel to true keeps the window open, which happens only when the user
				// cancels the unsaved-changes prompt.
				e.Cancel = ConfirmCloseProject(viewModel);
			}
		}

		/// <summary>
		/// Returns true to mean "abort the close". A project counts as saved when its own undo
		/// context is saved, it has no untracked changes, and every data source, layout and set
		/// reports saved; each loop also tests flag, so checking stops at the first unsaved item.
		/// For example, a saved project whose Layouts[1] is unsaved sets flag false at j = 1, skips
		/// the sets loop and shows the dialog. Save and Close saves and returns false; Close
		/// without Saving returns false; Cancel or dismissing the dialog returns true.
		/// </summary>
		private static bool ConfirmCloseProject(MainWindowViewModel viewModel)
		{
			if (viewModel.Project != null)
			{
				bool flag = viewModel.Project.UndoContext.IsSaved && !viewModel.Project.HasUntrackedChanges;
				for (int i = 0; flag && i < viewModel.Project.DataSources.Count; i++)
				{
					if (!viewModel.Project.DataSources[i].UndoContext.IsSaved)
					{
						flag = false;
					}
				}
				for (int j = 0; flag && j < viewModel.Project.Layouts.Count; j++)
				{
					if (!viewModel.Project.Layouts[j].UndoContext.IsSaved)
					{
						flag = false;
					}
				}
				for (int k = 0; flag && k < viewModel.Project.Sets.Count; k++)
				{
					if (!viewModel.Project.Sets[k].UndoContext.IsSaved)
					{
						flag = false;
					}
				}
				if (!flag)
				{
					ChoiceDialog choiceDialog = new ChoiceDialog
					{
						Message = "It looks like this project has unsaved changes",
						Option1 = "Save and Close",
						Option2 = "Close without Saving",
						IsCancelEnabled = true
					};
					bool? flag2 = choiceDialog.ShowDialog();
					if (flag2.GetValueOrDefault() == true & flag2.HasValue)
					{
						if (choiceDialog.GetChoice() == DialogChoice.Option1)
						{
							viewModel.Project.Save(false);
						}
						return false;
					}
					return true;
				}
			}
			return false;
		}

		private void CloseTabButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			FrameworkElement frameworkElement = sender as FrameworkElement;
			// The close button's DataContext is the document shown in its tab, so removing that
			// document from TabItems closes the tab.
			if (frameworkElement != null && frameworkElement.DataContext is DocumentBase item)
			{
				viewModel.TabItems.Remove(item);
				e.Handled = true;
			}
		}

		private void Preview_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Preview needs a model host, taken from the selection or the current tab, and at
			// least one layout in the current project.
			if (((AppSession.Instance.SelectedItem is IModelHost) || (AppSession.Instance.CurrentTabItem is IModelHost)) && AppSession.Instance.CurrentProject.Layouts != null && AppSession.Instance.CurrentProject.Layouts.Count > 0)
			{
				e.CanExecute = true;
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void RefreshDataSource_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Refresh is offered only when the selection itself is a data source; a tab alone does
			// not enable it.
			if (AppSession.Instance.SelectedItem is DataSourceViewModel)
			{
				e.CanExecute = true;
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void RefreshDataSource_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem is DataSourceViewModel dataSourceViewModel)
			{
				dataSourceViewModel.Refresh();
			}
		}

		private void Preview_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// As in Preview_CanExecute, the selection takes precedence over the current tab.
			if (AppSession.Instance.SelectedItem is IModelHost modelHost)
			{
				modelHost.ShowPreview();
			}
			else if (AppSession.Instance.CurrentTabItem is IModelHost modelHost2)
			{
				modelHost2.ShowPreview();
			}
		}

		private void AddLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void AddLayout_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).AddLayout();
		}

		private void AddSet_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void AddSet_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).AddSet();
		}

		private void AddDataSource_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private async void AddDataSource_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			DataSourceDialog dataSourceDialog = new DataSourceDialog
			{
				Owner = this
			};
			bool? flag = dataSourceDialog.ShowDialog();
			// The dialog must return an explicit true; a closed or cancelled dialog adds nothing.
			if (!flag.HasValue || !flag.Value)
			{
				return;
			}
			if (dataSourceDialog.SelectedType == SpreadsheetSource.GoogleSheets)
			{
				string spreadsheetId = dataSourceDialog.SpreadsheetId;
				// When the entered text contains the lookup marker, the ID is cut out between two
				// other markers: the start moves 3 characters past the last match of the first
				// marker, and the length runs up to the last match of the second. For example, a
				// first match at index 20 and a second at 67 give Substring(23, 44). If either
				// marker is missing, the text is passed through unchanged.
				if (spreadsheetId.Contains(ResourceStrings.Lookup(66521690)))
				{
					int start = spreadsheetId.LastIndexOf(ResourceStrings.Lookup(66521666));
					if (start >= 0)
					{
						start += 3;
						int length = spreadsheetId.LastIndexOf(ResourceStrings.Lookup(66521672));
						if (length >= 0)
						{
							length -= start;
							spreadsheetId = spreadsheetId.Substring(start, length);
						}
					}
				}
				// The handler is async void, so the dialog closes before loading finishes, and the
				// window stays responsive while the sheet loads.
				await LoadGoogleSheetsAsync(viewModel, spreadsheetId);
			}
			else if (dataSourceDialog.SelectedType == SpreadsheetSource.Excel)
			{
				await LoadExcelAsync(viewModel, dataSourceDialog.FileName);
			}
		}

		/// <summary>
		/// The source is added to the view model only after LoadAsync completes; if loading throws,
		/// AddDataSource is never reached and the project is unchanged.
		/// </summary>
		private static async Task LoadExcelAsync(MainWindowViewModel viewModel, string filePath)
		{
			ExcelDataSource excelDataSource = new ExcelDataSource();
			excelDataSource.FileName = (FilePath)filePath;
			await excelDataSource.LoadAsync();
			viewModel.AddDataSource(excelDataSource);
		}

		/// <summary>
		/// Follows the same load-then-add order as LoadExcelAsync, using a spreadsheet ID in place
		/// of a file path.
		/// </summary>
		private static async Task LoadGoogleSheetsAsync(MainWindowViewModel viewModel, string spreadsheetId)
		{
			GoogleSheetsDataSource googleSheetsDataSource = new GoogleSheetsDataSource();
			googleSheetsDataSource.SpreadsheetId = spreadsheetId;
			await googleSheetsDataSource.LoadAsync();
			viewModel.AddDataSource(googleSheetsDataSource);
		}

		private void ExportImages_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void ExportImages_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).ExportImages();
		}

		private void ExportPdf_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void ExportPdf_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).ExportPdf();
		}

		private void AddImageFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void AddImageFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).AddImageFolder();
		}

		private void ProjectSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void ProjectSettings_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			(base.DataContext as MainWindowViewModel).ShowProjectSettings();
		}

		private void About_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void About_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			new AboutDialog
			{
				Owner = this
			}.ShowDialog();
		}

		private void Exit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Copy works only on the selection and goes through the session's clipboard service;
			// Cut below uses a different interface and can also act on the current tab.
			e.CanExecute = AppSession.Instance.SelectedItem is IClipboardSource2;
		}

		private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem is IClipboardSource2 source)
			{
				AppSession.Instance.Clipboard.Copy(source);
			}
		}

		private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem is IDropTarget target)
			{
				// Paste is enabled only when the clipboard holds content of a known kind and the
				// selected target accepts that kind; the handler checks this each time commands
				// are requeried.
				ClipboardKind kind = ClipboardService.GetClipboardKind();
				if (kind != ClipboardKind.NotSet && target.CanPaste(kind))
				{
					e.CanExecute = true;
					return;
				}
			}
			e.CanExecute = false;
		}

		private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem is IDropTarget target)
			{
				// Paste goes through the session clipboard service, which receives the target.
				AppSession.Instance.Clipboard.Paste(target);
			}
		}

		private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Cut is enabled by either the selection or the current tab; when both qualify, the
			// selection is cut.
			e.CanExecute = AppSession.Instance.SelectedItem is global::IClipboardSource || AppSession.Instance.CurrentTabItem is global::IClipboardSource;
		}

		private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppSession.Instance.SelectedItem is global::IClipboardSource source)
			{
				source.Cut();
			}
			else if (AppSession.Instance.CurrentTabItem is global::IClipboardSource source2)
			{
				source2.Cut();
			}
		}

		private void Window_PreviewDragOver(object sender, DragEventArgs e)
		{
			if (dropAdorner != null)
			{
				// The overlay follows the pointer in MainGrid coordinates, the same element it was
				// attached to in ShowAdorner.
				Point position = e.GetPosition(MainGrid);
				dropAdorner.UpdatePosition(position.X, position.Y);
			}
		}

		private void Window_PreviewDragEnter(object sender, DragEventArgs e)
		{
			if (dropAdorner != null)
			{
				// Entering the window shows the overlay again after a previous drag leave
				// collapsed it; the overlay object is kept until HideAdorner.
				dropAdorner.Visibility = Visibility.Visible;
			}
		}

		private void Window_PreviewDragLeave(object sender, DragEventArgs e)
		{
			if (dropAdorner != null)
			{
				dropAdorner.Visibility = Visibility.Collapsed;
			}
		}

		private void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// UseShellExecute hands the address to the operating system, which opens it with the
			// default handler instead of starting it as an executable.
			Process.Start(new ProcessStartInfo("https://docs.example/wiki/Help-Index")
			{
				UseShellExecute = true
			});
		}

		private void CheckForUpdates_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CheckForUpdates_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// An update-check failure is only logged; the exception is not rethrown, so the
				// window stays open.
				Updater.CheckForUpdates(null);
			}
			catch (Exception ex)
			{
				AppSession.Instance.Log.Error("Unable to check for updates: " + ex.Message);
			}
		}

		private void Releases_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Releases_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo("https://docs.example/releases")
			{
				UseShellExecute = true
			});
		}

		private void GenerateCode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			e.CanExecute = viewModel != null && viewModel.Project != null;
		}

		private void GenerateCode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindowViewModel viewModel = base.DataContext as MainWindowViewModel;
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			// The save dialog starts in the session root path and suggests the model's name,
			// falling back to a fixed name; DefaultExt is appended when the user types no
			// extension.
			saveFileDialog.InitialDirectory = AppSession.Instance.RootPath;
			saveFileDialog.FileName = ((!string.IsNullOrEmpty(viewModel.Project.Model.Name)) ? viewModel.Project.Model.Name : "Generate Code");
			saveFileDialog.DefaultExt = ".kaj.code";
			saveFileDialog.Filter = "Code generation files (*.kaj.code)|*.kaj.code|All files (*.*)|*.*";
			Microsoft.Win32.SaveFileDialog saveFileDialog2 = saveFileDialog;
			bool? flag = saveFileDialog2.ShowDialog();
			if (flag.GetValueOrDefault() == true & flag.HasValue)
			{
				new ProjectGenerator().GenerateCode(viewModel.Project, saveFileDialog2.FileName);
			}
		}

		private async Task<bool> CheckStartupAsync()
		{
			// A failed startup check ends the process with exit code 0, so the return of true is
			// reached only when the check passes.
			if (!await new StartupCheck().RunAsync())
			{
				Environment.Exit(0);
			}
			return true;
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs once the window has loaded, so the startup check happens after the window is
			// shown.
			await CheckStartupAsync();
		}

		private void DocumentTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the first newly selected tab is considered: its document is marked selected if
			// it is not already, and deselected tabs are left alone.
			if (e.AddedItems != null & e.AddedItems.Count > 0 && e.AddedItems[0] is DocumentBase { IsSelected: false } document)
			{
				document.IsSelected = true;
			}
		}
	}
}
