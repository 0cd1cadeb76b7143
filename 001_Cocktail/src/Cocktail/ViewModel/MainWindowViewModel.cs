using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;
using Cocktail.Model;
using System.Linq;
using System.Windows;
using Cocktail.View;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.ViewModel.Export;

namespace Cocktail.ViewModel
{
  /// <summary>
  /// Holds the open project, the document tabs and the property tabs of the main window.
  /// </summary>
  public class MainWindowViewModel : ViewModelBase
  {
    ProjectViewModel m_project;
    ObservableCollection<TabItemViewModel> m_tabItems = new ObservableCollection<TabItemViewModel>();
    ObservableCollection<ViewModelBase> m_propertiesTabItems = new ObservableCollection<ViewModelBase>();
    PropertyCollection m_toolbarProperties;
    LayoutViewModel m_selectedLayoutVM;

    public MainWindowViewModel()
      : base(null, null)
    {

    }

    /// <summary>
    /// Version.ToString(3) gives major.minor.build and throws if the version has fewer than three
    /// components.
    /// </summary>
    public static string Title { get { return AppConstants.Title + " v" + Globals.Instance.EditorVersion.ToString(3); } }

    public ProjectViewModel Project
    {
      get { return m_project; }
      set
      {
        m_project = value;

        // Force this back on. Prevent existing cached app from overwriting these settings.
        m_project?.Model?.ApplyColorManagement();

        OnPropertyChanged("Project");
      }
    }

    public ObservableCollection<TabItemViewModel> TabItems { get { return m_tabItems; } private set { m_tabItems = value; OnPropertyChanged("TabItems"); } }
    public ObservableCollection<ViewModelBase> PropertiesTabItems { get { return m_propertiesTabItems; } private set { m_propertiesTabItems = value; OnPropertyChanged("PropertiesTabItems"); } }

    public PropertyCollection ToolBarProperties { get { return m_toolbarProperties; } set { m_toolbarProperties = value; OnPropertyChanged("ToolBarProperties"); } }

    /// <summary>
    /// The layout last selected, the one the layout editor shows
    /// </summary>
    public LayoutViewModel SelectedLayoutVM { get { return m_selectedLayoutVM; } set { m_selectedLayoutVM = value; OnPropertyChanged("SelectedLayoutVM"); } }


    internal void AddGlobalProperties()
    {
      if (!PropertiesTabItems.Contains(Globals.Instance.Settings))
      {
        PropertiesTabItems.Add(Globals.Instance.Settings);
      }
    }

    /// <summary>
    /// A tab is never added twice, but it always becomes the current tab.
    /// </summary>
    internal void AddTabItem(TabItemViewModel newTabItem)
    {      
      if (!TabItems.Contains(newTabItem))
      {
        TabItems.Add(newTabItem);
      }

      Globals.Instance.CurrentTabItem = newTabItem;
    }


    /// <summary>
    /// New project as a separate block within this executable
    /// </summary>
    public void NewProject(string name, string path)
    {
      Project project = new Project
      {
        Name = name,
        FileName = path
      };

      // Collections are initialised before the first save.
      Project = new ProjectViewModel(project);
      Project.InitializeCollections();
      Project.Save();
    }

    /// <summary>
    /// New layout as a separate block within this 
    /// executable
    /// </summary>
    public void NewLayout()
    {
      Layout layout = new Layout();
      // The model is added before FindLayout is asked for its view model.
      Project.Layouts.Add(layout);

      LayoutViewModel layoutVm = Project.FindLayout(layout);

      TabItems.Add(layoutVm);
      Globals.Instance.CurrentTabItem = layoutVm;
    }

    /// <summary>
    /// New layout holding a QR code that fills it
    /// </summary>
    public void NewQRCodeLayout()
    {
      Layout layout = new Layout();
      // The QR layer copies the layout's size at creation time only.
      layout.Layers.Add(new Cocktail.Model.Layers.QrCodeLayer() { Width = layout.Width, Height = layout.Height });
      Project.Layouts.Add(layout);

      LayoutViewModel layoutVm = Project.FindLayout(layout);

      TabItems.Add(layoutVm);
      Globals.Instance.CurrentTabItem = layoutVm;
    }

