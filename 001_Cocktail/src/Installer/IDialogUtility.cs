using Cocktail.Model;
using Cocktail.Utility;

namespace Cocktail
{
    /// <summary>
    /// The dialogs the program's jobs show: progress, data version, login and licence.
    /// </summary>
    internal interface IDialogUtility
    {
        Task<int> RunAsyncWithDialog(ProgressOptions options, Func<IProgress<ProgressData>, CancellationToken, Task<int>> f);

        void ShowDataVersionDialog(DataVersion version, string projectFile);

        LoginData? ShowLoginDialog(string? currentEmail, string? currentLicenseKey);

        bool ShowLicenseDialog(string email, string licenseKey, string message);
    }
}
