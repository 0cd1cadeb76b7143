using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;
using Cocktail.Model;
using Cocktail.Properties;
using Cocktail.Utility;
using Cocktail.View;
using ProgressDialog = App.Views.ProgressDialog;
using DataVersionDialog = App.Views.VersionMismatchDialog;
using LoginDialog = App.Views.EnterLicenseKey;

namespace Cocktail
{
    /// <summary>
    /// E-mail address and license key entered in the login dialog.
    /// </summary>
    internal sealed class LoginData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginData"/> class.
        /// </summary>
        /// <param name="email">Entered e-mail address.</param>
        /// <param name="licenseKey">Entered license key.</param>
        public LoginData(string email, string licenseKey)
        {
            Email = email;
            LicenseKey = licenseKey;
        }

        /// <summary>
        /// Entered e-mail address.
        /// </summary>
        public string Email { get; }

        /// <summary>
        /// Entered license key.
        /// </summary>
        public string LicenseKey { get; }
    }

    /// <summary>
    /// Methods for manipulating the UI.
    /// </summary>
    internal sealed class DialogUtility : IDialogUtility
    {
        /// <summary>
        /// Runs an asynchronous operation while displaying a <see cref="ProgressDialog"/>, allowing cancellation. Since
        /// this method awaits the async operation, the caller code does not need to use Task-based asynchronous
        /// programming or set the UI thread's SynchronizationContext.
        /// </summary>
        /// <param name="options">Displayed message, max value, and simple dialog flag; cannot be <see langword="null"/>.</param>
        /// <param name="f">
        /// Async operation to run. This will receive a progress reporter and a CancellationToken when invoked and is
        /// expected to return a status code. Any exception thrown by this action is logged.
        /// </param>
        /// <returns>
        /// Status code returned by <paramref name="f"/>, if it completed normally; 1 if <paramref name="f"/> threw an exception;
        /// or 0 if the user canceled.
        /// </returns>
        public async Task<int> RunAsyncWithDialog(ProgressOptions options,
            Func<IProgress<ProgressData>, CancellationToken, Task<int>> f)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            // Show a progress dialog with cancel ability.
            CancellationTokenSource cts = new CancellationTokenSource();
            // WPF objects belong to the thread that created them, so the dialog is built on the
            // dispatcher thread.
            ProgressDialog progressDlg = dispatcher.Invoke(delegate
            {
                ProgressDialog p = new ProgressDialog
                {
                    Owner = Application.Current.MainWindow,
                    Message = options.Message,
                    MaxValue = options.MaxValue
                };
                p.SetCancellationSource(cts);
                p.Target = options.Target;
                p.SimpleDialog = options.SimpleDialog;

                return p;
            });

            // The operation starts before the dialog is shown. Progress posts reports to the
            // synchronization context current here, or to the thread pool if there is none.
            var task = SafeRunAsyncWithProgress(f, new Progress<ProgressData>(progressDlg.UpdateProgress), cts.Token);

            if (options.SimpleDialog)
            {
                // Show is not modal, so this path awaits the task itself instead of blocking in
                // ShowDialog.
                dispatcher.Invoke(progressDlg.Show);
                // HandleCancelTaskAsync catches every exception, so the next line is always
                // reached.
                int status = await HandleCancelTaskAsync(task);

                // This HAS to be used, no matter what else may or may not work.
                dispatcher.Invoke(() => progressDlg.IsFinished = true);

                return status;
            }

            // Registered before ShowDialog blocks this thread, so the final status reaches the
            // dialog while it is open; it runs however the task ends.
            task.ContinueWith(t => HandleCancelTaskOnUI(t, progressDlg, options, cts.Token), TaskScheduler.Default);

            // Show the dialog modal and block this thread until dismissed
            dispatcher.Invoke(progressDlg.ShowDialog);

            // The same status as the continuation computed: 0 for cancellation, 1 for a fault,
            // otherwise the task's result.
            return await HandleCancelTaskAsync(task);
        }

        /// <summary>
        /// Shows the data version dialog.
        /// </summary>
        /// <param name="version">Data version information.</param>
        /// <param name="projectFile">Name of the Project file, to which the dataset belongs.</param>
        public void ShowDataVersionDialog(DataVersion version, string projectFile)
        {
            // Dispatcher.Invoke runs the dialog synchronously on the UI thread, so this can be
            // called from any thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DataVersionDialog dlg = new DataVersionDialog
                {
                    Owner = Application.Current.MainWindow,
                    DataVersion = version,
                    FileName = projectFile
                };
                dlg.ShowDialog();
            });
        }

        /// <summary>
        /// Shows the login dialog.
        /// </summary>
        /// <param name="currentEmail">Value to pre-populate the e-mail text box with, if any; otherwise <see langword="null"/>.
        /// </param>
        /// <param name="currentLicenseKey">Value to pre-populate the license key text box with, if any; otherwise <see langword="null"/>.
        /// </param>
        /// <returns>The entered data, or <see langword="null"/> if the dialog was not confirmed.</returns>
        public LoginData? ShowLoginDialog(string? currentEmail, string? currentLicenseKey)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                LoginDialog dlg = new LoginDialog
                {
                    Email = currentEmail,
                    LicenseKey = currentLicenseKey,
                    Owner = Application.Current.MainWindow
                };
                // ShowDialog returns a nullable bool; only true counts as confirmed, and anything
                // else yields null.
                return dlg.ShowDialog() == true ? new LoginData(dlg.Email, dlg.LicenseKey) : null;
            });
        }

        /// <summary>
        /// Shows the license dialog.
        /// </summary>
        /// <param name="email">E-mail address to display.</param>
        /// <param name="licenseKey">License key to display.</param>
        /// <param name="message">Message to display.</param>
        /// <returns><see langword="true"/> if the dialog was confirmed; otherwise <see langword="false"/>.</returns>
        public bool ShowLicenseDialog(string email, string licenseKey, string message)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                LicenseDialog dlg = new LicenseDialog
                {
                    Email = email,
                    LicenseKey = licenseKey,
                    Message = message
                };
                return dlg.ShowDialog() == true;
            });
        }

        /// <summary>
        /// Executes the specified asynchronous operation, safely capturing any exceptions and returning a status code.
        /// </summary>
        /// <param name="action">A function that receives an IProgress<ProgressData> instance and a CancellationToken, and returns a Task that
        /// represents the asynchronous operation. The operation is expected to return an integer status code upon
        /// completion.</param>
        /// <param name="status">An IProgress<ProgressData> instance used to report progress updates from the asynchronous operation.</param>
        /// <param name="token">A CancellationToken that can be used to cancel the asynchronous operation.</param>
        /// <returns>A Task that represents the asynchronous operation, wrapping the status code returned by the action. Returns
        /// the integer value from the completed task.</returns>
        [SuppressMessage("Style", "IDE0053:Use expression body for lambda expression", Justification = "<Pending>")]
        [SuppressMessage("Style", "IDE0022:Use expression body for method", Justification = "<Pending>")]
        internal static Task<int> SafeRunAsyncWithProgress(
            Func<IProgress<ProgressData>, CancellationToken, Task<int>> action,
            IProgress<ProgressData> status,
            CancellationToken token)
        {
            try
            {
                Task<int> t = action(status, token);
                // A null task from the operation is treated as a successful status of 0.
                return t ?? Task.FromResult(0);
            }
            catch (Exception ex)
            {
                // A synchronous throw becomes a faulted task, so it is handled like an
                // asynchronous failure and maps to status 1.
                return Task.FromException<int>(ex);
            }
        }

        /// <summary>
        /// Returns the status code produced by a task upon completion.
        /// </summary>
        /// <param name="t">The task whose completion status determines the returned integer
        /// code.</param>
        /// <returns>Returns 1 if the task has faulted, 0 if the task was canceled, or the result code
        /// otherwise.</returns>
        internal static int GetTaskStatus(Task<int> t)
        {
            // Callers here pass only finished tasks; reading Result on an unfinished task would
            // block.
            if (t.IsFaulted)
            {
                return 1;
            }

            return t.IsCanceled ? 0 : t.Result;
        }

        /// <summary>
        /// Monitors a long-running async task and catches any exceptions thrown when cancelling it. This will return the
        /// status code from the underlying task when it finishes.
        /// </summary>
        internal static async Task<int> HandleCancelTaskAsync(Task<int> worker)
        {
            try
            {
                // Wait for the async op to finish and return the status code. Don't marshal the completion
                // continuation to the UI thread.
                return await worker.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation maps to 0, the same code as a user cancel.
                return 0;
            }
            catch (Exception e)
            {
                Globals.Instance.Log.Error("There was an error awaiting the task.", e);
                return 1;
            }
        }

        /// <summary>
        /// Once the long-running operation has actually finished, updates the progress dialog with its final status.
        /// </summary>
        private static void HandleCancelTaskOnUI(
            Task<int> task,
            ProgressDialog progressDlg,
            ProgressOptions options,
            CancellationToken token)
        {
            // Setting the progressDlg.IsFinished must be the last thing this lambda expression does.
            progressDlg.Dispatcher.Invoke(() =>
            {
                int statusCode = GetTaskStatus(task);
                // Fills the bar to MaxValue; a positive status code sets the flag.
                progressDlg.UpdateProgress(new ProgressData(options.MaxValue, statusCode > 0));
                // The canceled message wins if cancellation was requested, even when the task then
                // completed normally.
                progressDlg.Message = task.IsCanceled || token.IsCancellationRequested
                    ? Resources.WRN_USER_CANCELED
                    : options.CompletedMessage(statusCode);
                progressDlg.Target = options.Target;
                progressDlg.IsFinished = true;
            });
        }
    }
}