    /// <summary>
    /// Opens the editor settings as a document
    /// </summary>
    public void NewConfig()
    {
      AddTabItem(Globals.Instance.Settings);
    }

    /// <summary>
    /// Shows the layout editor with the selected layout, else the project's first layout
    /// </summary>
    public void ShowLayoutEditor()
    {
      // Falls back to the first layout when nothing is selected or the selection is no longer in
      // the project. With no project or no layouts, nothing opens.
      LayoutViewModel layoutVm = Project?.Layouts.Contains(SelectedLayoutVM) == true ? SelectedLayoutVM : Project?.Layouts.FirstOrDefault();
      if (layoutVm != null)
      {
        AddTabItem(layoutVm);
      }
    }

    /// <summary>
    /// New set as a separate block within this executable
    /// </summary>
    public void NewSet()
    {
      Set set = new Set();
      Project.Sets.Add(set);

      SetViewModel setVm = Project.FindSet(set);

      TabItems.Add(setVm);
      Globals.Instance.CurrentTabItem = setVm;
    }

    internal void NewExportProfile()
    {
      var ep = new ExportProfile();
      Project.ExportProfiles.Add(ep);
      var epVm = Project.FindExportProfile(ep);
      TabItems.Add(epVm);
      Globals.Instance.CurrentTabItem = epVm;
    }

    /// <summary>
    /// Adds a macro to the project's macro store and shows the store
    /// </summary>
    public void NewMacro()
    {
      Project.MacroStore.NewMacro();
      AddTabItem(Project.MacroStore);
    }

    /// <summary>
    /// Loads an existing layout as a separate block within this 
    /// executable
    /// </summary>
    internal void LoadLayout()
    {
      var ofd = new OpenFileDialog()
      {
        DefaultExt = ".tlayout",
        Filter = AppConstants.ProjectLayoutFilter,
        InitialDirectory = Globals.Instance.RootPath
      };

      if (ofd.ShowDialog() == true)
      {
        // Full paths are compared with ordinal, case-sensitive equality, so the same file named
        // with different casing is not caught.
        if (Project.Model.Layouts.FirstOrDefault(layout => layout.FileName.FullPath != null && layout.FileName.FullPath.Equals(ofd.FileName)) != null)
        {
          Globals.Instance.Log.Error("This layout is already loaded " + ofd.FileName);
          return;
        }

        // Load failures are logged and otherwise ignored. The project keeps its current content.
        try
        {
          Project.Model.LoadLayoutFile(ofd.FileName);
        }
        catch
        {
          Globals.Instance.Log.Error("Failed loading layout " + ofd.FileName + ". Check that this file is a valid Cocktail layout file.");
        }
      }
    }

    /// <summary>
    /// Loads an existing set as a separate block within this 
    /// executable
    /// </summary>
    internal void LoadSet()
    {
      var ofd = new OpenFileDialog()
      {
        DefaultExt = ".cts",
        Filter = AppConstants.ProjectSetFilter,
        InitialDirectory = Globals.Instance.RootPath
      };

      if (ofd.ShowDialog() == true)
      {
        if (Project.Model.Sets.FirstOrDefault(set => set.FileName.FullPath != null && set.FileName.FullPath.Equals(ofd.FileName)) != null)
        {
          Globals.Instance.Log.Error("This set is already loaded " + ofd.FileName);
          return;
        }

        try
        {
          Project.Model.LoadSetFile(ofd.FileName);
        }
        catch
        {
          Globals.Instance.Log.Error("Failed loading set " + ofd.FileName + ". Check that this file is a valid Cocktail set file.");
        }
      }
    }

    /// <summary>
    /// Loads an existing exportprofile as a separate block within this 
    /// executable
    /// </summary>
    internal void LoadExportProfile()
    {
      var ofd = new OpenFileDialog()
      {
        DefaultExt = ".cex",
        Filter = AppConstants.ProjectExportProfileFilter,
        InitialDirectory = Globals.Instance.RootPath
      };


      if (ofd.ShowDialog() == true)
      {
        if (Project.Model.ExportProfiles.FirstOrDefault(profile => profile.FileName.FullPath != null && profile.FileName.FullPath.Equals(ofd.FileName)) != null)
        {
          Globals.Instance.Log.Error("This exportprofile is already loaded " + ofd.FileName);
          return;
        }

        try
        {
          Project.Model.LoadExportProfile(ofd.FileName);
        }
        catch (Exception ex)
        {
          Globals.Instance.Log.Error("Failed loading exportprofile " + ofd.FileName + ". Check that this file is a valid Cocktail export profile file.", ex);
        }
      }
    }

