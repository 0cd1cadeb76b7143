/*
 * Starts the WPF application either with a window or as a headless command-line run. The
 * constructor hooks unhandled-exception logging, switches to the invariant culture and remembers
 * the start directory before moving to My Documents. OnStartup then either hands off to
 * HeadlessPipeline or takes the first argument as a file to open.
 */
using Cocktail.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Windows;


namespace App.Views
{
    public sealed partial class AppBootstrap : Application
    {
        // the directory the program was started in: the command line's relative paths are relative to it
        private readonly string startDirectory;

        public AppBootstrap()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;

            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            startDirectory = Directory.GetCurrentDirectory();
            // From here on the current directory differs, so relative paths given on the command
            // line must be resolved against startDirectory, as OnStartup does.
            Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Cocktail.CommandLineOptions options = Cocktail.CommandLineOptions.Parse(e.Args);
            if (options.IsCommandLineRun)
            {
                // headless: no window, the program ends with the pipeline's exit code
                StartupUri = null;
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Directory.SetCurrentDirectory(startDirectory);
                RunHeadless(options);
                return;
            }

            if (e.Args.Length != 0)
            {
                // For example, the argument data.txt resolves to data.txt in the start directory,
                // not in My Documents.
                string openFile = Path.GetFullPath(e.Args[0], startDirectory);
                Cocktail.Globals.Instance.StartupFile = openFile;
            }
        }

        /// <summary>
        /// OnStartup returns before the pipeline completes; OnExplicitShutdown keeps the app alive
        /// until Shutdown(exitCode) runs here.
        /// </summary>
        private async void RunHeadless(Cocktail.CommandLineOptions options)
        {
            int exitCode = await new HeadlessPipeline(Cocktail.ConsoleOutput.GetStandardOutput()).Run(options);
            Shutdown(exitCode);
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
          Settings.Default.Save();
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Cocktail.Globals.Instance.Log.Error("OnUnhandledException" + ex.Message);
        }
    }
}
