/*
 * This dialog posts the entered email to a local deactivation endpoint as form-encoded data and
 * shows the server's reply. Clicking OK sets a pending message in Result, raises Waiting and
 * awaits the request. Waiting is cleared afterwards whether the request succeeded or threw.
 * Successful turns true only when the HTTP status is a success code.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Cocktail.Utility.Licensing {
	/// <summary>
	/// Asks the user for their email address.
	/// </summary>
	public partial class ForgetLicenceKeyDialog : Window {
		internal string Email {
			get => (string)GetValue(EmailProperty);
			set => SetValue(EmailProperty, value);
		}
		internal string Result {
			get => (string)GetValue(ResultProperty);
			set => SetValue(ResultProperty, value);
		}
		public bool Successful {
			get => (bool)GetValue(SuccessfulProperty);
			set => SetValue(SuccessfulProperty, value);
		}
		public bool Waiting {
			get => (bool)GetValue(WaitingProperty);
			set => SetValue(WaitingProperty, value);
		}
		public ForgetLicenceKeyDialog () {
			InitializeComponent();
		}
		/// <summary>
		/// These are registered as dependency properties, so bindings in the dialog's markup see
		/// each change to them.
		/// </summary>
		internal static readonly DependencyProperty EmailProperty =
			DependencyProperty.Register("Email", typeof(string), typeof(ForgetLicenceKeyDialog), new PropertyMetadata(string.Empty));
		internal static readonly DependencyProperty ResultProperty =
			DependencyProperty.Register("Result", typeof(string), typeof(ForgetLicenceKeyDialog), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty SuccessfulProperty =
			DependencyProperty.Register("Successful", typeof(bool), typeof(ForgetLicenceKeyDialog), new PropertyMetadata(false));
		public static readonly DependencyProperty WaitingProperty =
			DependencyProperty.Register("Waiting", typeof(bool), typeof(ForgetLicenceKeyDialog), new PropertyMetadata(false));
		private async void buttonOK_Clicked (object sender, RoutedEventArgs e) {
			try {
				Result = "Requesting machine deactivation (" + Email + ")…";
				Waiting = true;
				await ForgetThisMachine();
			} catch (System.Exception ex) {
				Result = "…Failed. Error: " + ex.Message;
			} finally {
				// This runs after the catch as well, so the waiting state never stays on after a
				// failed request.
				Waiting = false;
			}
		}
		private async Task ForgetThisMachine () {
			var client = new HttpClient();
			var response = await client.PostAsync("http://localhost:8765/keygen/deactivate/",
				new StringContent(ForgetPostData(Email), Encoding.UTF8, "application/x-www-form-urlencoded"));
			// The body overwrites Result even on an error status, so the server's own error text
			// is shown without the success note.
			Result = await response.Content.ReadAsStringAsync();
			if (response.IsSuccessStatusCode) {
				Result += "…Success. This license is no longer valid for this machine.";
				Successful = true;
			}
		}
		private static string ForgetPostData (string email) {
			return "task=forget-me&product=cocktail&secret=YOUR_API_SECRET&data=" + Uri.EscapeDataString(email ?? string.Empty);
		}
	}
}
