using App.Views;
using Cocktail.Model;
using System;
using System.Threading.Tasks;

namespace Cocktail
{
	/// <summary>
	/// The licence gate: shows the welcome, that is the activation window, which sends the e-mail and licence code to the
	/// activation server and closes with <c>true</c> only when the server answers OK. Nothing else opens the gate.
	/// </summary>
	internal sealed class WelcomeWizard
	{
		/// <summary>
		/// Shows the welcome and waits for the activation.
		/// </summary>
		/// <param name="manualLaunch"><c>true</c> when the user opened the welcome, <c>false</c> at the start of the program.</param>
		/// <returns><c>true</c> when the activation server accepted the licence; <c>false</c> when the program must not run.</returns>
		public Task<bool> ShowDialog(bool manualLaunch)
		{
			ActivationWindow activation = new ActivationWindow
			{
				Title = "Welcome to " + AppConstants.Title
			};
			if (!string.IsNullOrEmpty(Globals.LicenseInfo.Licensee))
			{
				activation.Email = Globals.LicenseInfo.Licensee;
			}
			activation.SetName(Environment.MachineName);
			activation.SetSecret(Edition.Standard.ToString());

			bool accepted = activation.ShowDialog() == true;
			if (accepted)
			{
				Globals.LicenseInfo.Licensee = activation.Email;
				Globals.LicenseInfo.LicenseString = activation.Code;
			}
			return Task.FromResult(accepted);
		}
	}
}
