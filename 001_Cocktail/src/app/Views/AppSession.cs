/*
 * Holds the program's shared session state in one lazily created instance: log, settings, main
 * view model, clipboard service, selection, current tab and current project. The constructor makes
 * sure the per-user data folder and a log subfolder exist, opens a log file named with the current
 * time, then loads settings before building the view model. SelectedItem and CurrentTabItem keep
 * selection and the undo context in step, and choosing a tab also selects it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Velmetix.Core;

#nullable disable

namespace App.Views;

public sealed class AppSession : Base
{
	private MainWindowViewModel mainWindowViewModel;

	private ClipboardService clipboard;

	private System.Version editorVersion;

	private Log log;

	private string startupFile;

	private static AppSession instance;

	private ConfigDocument settings;

	private Velmetix.Core.ViewModelBase selectedItem;

	private DocumentBase currentTabItem;

	private Cocktail.Model.Project currentProject;

	private readonly FontTableStore fontTable = new FontTableStore();

	private static SharedStateStore sharedState = new SharedStateStore();

	private AppSession()
	{
		// Log files live in a subfolder of the data folder, created on first use.
		string text = GetDataFolder() + ResourceStrings.Lookup(66522462);
		if (!Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
		// The time is formatted with the invariant culture so the log file name does not vary with
		// the user's locale.
		text += DateTime.Now.ToString(ResourceStrings.Lookup(66522442), CultureInfo.InvariantCulture);
		text += ResourceStrings.Lookup(66522466);
		Log = new Log(text);
		InitializeSettings();
		mainWindowViewModel = new MainWindowViewModel();
		clipboard = new ClipboardService();
		editorVersion = Assembly.GetExecutingAssembly().GetName().Version;
	}

	/// <summary>
	/// The first access runs the private constructor, and every later access returns that same
	/// object.
	/// </summary>
	public static AppSession Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AppSession();
			}
			return instance;
		}
	}

	public MainWindowViewModel MainWindowVM
	{
		get
		{
			return mainWindowViewModel;
		}
		set
		{
			mainWindowViewModel = value;
		}
	}

	public ClipboardService Clipboard
	{
		get
		{
			return clipboard;
		}
		private set
		{
			clipboard = value;
		}
	}

	public ConfigDocument Settings
	{
		get
		{
			return settings;
		}
		private set
		{
			settings = value;
			this.OnPropertyChanged(ResourceStrings.Lookup(66522473));
		}
	}

	public Version EditorVersion
	{
		get
		{
			return editorVersion;
		}
		private set
		{
			editorVersion = value;
		}
	}

	public Log Log
	{
		get
		{
			return log;
		}
		set
		{
			log = value;
		}
	}

	public Velmetix.Core.ViewModelBase SelectedItem
	{
		get
		{
			return selectedItem;
		}
		set
		{
			// The old item is deselected only when a different item replaces it; assigning the
			// same item again keeps its IsSelected flag.
			if (selectedItem != null && selectedItem != value)
			{
				selectedItem.IsSelected = false;
			}
			selectedItem = value;
			if (selectedItem != null)
			{
				// Undo and redo are pointed at the new item's context; assigning null leaves the
				// previous context in place.
				Framework.Instance.UndoManager.CurrentContext = selectedItem.UndoContext;
			}
			this.OnPropertyChanged(ResourceStrings.Lookup(66522520));
		}
	}

	public DocumentBase CurrentTabItem
	{
		get
		{
			return currentTabItem;
		}
		set
		{
			currentTabItem = value;
			// A new tab also becomes the selected item, which switches the undo context; the check
			// skips the SelectedItem setter when the tab is already selected.
			if (currentTabItem != null && SelectedItem != currentTabItem)
			{
				SelectedItem = currentTabItem;
			}
			this.OnPropertyChanged(ResourceStrings.Lookup(66522511));
		}
	}

	public string RootPath
	{
		get
		{
			if (MainWindowVM.Project != null)
			{
				// With a project loaded, the root is the directory of a file path stored in the
				// project's properties; otherwise it is the working directory. Both get the same
				// suffix.
				return Path.GetDirectoryName(MainWindowVM.Project.Properties[ResourceStrings.Lookup(66523012)].Value as string) + ResourceStrings.Lookup(66522528);
			}
			return Directory.GetCurrentDirectory() + ResourceStrings.Lookup(66522528);
		}
	}

	public static string GetDataFolder()
	{
		// Every call checks for the folder and creates it, so callers such as the constructor and
		// InitializeSettings can rely on it existing.
		string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ResourceStrings.Lookup(66522536);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		return path;
	}

	internal static SharedStateStore GetSharedState()
	{
		return sharedState;
	}

	internal static void SetSharedState(SharedStateStore value)
	{
		sharedState = value;
	}

	public Cocktail.Model.Project CurrentProject
	{
		get
		{
			return currentProject;
		}
		set
		{
			currentProject = value;
			this.OnPropertyChanged(ResourceStrings.Lookup(66522585));
		}
	}

	public FontTableStore FontTable => fontTable;

	public string StartupFile
	{
		get
		{
			return startupFile;
		}
		set
		{
			startupFile = value;
		}
	}

	public void InitializeSettings()
	{
		string path = GetDataFolder() + ResourceStrings.Lookup(66522610);
		// Assigning Settings raises its change notification before LoadConfig runs, so listeners
		// first see an unloaded document.
		Settings = new ConfigDocument();
		Settings.LoadConfig(path);
	}
}
