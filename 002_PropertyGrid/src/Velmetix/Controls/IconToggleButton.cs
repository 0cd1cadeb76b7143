using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Velmetix.Controls
{
  /// <summary>
  /// A ToggleButton whose CurrentIcon follows IsChecked, so the template binds one geometry instead
  /// of switching between two.
  /// </summary>
  public class IconToggleButton : ToggleButton
  {
    public static readonly DependencyProperty CheckedIconProperty =
      DependencyProperty.Register(
        nameof(CheckedIcon),
        typeof(Geometry),
        typeof(IconToggleButton),
        new PropertyMetadata(null)
      );

    public static readonly DependencyProperty UncheckedIconProperty =
      DependencyProperty.Register(
        nameof(UncheckedIcon),
        typeof(Geometry),
        typeof(IconToggleButton),
        new PropertyMetadata(null)
      );

    /// <summary>
    /// CurrentIcon is recomputed only in OnApplyTemplate, OnChecked and OnUnchecked. Changing
    /// CheckedIcon or UncheckedIcon does not refresh it until the next state change or template
    /// apply. A value set directly on CurrentIcon is overwritten at those same points.
    /// </summary>
    public static readonly DependencyProperty CurrentIconProperty =
      DependencyProperty.Register(
        nameof(CurrentIcon),
        typeof(Geometry),
        typeof(IconToggleButton),
        new PropertyMetadata(null)
      );

    /// <summary>
    /// The transparent brush defaults are created once per property and are shared by every
    /// instance that does not set its own.
    /// </summary>
    public static readonly DependencyProperty MouseOverBackgroundProperty =
      DependencyProperty.Register(nameof(MouseOverBackground), typeof(Brush), typeof(IconToggleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty MouseOverBorderBrushProperty =
      DependencyProperty.Register(nameof(MouseOverBorderBrush), typeof(Brush), typeof(IconToggleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty CheckedBackgroundProperty =
      DependencyProperty.Register(nameof(CheckedBackground), typeof(Brush), typeof(IconToggleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty CheckedBorderBrushProperty =
      DependencyProperty.Register(nameof(CheckedBorderBrush), typeof(Brush), typeof(IconToggleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty MouseOverForegroundProperty =
      DependencyProperty.Register(nameof(MouseOverForeground), typeof(Brush), typeof(IconToggleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    public static readonly DependencyProperty CheckedForegroundProperty =
      DependencyProperty.Register(nameof(CheckedForeground), typeof(Brush), typeof(IconToggleButton), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

    static IconToggleButton()
    {
      // The default style key is redirected so that the IconToggleButton style applies instead of
      // the inherited ToggleButton style.
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(IconToggleButton), new FrameworkPropertyMetadata(typeof(IconToggleButton)));
    }


    /// <inheritdoc/>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // This seeds the icon for the starting state. A button that stays unchecked from the start
      // never receives OnUnchecked, so CurrentIcon would otherwise remain null. The comparison
      // with true treats the indeterminate null state as unchecked.
      CurrentIcon = IsChecked == true ? CheckedIcon : UncheckedIcon;
    }

    /// <summary>
    /// Gets or sets the path icon to display while this button is checked.
    /// </summary>
    public Geometry? CheckedIcon
    {
      get { return (Geometry?)GetValue(CheckedIconProperty); }
      set { SetValue(CheckedIconProperty, value); }
    }

    /// <summary>
    /// Gets or sets the path icon to display while this button is unchecked.
    /// </summary>
    public Geometry? UncheckedIcon
    {
      get { return (Geometry?)GetValue(UncheckedIconProperty); }
      set { SetValue(UncheckedIconProperty, value); }
    }

    /// <summary>
    /// Gets or sets the currently displayed path icon.
    /// </summary>
    public Geometry? CurrentIcon
    {
      get { return (Geometry?)GetValue(CurrentIconProperty); }
      set { SetValue(CurrentIconProperty, value); }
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
    /// Gets or sets the updated background brush when the button is checked/selected.
    /// </summary>
    public Brush? CheckedBackground
    {
      get { return (Brush)GetValue(CheckedBackgroundProperty); }
      set { SetValue(CheckedBackgroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the updated border brush when the button is checked/selected.
    /// </summary>
    public Brush CheckedBorderBrush
    {
      get { return (Brush)GetValue(CheckedBorderBrushProperty); }
      set { SetValue(CheckedBorderBrushProperty, value); }
    }

    /// <summary>
    /// Gets or sets the updated foreground brush when the mouse hovers over the button.
    /// </summary>
    public Brush MouseOverForeground
    {
      get { return (Brush)GetValue(MouseOverForegroundProperty); }
      set { SetValue(MouseOverForegroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the updated foreground brush when the button is checked/selected.
    /// </summary>
    public Brush CheckedForeground
    {
      get { return (Brush)GetValue(CheckedForegroundProperty); }
      set { SetValue(CheckedForegroundProperty, value); }
    }

    /// <inheritdoc/>
    protected override void OnChecked(RoutedEventArgs e)
    {
      base.OnChecked(e);

      // No override handles the indeterminate state, so moving there keeps whichever icon was last
      // assigned.
      CurrentIcon = CheckedIcon;
    }

    /// <inheritdoc/>
    protected override void OnUnchecked(RoutedEventArgs e)
    {
      base.OnUnchecked(e);

      CurrentIcon = UncheckedIcon;
    }

  }
}
