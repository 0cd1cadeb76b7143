/*
 * Keeps a bound Property's ExtendedDataTemplateEnabled flag in step with its child found under a
 * looked-up key. When the DataContext changes, the control moves its handlers from the old
 * property to the new one. If that child does not exist yet, the control listens on the property
 * itself and moves to the child's event once the child appears. The flag is true only while the
 * child exists and has at least one child property.
 */
using System.Windows;
using System.Windows.Controls;
using Cocktail.Model.Encoders;
using Velmetix.Core;

namespace App.Views;

public sealed partial class PropertyEditorControl : UserControl
{
	public PropertyEditorControl()
	{
		InitializeComponent();
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		// Detaching from the old property stops its events from reaching this control once it
		// shows another property.
		if (e.OldValue is Property property)
		{
			if (property[ResourceStrings.Lookup(66519517)] != null)
			{
				property[ResourceStrings.Lookup(66519517)].ValueChanged -= OnEncoderValueChanged;
			}
			property.ValueChanged -= OnPropertyValueChanged;
		}
		if (e.NewValue is Property property2)
		{
			if (property2[ResourceStrings.Lookup(66519517)] != null)
			{
				property2[ResourceStrings.Lookup(66519517)].ValueChanged += OnEncoderValueChanged;
			}
			property2.ValueChanged += OnPropertyValueChanged;
			UpdateExtendedTemplate();
		}
	}

	private void OnPropertyValueChanged(object sender, ValueChangedEventArgs e)
	{
		// When the child is present, the control attaches to it and detaches this handler, so the
		// switch happens once; the flag is not recomputed at this point.
		Property property = base.DataContext as Property;
		if (property != null && property[ResourceStrings.Lookup(66519517)] != null)
		{
			property[ResourceStrings.Lookup(66519517)].ValueChanged += OnEncoderValueChanged;
			property.ValueChanged -= OnPropertyValueChanged;
		}
	}

	private void OnEncoderValueChanged(object sender, ValueChangedEventArgs e)
	{
		// Only an ImageEncoder as the child's new value triggers a recompute; any other value
		// leaves the flag unchanged.
		if (e.NewValue is ImageEncoder)
		{
			UpdateExtendedTemplate();
		}
	}

	private void UpdateExtendedTemplate()
	{
		Property property = base.DataContext as Property;
		if (property != null)
		{
			property.ExtendedDataTemplateEnabled = property[ResourceStrings.Lookup(66519517)] != null && property[ResourceStrings.Lookup(66519517)].ChildProperties != null && property[ResourceStrings.Lookup(66519517)].ChildProperties.Count > 0;
		}
	}
}
