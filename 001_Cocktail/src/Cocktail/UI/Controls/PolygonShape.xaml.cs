using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// A control that shows a polygon shape
    /// </summary>
    public sealed partial class PolygonShape : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PolygonShape()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A dependency property for the style of the fill
        /// </summary>
        public static readonly DependencyProperty FillProperty =
          DependencyProperty.Register("Fill", typeof(Brush), typeof(PolygonShape),
          new PropertyMetadata(null));
        /// <summary>
        /// A dependency property for the style of the stroke
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
          DependencyProperty.Register("Stroke", typeof(Brush), typeof(PolygonShape),
          new PropertyMetadata(null));
        /// <summary>
        /// A dependency property for the thickness of the stroke
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
          DependencyProperty.Register("StrokeThickness", typeof(double), typeof(PolygonShape),
          new PropertyMetadata(1.0));
        /// <summary>
        /// A dependency property for the number of sides
        /// </summary>
        public static readonly DependencyProperty SidesProperty =
          DependencyProperty.Register("Sides", typeof(int), typeof(PolygonShape),
          new PropertyMetadata(3));

        /// <summary>
        /// Gets or sets the style of the fill
        /// </summary>
        public Brush Fill
        {
            // These wrappers only call GetValue and SetValue. XAML bindings and styles set the
            // dependency properties directly and bypass them, so logic added here would not run
            // for those writes.
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the stroke
        /// </summary>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thickness of the stroke
        /// </summary>
        public double StrokeThickness
        {
            // StrokeThickness defaults to 1.0 when unset, while Fill and Stroke default to null.
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of sides
        /// </summary>
        public int Sides
        {
            // Sides defaults to 3. No range is enforced here, so zero or negative values are
            // stored as given.
            get { return (int)GetValue(SidesProperty); }
            set { SetValue(SidesProperty, value); }
        }
    }
}