    public void AddDataSource(DataSource datasource)
    {
      Project.Model.DataSources.Add(datasource);
      var dataSourceVm = Project.FindDataSource(datasource);
      TabItems.Add(dataSourceVm);

      Globals.Instance.CurrentTabItem = dataSourceVm;
    }

    /// <summary>
    /// Each item is cancelled on its own, so one failure does not stop the rest.
    /// </summary>
    public void CancelThumbnailRendering()
    {
      if (Project == null) return;

      foreach (var dataSourceVm in Project.DataSources)
      {
        foreach (var item in dataSourceVm.AllItems)
        {
          try
          {
            item?.CancelRenderThumbnail();
          }
          catch (Exception ex)
          {
            Log.Current?.Error($"Failed canceling thumbnail render for '{item?.Name}'.", ex);
          }
        }
      }
    }

    /// <summary>
    /// Each tab is released on its own, so one failure does not stop the rest.
    /// </summary>
    public void ReleaseTabItems(System.Collections.Generic.IEnumerable<TabItemViewModel> tabItems)
    {
      if (tabItems == null) return;

      foreach (var tabItem in tabItems)
      {
        try
        {
          tabItem?.Release();
        }
        catch (Exception ex)
        {
          Log.Current?.Error($"Failed releasing tab item '{tabItem?.Name}'.", ex);
        }
      }
    }
    
    /// <summary>
    /// Load a project. It contains a list of datasource files, layout files, set files, export files, as well as 
    /// macro and other reference lists (think ink files). These are all individual files that are loaded into the 
    /// editor.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public async Task LoadProject(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        Globals.Instance.Log.Error("Tried loading project with invalid file path.");
        return;
      }

      // Restored in finally even when loading throws, because relative paths elsewhere depend on
      // it.
      string oldDirectory = Directory.GetCurrentDirectory();

      try
      {
        // Change working directory to the project file's directory. This ensures that
        // all project-relative references get resolved to the proper file path (this includes
        // single object file references, and direct or wildcard datasource references).
        string projectDirectory = Path.GetDirectoryName(filePath);
        // A bare file name has no directory, so the current directory is kept.
        if (!string.IsNullOrEmpty(projectDirectory))
        {
          Directory.SetCurrentDirectory(projectDirectory);
        }

        ProjectViewModel vm = ProjectViewModel.Load(filePath);
        
        // A null result leaves the previously open project in place.
        if (vm != null)
        {
          // The Project setter reapplies colour management. Collections are then initialised
          // before colour matching and the version check use them.
          Project = vm;
          Project.InitializeCollections();
          Project.ColorMatchLayoutElements();
          Project.CheckVersionAndRefresh();
          Project.IsSelected = true;
        }
      }
      catch (Exception ex)
      {
        Globals.Instance.Log.Error($"Failed loading project from '{filePath}'.", ex);
      }
      finally
      {
        // Restore original working directory so subsequent relative file
        // operations behave as they did before running the editor.
        Directory.SetCurrentDirectory(oldDirectory);
      }
    }

    /// <summary>
    /// Does nothing when no tab is current.
    /// </summary>
    public static void SaveCurrent(bool saveAs = false)
    {
      Globals.Instance.CurrentTabItem?.Save(saveAs);
    }

    public bool SaveAll()
    {
      try
      {
        // Settings are saved first. If that throws, the project is not saved and false is
        // returned.
        Globals.Instance.Settings.Save(); // forget asking the user whether or not to save
        return Project.Save();
      }
      catch (Exception ex)
      {
        Globals.Instance.Log.Error("Failed saving data. Try saving manually with ctrl+shift+s.", ex);
        new InfoDialog()
        {
          Message = "Failed saving data. Try saving data missing '*' next to it. Try saving manually with ctrl+shift+s. Error: " + ex.Message,
          Owner = Application.Current.MainWindow
        }.ShowDialog();

        return false;
      }
    }
  }
}
