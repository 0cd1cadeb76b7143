using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views;

public sealed partial class DataSourceDialog : Window
{
	private Array sourceTypes = Enum.GetValues(typeof(SpreadsheetSource));

	public DataSourceDialog()
	{
		InitializeComponent();
	}

	public static readonly DependencyProperty SelectedTypeProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528080), typeof(SpreadsheetSource), typeof(DataSourceDialog), new PropertyMetadata((object)SpreadsheetSource.GoogleSheets, OnInputChanged));

	public static readonly DependencyProperty SpreadsheetIdProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528071), typeof(string), typeof(DataSourceDialog), new PropertyMetadata((object)string.Empty, OnInputChanged));

	public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(ResourceStrings.Lookup(66523012), typeof(string), typeof(DataSourceDialog), new PropertyMetadata((object)string.Empty, OnInputChanged));

	public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528123), typeof(bool), typeof(DataSourceDialog), new PropertyMetadata((object)false));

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

	public SpreadsheetSource SelectedType
	{
		get
		{
			return (SpreadsheetSource)GetValue(SelectedTypeProperty);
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

	private static void OnInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is DataSourceDialog dialog)
		{
			switch (dialog.SelectedType)
			{
			case SpreadsheetSource.GoogleSheets:
				dialog.IsValid = !string.IsNullOrEmpty(dialog.SpreadsheetId);
				break;
			case SpreadsheetSource.Excel:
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
		base.DialogResult = true;
	}
}
