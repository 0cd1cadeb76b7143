/*
 * Collects an email and a code in a window and posts them, with two values the caller stored
 * through SetName and SetSecret, to a URI looked up in ResourceStrings. An HTTP 200 reply closes
 * the window with DialogResult true. Any other reply puts the response body in Result, and an
 * exception puts its message there. Email, Code and Result are dependency properties for binding,
 * while name and secret are plain fields. SetName and SetSecret must be called before Send is
 * clicked.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace App.Views;

internal sealed partial class ActivationWindow : Window
{
	internal static readonly DependencyProperty EmailProperty = DependencyProperty.Register(ResourceStrings.Lookup(66525140), typeof(string), typeof(ActivationWindow), new PropertyMetadata(ResourceStrings.Lookup(66523283)));

	internal static readonly DependencyProperty CodeProperty = DependencyProperty.Register(ResourceStrings.Lookup(66523279), typeof(string), typeof(ActivationWindow), new PropertyMetadata(string.Empty));

	internal static readonly DependencyProperty ResultProperty = DependencyProperty.Register(ResourceStrings.Lookup(66525169), typeof(string), typeof(ActivationWindow), new PropertyMetadata(string.Empty));

	private string name;

	private string secret;

	internal ActivationWindow()
	{
		InitializeComponent();
	}

	public string Email
	{
		get
		{
			return (string)GetValue(EmailProperty);
		}
		set
		{
			SetValue(EmailProperty, value);
		}
	}

	internal string GetName()
	{
		return name;
	}

	internal void SetName(string value)
	{
		name = value;
	}

	public string Code
	{
		get
		{
			return (string)GetValue(CodeProperty);
		}
		set
		{
			SetValue(CodeProperty, value);
		}
	}

	internal string GetSecret()
	{
		return secret;
	}

	internal void SetSecret(string value)
	{
		secret = value;
	}

	public string Result
	{
		get
		{
			return (string)GetValue(ResultProperty);
		}
		set
		{
			SetValue(ResultProperty, value);
		}
	}

	/// <summary>
	/// This handler is async void, so an exception escaping it would not reach any caller; every
	/// failure from SendCodeAsync, including network errors, ends here and its message is shown in
	/// Result.
	/// </summary>
	private async void OnSendClick(object sender, RoutedEventArgs e)
	{
		try
		{
			await SendCodeAsync();
		}
		catch (System.Exception ex)
		{
			Result = ex.Message;
		}
	}

	private async Task SendCodeAsync()
	{
		HttpClient httpClient = new HttpClient();
		string requestUri = ResourceStrings.Lookup(66523178);
		HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(requestUri, new StringContent(BuildRequestBody(Email, GetName(), Code, GetSecret()), Encoding.UTF8, ResourceStrings.Lookup(66524271)));
		// Only status 200 counts as success; any other code, such as 201 or 400, leaves the window
		// open and shows the body.
		if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
		{
			// Setting DialogResult makes ShowDialog return true to the opener; this needs the
			// window to have been opened with ShowDialog.
			base.DialogResult = true;
			Close();
			return;
		}
		string result = await httpResponseMessage.Content.ReadAsStringAsync();
		Result = result;
	}

	/// <summary>
	/// Joins fixed fragments from ResourceStrings with the four values in this order, inserting
	/// them without escaping; token receives the stored name and packageType the stored secret.
	/// </summary>
	private static string BuildRequestBody(string mail, string token, string code, string packageType)
	{
		return ResourceStrings.Lookup(66524111) + mail + ResourceStrings.Lookup(66524157) + token + ResourceStrings.Lookup(66523322) + code + ResourceStrings.Lookup(66523304) + packageType + ResourceStrings.Lookup(66523199);
	}
}
