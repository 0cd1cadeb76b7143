/*
 * Keeps a Property's ExtendedDataTemplateEnabled flag in step with the LinkType held in one of its
 * sub-properties, and lets check handlers set that LinkType. When the DataContext changes,
 * handlers move from the old Property to the new one. If the sub-property is absent at bind time,
 * a watcher on the Property's own ValueChanged waits for it, subscribes to it, then removes
 * itself.
 */
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;
using Cocktail.Model;

namespace App.Views {
	public sealed partial class LinkPropertyView : UserControl {

		public LinkPropertyView() {
			InitializeComponent();
		}

		/// <summary>
		/// Unhooks the old Property first so it stops driving this view, then applies the new
		/// Property's current LinkType at once and subscribes for later changes.
		/// </summary>
		private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e) {
			Property oldProperty = e.OldValue as Property;
			if (oldProperty != null) {
				if (oldProperty[ResourceStrings.Lookup(66519231)] != null) {
					oldProperty[ResourceStrings.Lookup(66519231)].ValueChanged -= new ValueChangedEventHandler(OnLinkTypeChanged);
				}
				oldProperty.ValueChanged -= new ValueChangedEventHandler(OnPropertyValueChanged);
			}
			Property newProperty = e.NewValue as Property;
			if (newProperty != null) {
				if (newProperty[ResourceStrings.Lookup(66519231)] != null) {
					LinkType linkType;
					object value = newProperty[ResourceStrings.Lookup(66519231)].Value;
					if (value is LinkType) {
						linkType = (LinkType)value;
						UpdateExtendedTemplate(linkType);
					}
					newProperty[ResourceStrings.Lookup(66519231)].ValueChanged += new ValueChangedEventHandler(OnLinkTypeChanged);
				}
				newProperty.ValueChanged += new ValueChangedEventHandler(OnPropertyValueChanged);
			}
		}

		/// <summary>
		/// Once the sub-property exists, this hooks it and unsubscribes itself, so it does so at
		/// most once per binding; the current LinkType is not applied here, only later changes.
		/// </summary>
		private void OnPropertyValueChanged(object? sender, ValueChangedEventArgs e) {
			Property property = base.DataContext as Property;
			if (property != null && property[ResourceStrings.Lookup(66519231)] != null) {
				property[ResourceStrings.Lookup(66519231)].ValueChanged += new ValueChangedEventHandler(OnLinkTypeChanged);
				property.ValueChanged -= new ValueChangedEventHandler(OnPropertyValueChanged);
			}
		}

		private void OnLinkTypeChanged(object? sender, ValueChangedEventArgs e) {
			LinkType linkType;
			object? value = e.NewValue;
			if (value is LinkType) {
				linkType = (LinkType)value;
				UpdateExtendedTemplate(linkType);
			}
		}

		/// <summary>
		/// A non-empty InnerExtendedEditor forces the template on whatever the type; otherwise only
		/// Direct or Mapped enable it, so None disables it.
		/// </summary>
		private void UpdateExtendedTemplate(LinkType linkType) {
			Property property = base.DataContext as Property;
			if (property != null) {
				DataLinkPropertyAttribute attribute = property.Metadata as DataLinkPropertyAttribute;
				if (attribute != null && !string.IsNullOrEmpty(attribute.InnerExtendedEditor)) {
					property.ExtendedDataTemplateEnabled = true;
					return;
				}
				property.ExtendedDataTemplateEnabled = linkType == LinkType.Direct || linkType == LinkType.Mapped;
			}
		}

		private void OnNoLinkChecked(object sender, RoutedEventArgs e) {
			Property property = base.DataContext as Property;
			if (property != null) {
				// Setting Value raises ValueChanged, which reaches OnLinkTypeChanged to update the
				// template flag.
				property[ResourceStrings.Lookup(66519231)].Value = LinkType.None;
			}
		}

		private void OnDirectLinkChecked(object sender, RoutedEventArgs e) {
			Property property = base.DataContext as Property;
			if (property != null) {
				property[ResourceStrings.Lookup(66519231)].Value = LinkType.Direct;
				// Direct and Mapped also set IsExpanded, which None leaves unchanged.
				property.IsExpanded = true;
			}
		}

		private void OnMappedLinkChecked(object sender, RoutedEventArgs e) {
			Property property = base.DataContext as Property;
			if (property != null) {
				property[ResourceStrings.Lookup(66519231)].Value = LinkType.Mapped;
				property.IsExpanded = true;
			}
		}
	}
}
