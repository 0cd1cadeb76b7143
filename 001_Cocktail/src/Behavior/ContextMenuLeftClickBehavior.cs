/*
 * Attached behavior that opens an element's ContextMenu on a left click as well as a right click.
 * Setting IsLeftClickEnabled to true attaches one shared handler, to Click for buttons and to
 * MouseLeftButtonUp for other elements, and setting it false detaches that same handler. The
 * handler gives the menu the element's DataContext when it has none, then opens it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cocktail.View
{
    public static class ContextMenuLeftClickBehavior
    {
        public static readonly DependencyProperty IsLeftClickEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsLeftClickEnabled",
                typeof(bool),
                typeof(ContextMenuLeftClickBehavior),
                new UIPropertyMetadata(false, OnIsLeftClickEnabledChanged));

        public static bool GetIsLeftClickEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLeftClickEnabledProperty);
        }

        public static void SetIsLeftClickEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLeftClickEnabledProperty, value);
        }

        private static void OnIsLeftClickEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a UIElement has the events used here, so on any other object the property value
            // is stored but changes nothing.
            if (sender is not UIElement uiElement) return;

            if (e.NewValue is bool isEnabled && isEnabled)
            {
                // Buttons are hooked through Click because ButtonBase marks the left mouse button
                // events as handled, so a MouseLeftButtonUp handler would not be called.
                if (uiElement is ButtonBase button)
                    button.Click += OnElementLeftClickHandler;
                else
                    uiElement.MouseLeftButtonUp += OnElementLeftClickHandler;
            }
            else
            {
                if (uiElement is ButtonBase button)
                    button.Click -= OnElementLeftClickHandler;
                else
                    uiElement.MouseLeftButtonUp -= OnElementLeftClickHandler;
            }
        }

        private static void OnElementLeftClickHandler(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement element) return;

            // ContextMenu に最低限の参照ができるように DataContext だけ補完する
            if (element.ContextMenu.DataContext == null)
                element.ContextMenu.SetBinding(FrameworkElement.DataContextProperty, new System.Windows.Data.Binding { Source = element.DataContext });

            element.ContextMenu.IsOpen = true;
        }
    }
}
