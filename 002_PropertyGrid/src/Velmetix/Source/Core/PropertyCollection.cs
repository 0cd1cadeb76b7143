using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;
using Velmetix.Core.Undo;
namespace Velmetix.Core
{
    /// <summary>
    /// Exposes one Property per .NET property of the object that carries a PropertyAttribute, keyed
    /// by Property.Name. Properties without that attribute are skipped.
    /// </summary>
    public class PropertyCollection : ObservableDictionary<string, Property>
    {
        private Property m_identifier;
        private string m_typeName;
        private INotifyPropertyChanged m_observedObject; // used to auto sync which updates properties when one is changed from the outside
        public PropertyCollection(object obj, IUndoContext undoContext = null)
        {
            // Create property objects for each .net property object that has attribute tags specific to this program. Leave ignore anything with another attribute, like a designer.
            if (undoContext == null)
            {
                // With no context passed in, edits are recorded in whichever undo context is
                // current when the collection is built.
                undoContext = Framework.Instance.UndoManager.CurrentContext;
            }
            // GetProperties does not promise any order, so sorting by MetadataToken gives a stable
            // order to build from.
            IOrderedEnumerable<PropertyInfo> props = obj.GetType().GetProperties().OrderBy(n => n.MetadataToken);  // get all properties of object  
            Property property;
            PropertyAttribute propertyAttribute;
            IdentifierAttribute identifierAttribute;
            // Properties are gathered here first and added only after sorting by Priority, so the
            // dictionary's insertion order follows Priority.
            List<KeyValuePair<string, Property>> addedProperties = new List<KeyValuePair<string, Property>>();

            foreach (PropertyInfo prop in props)
            {
                var attrs = prop.GetCustomAttributes(typeof(PropertyAttribute), false); // get the attribute of this .net property to change behavior and make customization choices for this property's control block. Ignores the attribute 
                if (attrs.Length != 0)
                {
                    propertyAttribute = attrs[0] as PropertyAttribute;
                    if (propertyAttribute is CollectionPropertyAttribute)
                    {
                        property = new CollectionProperty(propertyAttribute, prop, obj, undoContext, this);
                    }
                    else
                    {
                        property = new Property(propertyAttribute, prop, obj, undoContext, this);
                    }
                    addedProperties.Add(new KeyValuePair<string, Property>(property.Name, property));
                    // Only the property named by the type's IdentifierAttribute becomes
                    // Identifier. It also supplies TypeName.
                    identifierAttribute = obj.GetType().GetCustomAttribute(typeof(IdentifierAttribute)) as IdentifierAttribute;
                    if (identifierAttribute != null && identifierAttribute.PropertyName == property.Name)
                    {
                        Identifier = property;
                        TypeName = identifierAttribute.Type;
                        // a new object gets the next default name of its type
                        if (string.IsNullOrEmpty(prop.GetValue(obj) as string))
                        {
                            prop.SetValue(obj, identifierAttribute.NextIdentifier(obj.GetType()));
                            // Refreshes the Property after the object was written directly, so it
                            // shows the generated name.
                            property.UpdateValue();
                        }
                    }
                    // find out if this object has any other specifies properties upon which it depends. useful e.g. when applying a validator that was constructed outside of this program which will watch the state of another object when carried out
                    var dependantAttributes = prop.GetCustomAttributes(typeof(DependantAttribute), false);
                    if (dependantAttributes.Length != 0)
                    {
                        property.Dependencies = dependantAttributes.Cast<DependantAttribute>().ToList();
                    }
                }
            }

            // OrderBy is stable, so properties with equal Priority keep the MetadataToken order
            // from above.
            foreach(var kvp in addedProperties.OrderBy(n => n.Value.Metadata.Priority)) // order by metadata order (order properties were declared in source code)
            {
                Add(kvp);
            }



            // ensure auto sync Added so properties auto update when changed outside the propertyGrid (example: validation button sets a property on RunSetupModel, so this RaserlControl/Grid should update)
            obj = obj as INotifyPropertyChanged;
            // The subscription keeps this collection reachable from the observed object until
            // Release detaches it.
            if (obj != null)
            {
                m_observedObject = obj as INotifyPropertyChanged;
                m_observedObject.PropertyChanged += UpdateProperties;
            }
        }

        /// <summary>
        /// Detaches from the observed object, releases every Property and leaves the collection
        /// empty.
        /// </summary>
        public void Release()
        {
            if (m_observedObject != null)
            {
                m_observedObject.PropertyChanged -= UpdateProperties;
                m_observedObject = null;
            }
            foreach (var kvp in m_dictionary)
            {
                kvp.Value.Release();
            }
            m_dictionary.Clear();
        }

        /// <summary>
        /// A change to a shown property refreshes it and raises "Properties", the indexer name, so
        /// indexer bindings re-read. Any property whose ValidationDependsOn lists the changed name
        /// is revalidated, whether or not the changed name is itself shown.
        /// </summary>
        private void UpdateProperties(object sender, PropertyChangedEventArgs e)
        {
            if (this.ContainsKey(e.PropertyName))
            {
                this[e.PropertyName].UpdateValue();
                OnPropertyChanged("Properties");
            }
            foreach (var kvp in m_dictionary.Values)
            {
                if (kvp.Metadata?.ValidationDependsOn?.Contains(e.PropertyName) == true)
                {
                    kvp.Revalidate();
                }
            }
        }

        public Property Identifier
        {
            get { return m_identifier; }
            private set { m_identifier = value; }
        }
        public string TypeName
        {
            get { return m_typeName; }
            private set { m_typeName = value; }
        }

        /// <summary>
        /// Compiles the indexer under the name "Properties", matching the notification raised in
        /// UpdateProperties.
        /// </summary>
        [IndexerName("Properties")]
        public new Property this[string key]
        {
            get
            {
                var property = base[key];
                if (property == null)
                {
                    return null;
                }
                return property;
            }
        }
    }
}
