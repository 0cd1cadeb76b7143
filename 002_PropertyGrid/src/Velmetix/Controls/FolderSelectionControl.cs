using System;
using System.Windows;
using System.Windows.Controls;

using Velmetix.Core;

using DialogResult = System.Windows.Forms.DialogResult;
using WPFFolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Velmetix.Controls
{
  /// <summary>
  /// The template must contain a Button named PART_Button. OnApplyTemplate dereferences it with the
  /// null-forgiving operator, so a template without it throws when applied.
  /// </summary>
  [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
  public class FolderSelectionControl : Control
  {
    /// <summary>
    /// This binds two-way by default, so a folder picked in the dialog flows back to the bound
    /// source without setting Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty SelectedFolderProperty =
      DependencyProperty.Register(
        nameof(SelectedFolder),
        typeof(string),
        typeof(FolderSelectionControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty IsReadOnlyProperty =
      DependencyProperty.Register(
        nameof(IsReadOnly),
        typeof(bool),
        typeof(FolderSelectionControl),
        new PropertyMetadata(false));

    public static readonly DependencyProperty DefaultDirectoryProperty =
      DependencyProperty.Register(
        nameof(DefaultDirectory),
        typeof(string),
        typeof(FolderSelectionControl),
        new PropertyMetadata(null));

    public static readonly DependencyProperty LastUsedKeyProperty =
      DependencyProperty.Register(
        nameof(LastUsedKey),
        typeof(string),
        typeof(FolderSelectionControl),
        new PropertyMetadata(null));

    /// <summary>
    /// The default style key points at this type so that the theme style for FolderSelectionControl
    /// is used instead of the plain Control style.
    /// </summary>
    static FolderSelectionControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(FolderSelectionControl), new FrameworkPropertyMetadata(typeof(FolderSelectionControl)));
    }

    /// <summary>
    /// Gets or sets the path of the selected folder
    /// </summary>
    public string SelectedFolder
    {
      get { return (string)GetValue(SelectedFolderProperty); }
      set { SetValue(SelectedFolderProperty, value); }
    }

    /// <summary>
    /// Gets or sets whether SelectedFolder can be edited directly in the editor or
    /// just selected by using the Browse button.
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    /// <summary>
    /// Gets or sets the default directory to use when opening the picker dialog
    /// and none has been used yet and the LastUsedKey is not set.
    /// </summary>
    public string DefaultDirectory
    {
      get { return (string)GetValue(DefaultDirectoryProperty); }
      set { SetValue(DefaultDirectoryProperty, value); }
    }

    /// <summary>
    /// Gets or sets the unique key used to
    /// store the last directory used in a folder picker selection.
    /// </summary>
    public string? LastUsedKey
    {
      get { return (string?)GetValue(LastUsedKeyProperty); }
      set { SetValue(LastUsedKeyProperty, value); }
    }

    /// <inheritdoc />
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Wire up the click handler for the Browse button
      (GetTemplateChild("PART_Button") as Button)!.Click += Button_Click;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // See if there is a directory to initialize the picker with
      string InitializeDirectory = PickerDirectories.InitialDirectory(SelectedFolder, DefaultDirectory, LastUsedKey);
      
      // Show folder browser dialog
      WPFFolderBrowserDialog dialog = new WPFFolderBrowserDialog
      {
        // Set up initial selected folder
        SelectedPath = string.IsNullOrEmpty(InitializeDirectory) ? SelectedFolder : InitializeDirectory
      };

      // If the user selects OK then indicate the change regardless of
      // whether the folder changes or not.
      if (dialog.ShowDialog() == DialogResult.OK)
      {
        // Cancel leaves both the selection and the remembered directory untouched. Only OK writes
        // either of them.
        SelectedFolder = dialog.SelectedPath;
        PickerDirectories.RememberLastUsed(dialog.SelectedPath, DefaultDirectory, LastUsedKey);
      }
    }

  }
}
