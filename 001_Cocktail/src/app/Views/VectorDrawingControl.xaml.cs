/*
 * Declares the bindable properties of a user control built in XAML: an image source, a default
 * width and height, a stretch mode and a warning flag. The code-behind only registers and wraps
 * these values; none of them has a change callback, so setting a value runs no code here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail;
using Microsoft.Win32;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for VectorDrawingControl.xaml
    /// </summary>
    public partial class VectorDrawingControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Source defaults to null, so the control has no image until one is bound or set.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
                typeof(ImageSource),
                typeof(VectorDrawingControl),
                new UIPropertyMetadata(null));

        /// <summary>
        /// DefaultHeight and DefaultWidth both start at 0.0; the type is double, so integer values
        /// must be supplied as doubles, or the property system rejects them.
        /// </summary>
        public static readonly DependencyProperty DefaultHeightProperty = DependencyProperty.Register("DefaultHeight",
            typeof(double),
            typeof(VectorDrawingControl),
            new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty DefaultWidthProperty = DependencyProperty.Register("DefaultWidth",
            typeof(double),
            typeof(VectorDrawingControl),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// Stretch defaults to Uniform, which scales the content to fit while keeping its aspect
        /// ratio.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch",
            typeof(Stretch),
            typeof(VectorDrawingControl),
            new UIPropertyMetadata(Stretch.Uniform));

        /// <summary>
        /// ShowWarning starts false.
        /// </summary>
        public static readonly DependencyProperty ShowWarningProperty = DependencyProperty.Register("ShowWarning",
            typeof(bool),
            typeof(VectorDrawingControl),
            new UIPropertyMetadata(false));

        #endregion Dependency Properties

        public VectorDrawingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue; bindings and styles go through the
        /// property system and skip these accessors, so adding logic here would not run for them.
        /// </summary>
        public ImageSource Source
        {
            get
            {
                return (ImageSource)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        public double DefaultHeight
        {
            get
            {
                return (double)GetValue(DefaultHeightProperty);
            }
            set
            {
                SetValue(DefaultHeightProperty, value);
            }
        }

        public double DefaultWidth
        {
            get
            {
                return (double)GetValue(DefaultWidthProperty);
            }
            set
            {
                SetValue(DefaultWidthProperty, value);
            }
        }

        public Stretch Stretch
        {
            get
            {
                return (Stretch)GetValue(StretchProperty);
            }
            set
            {
                SetValue(StretchProperty, value);
            }
        }

        public bool ShowWarning
        {
            get
            {
                return (bool)GetValue(ShowWarningProperty);
            }
            set
            {
                SetValue(ShowWarningProperty, value);
            }
        }
    }
}
