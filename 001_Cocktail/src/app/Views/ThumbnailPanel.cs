using App.Views;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Ink;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;


namespace App.Views
{
    /// <summary>
    /// ThumbnailPanel
    /// </summary>
    public sealed class ThumbnailPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal ThumbnailPanel rootPanel;
        internal System.Windows.Controls.Grid layoutGrid;
        
        internal ThumbnailHost thumbnailHost;
        
        internal System.Windows.Controls.TextBlock zoomLabel;
        
        internal System.Windows.Controls.StackPanel thumbnailStack;
        
        private bool contentLoaded;

        public ThumbnailPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ThumbnailZoom Dependency Property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThumbnailZoomProperty = System.Windows.DependencyProperty.Register(ResourceStrings.Lookup(66534013), typeof(double), typeof(ThumbnailPanel), new System.Windows.PropertyMetadata(((double)(1D))));

        /// <summary>
        /// ThumbnailZoom Property
        /// </summary>
        public double ThumbnailZoom
        {
            get
            {
                return ((double)(this.GetValue(ThumbnailPanel.ThumbnailZoomProperty)));
            }
            set
            {
                this.SetValue(ThumbnailPanel.ThumbnailZoomProperty, value);
            }
        }

        private void OnIncrementCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnIncrementExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            System.Windows.FrameworkElement element = e.OriginalSource as System.Windows.FrameworkElement;
            if (element != null)
            {
                DataSourceElementViewModel viewModel = element.DataContext as DataSourceElementViewModel;
                if (viewModel != null)
                {
                    viewModel.Properties[ResourceStrings.Lookup(66526662)].Value = ((int)(viewModel.Properties[ResourceStrings.Lookup(66526662)].Value)) + 1;
                }
            }
        }

        private void OnDecrementCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            System.Windows.FrameworkElement element = e.OriginalSource as System.Windows.FrameworkElement;
            if (element != null)
            {
                DataSourceElementViewModel viewModel = element.DataContext as DataSourceElementViewModel;
                if (viewModel != null)
                {
                    e.CanExecute = ((int)(viewModel.Properties[ResourceStrings.Lookup(66526662)].Value)) > 0;
                }
            }
        }

        private void OnDecrementExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            System.Windows.FrameworkElement element = e.OriginalSource as System.Windows.FrameworkElement;
            if (element != null)
            {
                DataSourceElementViewModel viewModel = element.DataContext as DataSourceElementViewModel;
                if (viewModel != null)
                {
                    viewModel.Properties[ResourceStrings.Lookup(66526662)].Value = ((int)(viewModel.Properties[ResourceStrings.Lookup(66526662)].Value)) - 1;
                }
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.4.0")]
        public void InitializeComponent() {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Lookup(66534091), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.4.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.4.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.rootPanel = ((ThumbnailPanel)(target));
                return;
            case 2:
            System.Windows.Input.CommandBinding targetBinding = ((System.Windows.Input.CommandBinding)(target));
            targetBinding.CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.OnIncrementCanExecute);
            targetBinding.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnIncrementExecuted);
                return;
            case 3:
            System.Windows.Input.CommandBinding targetBinding1 = ((System.Windows.Input.CommandBinding)(target));
            targetBinding1.CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.OnDecrementCanExecute);
            targetBinding1.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnDecrementExecuted);
                return;
            case 4:
                this.layoutGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 5:
                this.thumbnailHost = ((ThumbnailHost)(target));
                return;
            case 6:
                this.zoomLabel = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 7:
                this.thumbnailStack = ((System.Windows.Controls.StackPanel)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
