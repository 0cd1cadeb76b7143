namespace App.Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Cocktail.Model.Layers;

    public sealed class SelectToolDefinition : ToolBase
    {
        private SelectToolState toolState;

        public SelectToolDefinition(LayoutViewModel layout)
        : base(layout) {
        }

        #pragma warning disable
        protected override void Initialize() {
            Name = ResourceStrings.Lookup(66531623);
            Description = ResourceStrings.Lookup(66531669);
            Icon = Application.Current.Resources[ResourceStrings.Lookup(66531656)] as Geometry;
        }
        #pragma warning restore

        public SelectToolState ToolState {
            get { return toolState; }
            protected set {
                // The notification is raised on every set, even when the value does not change.
                toolState = value;
                OnPropertyChanged(ResourceStrings.Lookup(66531332));
            }
        }

        public override void OnMouseDown(Point position) {
            // Only the None state is handled; in any other state a mouse down does nothing.
            switch (ToolState) {
                case SelectToolState.None:
                {
                    // First we set the IsSelected value, based upon what exactly is
                    // selected, since we need to see the markers to be able to resize
                    // the selected layers.
                    var element = Mouse.DirectlyOver as FrameworkElement;
                    // DirectlyOver is null over nothing, and the as-cast yields null for elements
                    // that are not FrameworkElements; either way the click leaves selection
                    // unchanged.
                    if (element != null) {
                        var marker = element.DataContext as MarkerViewModel;
                        // If DataContext is a marker. Activate the entire layer.
                        if (marker != null) {
                            marker.IsSelected = true;
                        }
                        // Otherwise, unless the page canvas itself was hit, consider the
                        // layer itself that was selected and set.
                        else {
                            if (!(element.DataContext is PageCanvas)) {
                                _layer.IsSelected = true;
                            }
                        }
                    }
                    break;
                }
            }
        }

        public override void OnMouseMove(Point position) {
        }

        public override void OnMouseUp(Point position) {
        }

        /// <summary>
        /// Putting the state back to None lets the next mouse down select again.
        /// </summary>
        public override void Reset() {
            ToolState = SelectToolState.None;
            IsActive = false;
        }
    }
}
