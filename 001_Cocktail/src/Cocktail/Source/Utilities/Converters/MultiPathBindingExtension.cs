using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace App.Views
{
    /// <summary>
    /// Represents a multi-binding on a property of the data context and on settings of the root
    /// object of the markup.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public sealed class MultiPathBindingExtension : MarkupExtension
    {
        public MultiPathBindingExtension()
        { }

        public MultiPathBindingExtension(string bindingProperty)
        {
            SetPath(bindingProperty);
        }

        // This converter is applied by default if the Converter property is not explicitly set.
        private static readonly MultiValueConverterBase DefaultConverter = new MultiValueConverterBase();


        private string bindingProperty = null;

        /// <summary>
        /// Gets the name of the property that we'll be binding our value to.
        /// </summary>
        public string GetPath()
        {
            return bindingProperty;
        }

        /// <summary>
        /// Sets the name of the property that we'll be binding our value to.
        /// </summary>
        public void SetPath(string value)
        {
            bindingProperty = value;
        }


        private IMultiValueConverter multiConverter = null;

        /// <summary>
        /// Gets or sets the converter that's used by the binding to convert the outputs from its 
        /// multiple sources into one value.
        /// </summary>
        public IMultiValueConverter Converter
        {
            get { return multiConverter; }
            set { multiConverter = value; }
        }


        private object fallbackValue = null;

        /// <summary>
        /// Gets or sets the object to use as the FallbackValue when calling the MultiBinding.ProvideValue
        /// method.
        /// </summary>
        public object FallbackValue
        {
            get { return fallbackValue; }
            set { fallbackValue = value; }
        }


        /// <summary>
        /// Creates and returns the MultiBinding.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns>The MultiBinding.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The root object of the markup serves as the source for the settings bindings, that
            // is, the entries flagged true below.
            System.Windows.DependencyObject targetObject =
                (serviceProvider.GetService(typeof(System.Xaml.IRootObjectProvider))
                as System.Xaml.IRootObjectProvider).RootObject
                as System.Windows.DependencyObject;

            // Without a DependencyObject root or an IProvideValueTarget service, no binding is
            // built and null is returned.
            if (targetObject != null &&
                serviceProvider.GetService(typeof(System.Windows.Markup.IProvideValueTarget))
                    is System.Windows.Markup.IProvideValueTarget)
            {
                MultiBinding binding = new MultiBinding();

                // A converter is always set, because a MultiBinding without one cannot combine its
                // values.
                if (Converter != null)
                    binding.Converter = Converter;
                else
                    binding.Converter = DefaultConverter;

                // A null FallbackValue leaves the MultiBinding's own fallback untouched.
                if (FallbackValue != null)
                    binding.FallbackValue = FallbackValue;

                binding.Mode = System.Windows.Data.BindingMode.OneWay;
                binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                binding.ValidatesOnDataErrors = true;

                // The converter receives the values in this list's order, so any converter that
                // reads them by position depends on it. Item1 decides whether the binding's source
                // is the root object.
                List<Tuple<bool, string>> bindings = new List<Tuple<bool, string>>();
                // For the path "Width" this gives "Properties[Width].DesignValue".
                bindings.Add(new Tuple<bool, string>(false, "Properties[" + this.GetPath() + "].DesignValue"));
                bindings.Add(new Tuple<bool, string>(false, "Properties[" + this.GetPath() + "].PlayerValue"));
                bindings.Add(new Tuple<bool, string>(false, "Properties[" + this.GetPath() + "].IsKeyframed"));
                bindings.Add(new Tuple<bool, string>(false, "Properties[" + this.GetPath() + "].PlayerProgress"));
                bindings.Add(new Tuple<bool, string>(true, "IsAnimatorAnimating"));
                bindings.Add(new Tuple<bool, string>(true, "EaseInAmount"));
                bindings.Add(new Tuple<bool, string>(true, "EaseOutAmount"));
                bindings.Add(new Tuple<bool, string>(true, "Speed"));
                bindings.Add(new Tuple<bool, string>(false, "PreviewAnimatorDesignTime"));

                foreach (Tuple<bool, string> b in bindings)
                {
                    System.Windows.Data.Binding relative = new System.Windows.Data.Binding(b.Item2)
                    {
                        Mode = System.Windows.Data.BindingMode.OneWay
                    };
                    // The false entries have no Source and resolve against the target's data
                    // context.
                    if (b.Item1)
                        relative.Source = targetObject;
                    binding.Bindings.Add(relative);
                }

                // The MultiBinding resolves its target through the same service provider.
                return binding.ProvideValue(serviceProvider);
            }

            return null;
        }

    }
}
