/*
 * Lets the user choose a new data source: a type from DataSourceType, then either a spreadsheet id
 * or a file name picked through a browse dialog. All three inputs share the OnInputChanged
 * callback, which recomputes IsValid. The OK handler only sets DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using App.Views;
using Microsoft.Win32;

namespace Cocktail.View;

public sealed partial class NewDataSourceDialog : Window
{
	/// <summary>
	/// Holds every DataSourceType value in declaration order.
	/// </summary>
	private Array sourceTypes = Enum.GetValues(typeof(DataSourceType));

	public NewDataSourceDialog()
	{
		InitializeComponent();
	}

	/// <summary>
	/// The type defaults to GoogleSheets; IsValid starts false, which fits the empty spreadsheet
	/// id.
	/// </summary>
	public static readonly DependencyProperty SelectedTypeProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528080), typeof(DataSourceType), typeof(NewDataSourceDialog), new PropertyMetadata((object)DataSourceType.GoogleSheets, OnInputChanged));

	public static readonly DependencyProperty SpreadsheetIdProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528071), typeof(string), typeof(NewDataSourceDialog), new PropertyMetadata((object)string.Empty, OnInputChanged));

	public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(ResourceStrings.Lookup(66523012), typeof(string), typeof(NewDataSourceDialog), new PropertyMetadata((object)string.Empty, OnInputChanged));

	public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528123), typeof(bool), typeof(NewDataSourceDialog), new PropertyMetadata((object)false));

	public Array SourceTypes
	{
		get
		{
			return sourceTypes;
		}
		set
		{
			sourceTypes = value;
		}
	}

	public DataSourceType SelectedType
	{
		get
		{
			return (DataSourceType)GetValue(SelectedTypeProperty);
		}
		set
		{
			SetValue(SelectedTypeProperty, value);
		}
	}

	public string SpreadsheetId
	{
		get
		{
			return (string)GetValue(SpreadsheetIdProperty);
		}
		set
		{
			SetValue(SpreadsheetIdProperty, value);
		}
	}

	/// <summary>
	/// Runs after any of the three inputs changes and checks only the field the current type uses.
	/// For example, with FileName set and the type switched from GoogleSheets to Csv, IsValid
	/// becomes true even though SpreadsheetId is empty.
	/// </summary>
	private static void OnInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is NewDataSourceDialog dialog)
		{
			switch (dialog.SelectedType)
			{
			case DataSourceType.GoogleSheets:
				dialog.IsValid = !string.IsNullOrEmpty(dialog.SpreadsheetId);
				break;
			// Excel and Csv share the FileName field.
			case DataSourceType.Excel:
			case DataSourceType.Csv:
				dialog.IsValid = !string.IsNullOrEmpty(dialog.FileName);
				break;
			}
		}
	}

	public string FileName
	{
		get
		{
			return (string)GetValue(FileNameProperty);
		}
		set
		{
			SetValue(FileNameProperty, value);
		}
	}

	public bool IsValid
	{
		get
		{
			return (bool)GetValue(IsValidProperty);
		}
		set
		{
			SetValue(IsValidProperty, value);
		}
	}

	private void OnOkClick(object sender, RoutedEventArgs e)
	{
		// Setting DialogResult closes the modal dialog and makes ShowDialog return true.
		base.DialogResult = true;
	}

	private void OnBrowseClick(object sender, RoutedEventArgs e)
	{
		// Only Csv gets the text-file filter; GoogleSheets and Excel both get the Excel filter.
		OpenFileDialog dlg = new OpenFileDialog()
		{
			Filter = SelectedType == DataSourceType.Csv ? "CSV Files|*.csv;*.tsv;*.txt|All Files|*.*" : "Excel 2007+ Files|*.xlsx;*.xlsm|All Files|*.*"
		};
		// ShowDialog returns a nullable bool. Only true assigns the name, which through
		// OnInputChanged can make the dialog valid; cancelling keeps the earlier name.
		if (dlg.ShowDialog() == true)
		{
			FileName = dlg.FileName;
		}
	}
}

public enum DataSourceType
{
	GoogleSheets,
	Excel,
	Csv
}
