/*
 * A modal dialog that collects a project name, a target folder and a template file as bindable
 * dependency properties. Two picker handlers fill ProjectFolder and TemplateFile from system
 * dialogs. Both accept handlers require a name and a folder, record whether the template route was
 * chosen, set DialogResult to true and close. After ShowDialog returns true, the caller reads
 * GetCreateFromTemplate to decide how to create the project.
 */
using System.Windows;
using Cocktail.Model;
using Microsoft.Win32;
using System.Windows.Forms;

namespace App.Views
{
    public sealed partial class NewProjectDialog : Window
    {
        public NewProjectDialog()
        {
            this.InitializeComponent();
        }

        #region ProjectName (Dependency Property)

        public static readonly DependencyProperty ProjectNameProperty =
            DependencyProperty.Register("ProjectName", typeof(string), typeof(NewProjectDialog),
            new PropertyMetadata(string.Empty));
        public string ProjectName
        {
            get => (string)this.GetValue(ProjectNameProperty);
            set => this.SetValue(ProjectNameProperty, value);
        }
        #endregion

        #region ProjectFolder (Dependency Property)

        public static readonly DependencyProperty ProjectFolderProperty =
            DependencyProperty.Register("ProjectFolder", typeof(string), typeof(NewProjectDialog),
            new PropertyMetadata(string.Empty));
        public string ProjectFolder
        {
            get => (string)this.GetValue(ProjectFolderProperty);
            set => this.SetValue(ProjectFolderProperty, value);
        }
        #endregion

        #region TemplateFile (Dependency Property)

        public static readonly DependencyProperty TemplateFileProperty =
            DependencyProperty.Register("TemplateFile", typeof(string), typeof(NewProjectDialog),
            new PropertyMetadata(string.Empty));
        public string TemplateFile
        {
            get => (string)this.GetValue(TemplateFileProperty);
            set => this.SetValue(TemplateFileProperty, value);
        }

        #endregion

        /// <summary>
        /// Written only by the accept handlers, so it stays false when the dialog is cancelled or
        /// closed another way.
        /// </summary>
        private bool _createFromTemplate = false;
        public bool GetCreateFromTemplate()
        {
            return _createFromTemplate;
        }
        private void SetCreateFromTemplate(bool val)
        {
            _createFromTemplate = val;
        }
        private void NewProjectFolderSelect(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder browser; cancelling leaves ProjectFolder as it was.
            var selectProjectFolder = new FolderBrowserDialog();
            var result = selectProjectFolder.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.ProjectFolder = selectProjectFolder.SelectedPath;
            }
        }

        private void NewTemplateFileSelect(object sender, RoutedEventArgs e)
        {
            // OpenFileDialog.ShowDialog returns bool?, so comparing with true treats both false
            // and null as no selection.
            const bool OK = true;
            var selectTemplate = new Microsoft.Win32.OpenFileDialog();
            selectTemplate.Filter = "KMP Template|*.kmp";
            var result = selectTemplate.ShowDialog();
            if (result == OK)
            {
                this.TemplateFile = selectTemplate.FileName;
            }
        }

        private void NewProjectAccept(object sender, RoutedEventArgs e)
        {
            // Returning without setting DialogResult keeps the dialog open so the user can fill in
            // the missing name or folder.
            if (string.IsNullOrEmpty(this.ProjectFolder) ||
                string.IsNullOrEmpty(this.ProjectName)
                ) {
                return;
            }

            this.SetCreateFromTemplate(false);
            // Setting DialogResult makes ShowDialog return true to the caller.
            this.DialogResult = true;
            this.Close();
        }

        private void OpenStartPageProjectAccept(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.ProjectFolder) ||
                string.IsNullOrEmpty(this.ProjectName)
                ) {
                return;
            }

            // Performs the same checks as NewProjectAccept, but flags the template route for the
            // caller.
            this.SetCreateFromTemplate(true);
            this.DialogResult = true;
            this.Close();
        }
    }
}
