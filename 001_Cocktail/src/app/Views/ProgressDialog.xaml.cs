/*
 * Shows a long job's progress, mirrors it on the taskbar button, and lets the user cancel the job
 * or open the file it wrote. Before showing, the caller sets MaxValue and stores a
 * CancellationTokenSource through SetCancellationSource; reports then arrive through
 * UpdateProgress. Message, CurrentProgress, MaxValue, IsFinished and Target are dependency
 * properties for binding.
 */
using System.Threading;
using System.Windows;

namespace App.Views;

public sealed partial class ProgressDialog : Window
{
	private CancellationTokenSource cancellationSource;

	public ProgressDialog()
	{
		InitializeComponent();
	}

	public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(ResourceStrings.Lookup(66530598), typeof(string), typeof(ProgressDialog), new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty CurrentProgressProperty = DependencyProperty.Register(ResourceStrings.Lookup(66527541), typeof(int), typeof(ProgressDialog), new PropertyMetadata((object)0));

	public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(ResourceStrings.Lookup(66527535), typeof(int), typeof(ProgressDialog), new PropertyMetadata((object)0));

	public static readonly DependencyProperty IsFinishedProperty = DependencyProperty.Register(ResourceStrings.Lookup(66527582), typeof(bool), typeof(ProgressDialog), new PropertyMetadata((object)false));

	public string Message
	{
		get
		{
			return (string)GetValue(MessageProperty);
		}
		set
		{
			SetValue(MessageProperty, value);
		}
	}

	public int CurrentProgress
	{
		get
		{
			return (int)GetValue(CurrentProgressProperty);
		}
		set
		{
			SetValue(CurrentProgressProperty, value);
		}
	}

	public int MaxValue
	{
		get
		{
			return (int)GetValue(MaxValueProperty);
		}
		set
		{
			SetValue(MaxValueProperty, value);
		}
	}

	internal void UpdateProgress(Cocktail.Utility.ProgressData report)
	{
		CurrentProgress = report.Progress;
		// The taskbar shows the error state when the report has errors and the normal state
		// otherwise.
		if (report.HasErrors)
		{
			taskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
		}
		else
		{
			taskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
		}
		// The taskbar expects a fraction from 0 to 1, so progress 25 of MaxValue 100 gives 0.25.
		taskbarItemInfo.ProgressValue = (double)CurrentProgress / (double)MaxValue;
	}

	public bool IsFinished
	{
		get
		{
			return (bool)GetValue(IsFinishedProperty);
		}
		set
		{
			SetValue(IsFinishedProperty, value);
		}
	}

	public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(string), typeof(ProgressDialog), new PropertyMetadata(string.Empty));

	/// <summary>
	/// The file the job wrote, opened from the dialog's link.
	/// </summary>
	public string Target
	{
		get
		{
			return (string)GetValue(TargetProperty);
		}
		set
		{
			SetValue(TargetProperty, value);
		}
	}

	/// <summary>
	/// Whether the dialog is shown modeless, its job running beside the program.
	/// </summary>
	public bool SimpleDialog { get; set; }

	private void OnTargetClick(object sender, RoutedEventArgs e)
	{
		// UseShellExecute lets the shell open Target with its associated program, so a document
		// path works as well as an executable.
		System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Target) { UseShellExecute = true });
	}

	public CancellationTokenSource GetCancellationSource()
	{
		return cancellationSource;
	}

	internal void SetCancellationSource(CancellationTokenSource source)
	{
		cancellationSource = source;
	}

	private void OnCancelClick(object sender, RoutedEventArgs e)
	{
		// Cancel only signals the token; the running job stops only where it checks that token.
		GetCancellationSource().Cancel();
	}

	private void OnCloseClick(object sender, RoutedEventArgs e)
	{
		// Closing the window does not cancel the job.
		Close();
	}
}
