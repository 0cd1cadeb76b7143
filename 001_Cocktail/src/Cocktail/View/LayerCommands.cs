/*
 * Declares eight routed UI commands for the layers panel, each with the text a menu item or button
 * can show and a name taken from its own field through nameof, and all owned by this type. The
 * fields only identify the commands, and whatever binds them supplies the handlers.
 */
using System.Windows.Input;

namespace Cocktail.View
{
    /// <summary>
    /// Commands of the layers panel (LayersControl.xaml binds them).
    /// </summary>
    public static class LayerCommands
    {
        /// <summary>
        /// The second argument comes from nameof, so the command's Name always matches its field
        /// name even after a rename.
        /// </summary>
        public static readonly RoutedUICommand NewGroup = new RoutedUICommand("New Group", nameof(NewGroup), typeof(LayerCommands));
        public static readonly RoutedUICommand CloneLayer = new RoutedUICommand("Clone", nameof(CloneLayer), typeof(LayerCommands));
        public static readonly RoutedUICommand MoveLayerUp = new RoutedUICommand("Move Up", nameof(MoveLayerUp), typeof(LayerCommands));
        public static readonly RoutedUICommand MoveLayerDown = new RoutedUICommand("Move Down", nameof(MoveLayerDown), typeof(LayerCommands));
        public static readonly RoutedUICommand MoveLayerIn = new RoutedUICommand("Move In", nameof(MoveLayerIn), typeof(LayerCommands));
        public static readonly RoutedUICommand MoveLayerOut = new RoutedUICommand("Move Out", nameof(MoveLayerOut), typeof(LayerCommands));
        public static readonly RoutedUICommand GroupLayer = new RoutedUICommand("Group", nameof(GroupLayer), typeof(LayerCommands));
        public static readonly RoutedUICommand UngroupLayer = new RoutedUICommand("Ungroup", nameof(UngroupLayer), typeof(LayerCommands));
    }
}
