/*
 * Dialog window holding an email, a license key and a result string as dependency properties, each
 * defaulting to an empty string so bindings never start from null. Cancelling reports a false
 * dialog result and closes the window, and links in the markup open in the system's default
 * handler.
 */
using Velmetix.Core.Undo;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace App.Views;

internal sealed partial class EnterLicenseKey : Window
{
    internal static readonly DependencyProperty EmailProperty = DependencyProperty.Register("Email", typeof(string), typeof(EnterLicenseKey), new PropertyMetadata(string.Empty));
    internal static readonly DependencyProperty LicenseKeyProperty = DependencyProperty.Register("LicenseKey", typeof(string), typeof(EnterLicenseKey), new PropertyMetadata(string.Empty));
    internal static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(string), typeof(EnterLicenseKey), new PropertyMetadata(string.Empty));


    public string Email
    {
        get { return (string)GetValue(EmailProperty); }
        set { SetValue(EmailProperty, value); }
    }

    public string LicenseKey
    {
        get { return (string)GetValue(LicenseKeyProperty); }
        set { SetValue(LicenseKeyProperty, value); }
    }

    public string Result
    {
        get { return (string)GetValue(ResultProperty); }
        set { SetValue(ResultProperty, value); }
    }
    internal EnterLicenseKey()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A false DialogResult lets the caller of ShowDialog tell cancellation apart from acceptance.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute makes the URI open through the shell's default handler instead of being
        // started as an executable; marking the event handled stops further navigation.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }
}
