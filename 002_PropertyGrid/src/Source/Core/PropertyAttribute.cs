/*
 * Declares the per-property editing metadata that Property reads: resource keys of the editor and
 * extended editor templates, read-only, recursion and expansion flags, a text converter and a
 * description. Validation is exposed as virtual methods. The base accepts every value with an
 * empty error list, and Property calls the overload that also receives sibling properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Velmetix.Core
{
    /// <summary>
    /// Custom attribute for setting editor details
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
        private String displayName;
        private String editorPlugin;
        private String extendedEditorPlugin;
        private Boolean readOnly;
        private Boolean allowRecursion;
        private Boolean defaultsExpanded;
        private Int32 priority;
        private IPropertyTextConverter textConverterPlugin;
        private String description;

        /// <summary>
        /// Defaults allow recursion into child properties and leave both editor keys empty;
        /// Property skips the extended editor lookup for an empty key.
        /// </summary>
        public PropertyAttribute(string displayName = "")
        {
            DisplayName = displayName;

            Editor = String.Empty;
            ExtendedEditor = String.Empty;
            ReadOnly = false;
            AllowRecursion = true;
            Converter = null;
            DefaultsExpanded = false;
            Priority = 0;
        }

        public String DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        public String Editor
        {
            get
            {
                return editorPlugin;
            }
            set
            {
                editorPlugin = value;
            }
        }

        public String ExtendedEditor
        {
            get
            {
                return extendedEditorPlugin;
            }
            set
            {
                extendedEditorPlugin = value;
            }
        }

        public Boolean ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
            }
        }

        /// <summary>
        /// When false, Property builds its child properties once and does not rebuild them on later
        /// refreshes.
        /// </summary>
        public Boolean AllowRecursion
        {
            get
            {
                return allowRecursion;
            }
            set
            {
                allowRecursion = value;
            }
        }

        /// <summary>
        /// When true, defaults the extended input of this property 
        /// to expanded on application start
        /// </summary>
        public Boolean DefaultsExpanded
        {
            get
            {
                return defaultsExpanded;
            }
            set
            {
                defaultsExpanded = value;
            }
        }

        /// <summary>
        /// The order the property declared in the XML is displayed in the UI
        /// </summary>
        public Int32 Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        /// <summary>
        /// When set, Property uses it in both directions between text and value instead of ToString
        /// and ConvertValue. An interface-typed property cannot be given as a named argument in
        /// attribute syntax, so it is set from code or by a derived attribute.
        /// </summary>
        public IPropertyTextConverter Converter
        {
            get
            {
                return textConverterPlugin;
            }
            set
            {
                textConverterPlugin = value;
            }
        }

        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Gets the tooltip String description. The property has to be valid
        /// </summary>
        /// <returns></returns>
        public virtual String GetDescription()
        {
            return Description;
        }

        public virtual Boolean Validate(Object value, out ICollection<String> validationErrors)
        {
            // The base accepts everything and hands back an empty, non-null error list.
            validationErrors = new List<String>();
            return true;
        }

        /// <summary>
        /// Property calls this overload; overriding only the two-argument form still takes effect,
        /// because this one forwards to it.
        /// </summary>
        public virtual Boolean Validate(Object value, PropertyCollection siblings, out ICollection<String> validationErrors)
        {
            return Validate(value, out validationErrors);
        }

        /// <summary>
        /// List of property names that the validation rely on being up to date.
        /// Should always return names in the same casing.
        /// </summary>
        public virtual IEnumerable<string> ValidationDependsOn
        {
            // Null means the validation declares no dependencies.
            get
            {
                return null;
            }
        }
    }
}
