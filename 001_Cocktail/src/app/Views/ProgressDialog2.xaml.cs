/*
 * Progress window with a bindable message, current and maximum counts and a finished flag, which
 * also mirrors progress on the taskbar button. A caller hands it a CancellationTokenSource, and
 * the cancel button signals that source so the running work can stop. OnProgressChanged takes each
 * report, updates the count, switches the taskbar between normal and error state and sets the
 * fraction done. One hyperlink opens ThumbnailResourceId through the shell, and another simply
 * closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views;

public sealed partial class ProgressDialog2 : Window
{
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ProgressDialog2), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty CurrentProgressProperty = DependencyProperty.Register("CurrentProgress", typeof(int), typeof(ProgressDialog2), new PropertyMetadata(0));
    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(ProgressDialog2), new PropertyMetadata(0));

    private string _thumbnailResourceId;
    private System.Threading.CancellationTokenSource _cancellationTokenSource;

    public string Message
    {
        get { return (string)GetValue(MessageProperty); }
        set { SetValue(MessageProperty, value); }
    }

    public int CurrentProgress
    {
        get { return (int)GetValue(CurrentProgressProperty); }
        set { SetValue(CurrentProgressProperty, value); }
    }

    public int MaxValue
    {
        get { return (int)GetValue(MaxValueProperty); }
        set { SetValue(MaxValueProperty, value); }
    }

    public ProgressDialog2()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs once per progress report; the taskbar state follows only the latest report, so an error
    /// state returns to normal if a later report has no error.
    /// </summary>
    internal void OnProgressChanged(ProgressReport e)
    {
        CurrentProgress = e.GetCurrentProgress();
        if (e.HasError())
        {
            TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
        }
        else
        {
            TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
        }

        // The double cast avoids integer division: 25 of 100 gives 0.25, where int division would
        // give 0. A MaxValue of 0 yields infinity or NaN instead of throwing.
        TaskbarItemInfo.ProgressValue = (double)CurrentProgress / MaxValue;
    }



    public bool IsFinished
    {
        get { return (bool)GetValue(IsFinishedProperty); }
        set { SetValue(IsFinishedProperty, value); }
    }

    // Using a DependencyProperty as the backing store for IsFinished.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsFinishedProperty =
        DependencyProperty.Register("IsFinished", typeof(bool), typeof(ProgressDialog2), new PropertyMetadata(false));

    public string ThumbnailResourceId
    {
        get
        {
            return _thumbnailResourceId;
        }
        set
        {
            _thumbnailResourceId = value;
        }
    }

    public System.Threading.CancellationTokenSource GetCancellationTokenSource()
    {
        return _cancellationTokenSource;
    }

    /// <summary>
    /// Must be called before the cancel button is used, since the click handler reads this field.
    /// </summary>
    internal void SetCancellationTokenSource(System.Threading.CancellationTokenSource consumer)
    {
        _cancellationTokenSource = consumer;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        GetCancellationTokenSource().Cancel();
    }

    private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
    {
        try
        {
            // ThumbnailResourceId is handed to the shell as a path or URI; failures such as a
            // missing target are logged instead of being raised into the UI.
            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo(ThumbnailResourceId);
            processInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(processInfo);
        }
        catch (Exception ex)
        {
            AppSession.Instance.Log.Error(ex.Message);
        }
    }
    private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

}
