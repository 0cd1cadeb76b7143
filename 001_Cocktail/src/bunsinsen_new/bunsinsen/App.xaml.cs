using Cocktail.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Windows;


namespace App.Views
{
    public sealed partial class AppBootstrap : Application
    {
        public AppBootstrap()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;

            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Length != 0)
            {
                string openFile = e.Args[0];
                AppSession.Instance.StartupFile = openFile;
            }
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
          Settings.Default.Save();
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            AppSession.Instance.Log.Error("OnUnhandledException" + ex.Message);
        }
    }
}
