/*
 * Sets the bound Property's ExtendedDataTemplateEnabled to whether its encoder child property has
 * child properties. On DataContext change it moves handlers from the old Property to the new one.
 * If the encoder child does not exist yet, it watches the parent until the child appears. The flag
 * is recomputed on DataContext change and whenever the encoder value becomes an ImageEncoder.
 */
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;
using Cocktail.Model.Encoders;

namespace Cocktail.View
{
	/// <summary>
	/// Interaction logic for EncoderSelector.xaml
	/// </summary>
	public partial class EncoderSelector : UserControl
	{
		public EncoderSelector()
		{
			InitializeComponent();
		}

		private void EncoderSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Property oldProp = e.OldValue as Property;
			if (oldProp != null)
			{
				if (oldProp[CocktailCore.ENCODER_PROP] != null)
				{
					oldProp[CocktailCore.ENCODER_PROP].ValueChanged -= EncoderSelector_ValueChanged;
				}
				oldProp.ValueChanged -= Property_ValueChanged;
			}
			Property newProp = e.NewValue as Property;
			if (newProp != null)
			{
				if (newProp[CocktailCore.ENCODER_PROP] != null)
				{
					newProp[CocktailCore.ENCODER_PROP].ValueChanged += EncoderSelector_ValueChanged;
				}
				newProp.ValueChanged += Property_ValueChanged;
				UpdateExtendedDataTemplateEnabled();
			}
		}

		private void Property_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			Property prop = DataContext as Property;
			if (prop != null && prop[CocktailCore.ENCODER_PROP] != null)
			{
				// Once the encoder child exists, the parent is no longer watched; no recompute
				// happens here.
				prop[CocktailCore.ENCODER_PROP].ValueChanged += EncoderSelector_ValueChanged;
				prop.ValueChanged -= Property_ValueChanged;
			}
		}

		private void EncoderSelector_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			if (e.NewValue is ImageEncoder)
			{
				UpdateExtendedDataTemplateEnabled();
			}
		}
		
		private void UpdateExtendedDataTemplateEnabled()
		{
			Property prop = DataContext as Property;
			if (prop != null && prop[CocktailCore.ENCODER_PROP] != null)
			{
				// An encoder child with null or zero child properties gives false; without an
				// encoder child the flag is left unchanged.
				prop.ExtendedDataTemplateEnabled = prop[CocktailCore.ENCODER_PROP].ChildProperties != null && prop[CocktailCore.ENCODER_PROP].ChildProperties.Count > 0;
			}
		}
	}
}
