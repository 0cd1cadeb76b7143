using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Velmetix.Controls
{
  /// <summary>
  /// A Button that carries an icon geometry and hover brushes for its style to use.
  /// </summary>
  public class IconButton : Button
  {
    public static readonly DependencyProperty IconProperty =
      DependencyProperty.Register(nameof(Icon), typeof(Geometry), typeof(IconButton), new PropertyMetadata(null));

    /// <summary>
    /// Each metadata default is created once, so every IconButton that has no brush of its own
    /// shares this one transparent SolidColorBrush. Hovering changes nothing visible until a brush
    /// is set.
    /// </summary>
    public static readonly DependencyProperty MouseOverBackgroundProperty =
      DependencyProperty.Register(nameof(MouseOverBackground), typeof(Brush), typeof(IconButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty MouseOverBorderBrushProperty =
      DependencyProperty.Register(nameof(MouseOverBorderBrush), typeof(Brush), typeof(IconButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty MouseOverForegroundProperty =
      DependencyProperty.Register(nameof(MouseOverForeground), typeof(Brush), typeof(IconButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    static IconButton()
    {
      // The default style key is redirected so that the IconButton style applies instead of the
      // inherited Button style.
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
    }

    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }

    public Geometry? Icon
    {
      get { return (Geometry?)GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    /// <summary>
    /// Gets or sets the updated background brush when the mouse hovers over the button.
    /// </summary>
    public Brush? MouseOverBackground
    {
      get { return (Brush)GetValue(MouseOverBackgroundProperty); }
      set { SetValue(MouseOverBackgroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the updated border brush when the mouse hovers over the button.
    /// </summary>
    public Brush MouseOverBorderBrush
    {
      get { return (Brush)GetValue(MouseOverBorderBrushProperty); }
      set { SetValue(MouseOverBorderBrushProperty, value); }
    }

    /// <summary>
    /// Gets or sets the updated foreground brush when the mouse hovers over the button.
    /// </summary>
    public Brush MouseOverForeground
    {
      get { return (Brush)GetValue(MouseOverForegroundProperty); }
      set { SetValue(MouseOverForegroundProperty, value); }
    }
  }
}
