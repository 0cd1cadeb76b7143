/*
 * Code-behind for a tree of project items that routes double-clicks, right-clicks and command
 * requests to the view model behind the element the user acted on. Each command has a CanExecute
 * check and an Executed handler. Both read the DataContext of the event's OriginalSource and
 * pattern-match it against view model types or capability interfaces, so an element with an
 * unmatched context does nothing. The shared state is the Project property, which receives
 * removals, and Globals.Instance, which supplies the main window's tab list and the clipboard
 * manager.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cocktail.Model.Data;
using Cocktail.Utility;
using Cocktail.ViewModel;
using Cocktail.ViewModel.Export;
using Localized = App.Views.Localized;

namespace Cocktail.View;

public sealed partial class ProjectTreeView : UserControl
{
    public ProjectTreeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered with a null default. Remove forwards deletions to this project, so it has to be
    /// set before removals can reach the model.
    /// </summary>
    public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register(
        "Project", typeof(ProjectViewModel), typeof(ProjectTreeView), new PropertyMetadata(null));

    public ProjectViewModel Project
    {
        get => (ProjectViewModel)GetValue(ProjectProperty);
        set => SetValue(ProjectProperty, value);
    }

    /// <summary>
    /// Opens any tab-capable item in the main window except the project node, which is itself a
    /// TabItemViewModel but is never opened as a tab. The event is marked handled only when a tab
    /// was actually added.
    /// </summary>
    private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is TabItemViewModel item && !(item is ProjectViewModel))
        {
            Globals.Instance.MainWindowVM.AddTabItem(item);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Makes the right-clicked item selected and focused, so commands run next act on it rather
    /// than on the previous selection. Handling the event stops it bubbling to handlers further up
    /// the tree.
    /// </summary>
    private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        TreeViewItem treeViewItem = (TreeViewItem)sender;
        treeViewItem.IsSelected = true;
        treeViewItem.Focus();
        e.Handled = true;
    }

    /// <summary>
    /// Always enabled; Print ignores elements whose DataContext is not IPrintable.
    /// </summary>
    private void CheckCanPrint(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    private void Print(object sender, ExecutedRoutedEventArgs e)
    {
        if ((e.OriginalSource as FrameworkElement)?.DataContext is IPrintable host)
        {
            host.Print();
        }
    }

    /// <summary>
    /// Always enabled; Copy does nothing unless the DataContext is an IClipboardObject.
    /// </summary>
    private void CheckCanCopy(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    private void Copy(object sender, ExecutedRoutedEventArgs e)
    {
        if ((e.OriginalSource as FrameworkElement)?.DataContext is IClipboardObject source)
        {
            Globals.Instance.Clipboard.Copy(source);
        }
    }

    /// <summary>
    /// Enabled only when the element's context is a paste target, the clipboard holds a recognised
    /// type (anything but NotSet), and the target accepts that type. For example, a target whose
    /// CanPaste rejects the current kind leaves paste disabled. Every failing branch falls through
    /// to the explicit false at the end.
    /// </summary>
    private void CheckCanPaste(object sender, CanExecuteRoutedEventArgs e)
    {
        IClipboardTarget? target = (e.OriginalSource as FrameworkElement)?.DataContext as IClipboardTarget;
        if (target != null)
        {
            ClipboardType kind = ClipboardManager.GetDataType();
            if (kind != ClipboardType.NotSet && target.CanPaste(kind))
            {
                e.CanExecute = true;
                return;
            }
        }

        e.CanExecute = false;
    }

    private void Paste(object sender, ExecutedRoutedEventArgs e)
    {
        if ((e.OriginalSource as FrameworkElement)?.DataContext is IClipboardTarget target)
        {
            Globals.Instance.Clipboard.Paste(target);
        }
    }

    /// <summary>
    /// Always enabled; Export acts only on IExportable contexts.
    /// </summary>
    private void CheckCanExport(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    private void Export(object sender, ExecutedRoutedEventArgs e)
    {
        if ((e.OriginalSource as FrameworkElement)?.DataContext is IExportable source)
        {
            source.Export();
        }
    }

    /// <summary>
    /// Enables the command for projects, layouts and sets that have a non-empty path. The project's
    /// FileName is checked directly, while layouts and sets are checked through FileName.FullPath.
    /// Any other context returns without setting CanExecute, which keeps its default of false.
    /// </summary>
    private void CheckCanOpenFileLocation(object sender, CanExecuteRoutedEventArgs e)
    {
        FrameworkElement element = e.OriginalSource as FrameworkElement;
        if (element != null)
        {
            ProjectViewModel? projectVM = element.DataContext as ProjectViewModel;
            if (projectVM != null)
            {
                e.CanExecute = !String.IsNullOrEmpty(projectVM.Model.FileName);
                return;
            }

            LayoutViewModel? layoutVM = element.DataContext as LayoutViewModel;
            if (layoutVM != null)
            {
                e.CanExecute = !String.IsNullOrEmpty(layoutVM.Model.FileName.FullPath);
                return;
            }

            SetViewModel? setVM = element.DataContext as SetViewModel;
            if (setVM != null)
            {
                e.CanExecute = !String.IsNullOrEmpty(setVM.Model.FileName.FullPath);
            }
        }
    }

    /// <summary>
    /// Uses the same type order and the same path members as CheckCanOpenFileLocation, so a path
    /// that passed the check is the one shown in the folder.
    /// </summary>
    private void OpenFileLocation(object sender, ExecutedRoutedEventArgs e)
    {
        FrameworkElement element = e.OriginalSource as FrameworkElement;
        if (element != null)
        {
            ProjectViewModel? projectVM = element.DataContext as ProjectViewModel;
            if (projectVM != null)
            {
                Explorer.ShowInFolder(projectVM.Model.FileName);
                return;
            }

            LayoutViewModel? layoutVM = element.DataContext as LayoutViewModel;
            if (layoutVM != null)
            {
                Explorer.ShowInFolder(layoutVM.Model.FileName.FullPath);
                return;
            }

            SetViewModel? setVM = element.DataContext as SetViewModel;
            if (setVM != null)
            {
                Explorer.ShowInFolder(setVM.Model.FileName.FullPath);
            }
        }
    }

    /// <summary>
    /// Always enabled. Remove itself picks the item type and asks for confirmation.
    /// </summary>
    private void CheckCanRemove(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    /// <summary>
    /// Checks the context in a fixed order: data source, set, layout, then export profile. Each
    /// type gets its own confirmation message. Only Option1 (the "yes, remove" choice) deletes; any
    /// other Choice keeps the item. On confirmation, the item's open tab is closed first and then
    /// the matching Project.Remove* call drops it from the project.
    /// </summary>
    private void Remove(object sender, ExecutedRoutedEventArgs e)
    {
        FrameworkElement element = e.OriginalSource as FrameworkElement;
        if (element != null)
        {
            DataSourceViewModel? dataSourceVM = element.DataContext as DataSourceViewModel;
            if (dataSourceVM != null)
            {
                var confirmationDialog = new ChoiceDialog()
                                         {
                                             Owner  = Application.Current.MainWindow,
                                             Message = Localized.RemoveDataSource,
                                             Option1 = Localized.YesRemove,
                                             Option2 = Localized.NoKeep
                                         };
                // ShowDialog blocks until the dialog closes, so Choice is final when it is read on
                // the next line.
                confirmationDialog.ShowDialog();
                if (confirmationDialog.Choice == Choice.Option1)
                {
                    Globals.Instance.MainWindowVM.TabItems.Remove(dataSourceVM);
                    Project.RemoveDataSource(dataSourceVM);
                }

                // Returns so the context is never also tested against the later types.
                return;
            }

            SetViewModel? setVM = element.DataContext as SetViewModel;
            if (setVM != null)
            {
                var confirmationDialog = new ChoiceDialog()
                                         {
                                             Owner  = Application.Current.MainWindow,
                                             Message = Localized.RemoveSet,
                                             Option1 = Localized.YesRemove,
                                             Option2 = Localized.NoKeep
                                         };
                confirmationDialog.ShowDialog();
                if (confirmationDialog.Choice == Choice.Option1)
                {
                    Globals.Instance.MainWindowVM.TabItems.Remove(setVM);
                    Project.RemoveSet(setVM);
                }

                return;
            }

            LayoutViewModel? layoutVM = element.DataContext as LayoutViewModel;
            if (layoutVM != null)
            {
                var confirmationDialog = new ChoiceDialog()
                                         {
                                             Owner  = Application.Current.MainWindow,
                                             Message = Localized.RemoveLayout,
                                             Option1 = Localized.YesRemove,
                                             Option2 = Localized.NoKeep
                                         };
                confirmationDialog.ShowDialog();
                if (confirmationDialog.Choice == Choice.Option1)
                {
                    Globals.Instance.MainWindowVM.TabItems.Remove(layoutVM);
                    Project.RemoveLayout(layoutVM);
                }

                return;
            }

            ExportProfileViewModel? exportVM = element.DataContext as ExportProfileViewModel;
            if (exportVM != null)
            {
                var confirmationDialog = new ChoiceDialog()
                                         {
                                             Owner  = Application.Current.MainWindow,
                                             Message = Localized.RemoveExportProfile,
                                             Option1 = Localized.YesRemove,
                                             Option2 = Localized.NoKeep
                                         };
                confirmationDialog.ShowDialog();
                if (confirmationDialog.Choice == Choice.Option1)
                {
                    Globals.Instance.MainWindowVM.TabItems.Remove(exportVM);
                    Project.RemoveExportProfile(exportVM);
                }
            }
        }
    }

    /// <summary>
    /// Always enabled; AddFilter acts only when the context is a DataSourceViewModel.
    /// </summary>
    private void CheckCanAddFilter(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    private void AddFilter(object sender, ExecutedRoutedEventArgs e)
    {
        FrameworkElement element = e.OriginalSource as FrameworkElement;
        if (element != null)
        {
            DataSourceViewModel? dataSource = element.DataContext as DataSourceViewModel;
            // The null-conditional call makes non-data-source contexts a no-op.
            dataSource?.AddFilter();
        }
    }

    /// <summary>
    /// Sets CanExecute only for data source contexts; elsewhere it stays at its default of false.
    /// </summary>
    private void CheckCanOpenExternal(object sender, CanExecuteRoutedEventArgs e)
    {
        FrameworkElement element = e.OriginalSource as FrameworkElement;
        if (element != null && element.DataContext is DataSourceViewModel)
        {
            e.CanExecute = true;
        }
    }

    /// <summary>
    /// Opens the data source in its external application, chosen by the concrete model type. A data
    /// source model that is neither Google Sheets nor Excel passes the check but does nothing here.
    /// </summary>
    private void OpenExternal(object sender, ExecutedRoutedEventArgs e)
    {
        FrameworkElement element = e.OriginalSource as FrameworkElement;
        if (element != null)
        {
            DataSourceViewModel? dataSource = element.DataContext as DataSourceViewModel;
            if (dataSource != null)
            {
                GoogleSheetsDataSource? gsds = dataSource.Model as GoogleSheetsDataSource;
                if (gsds != null)
                {
                    // Builds the spreadsheet's web address from its id. UseShellExecute hands the
                    // address to the shell, which opens it in the default browser.
                    Process.Start(new ProcessStartInfo("https://docs.google.com/spreadsheets/d/" + gsds.SpreadsheetId) { UseShellExecute = true });
                    return;
                }

                ExcelDataSource? eds = dataSource.Model as ExcelDataSource;
                if (eds != null)
                {
                    // Opens the workbook file with whatever application the shell associates with
                    // it, which is why UseShellExecute is set.
                    Process.Start(new ProcessStartInfo(eds.FileName.FullPath) { UseShellExecute = true });
                }
            }
        }
    }
}
