using Velmetix.Core;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Cocktail.Model
{
    /// <summary>
    /// Holds the members that do not depend on T, so they can be reached without knowing the value
    /// type.
    /// </summary>
    [Serializable]
    public class DataLink : ModelBase
    {
        [Velmetix.Core.PropertyAttribute(DataLink_002.del1)]
        public ObservableCollection<ValueMap> ValueMap { get; set; } = new ObservableCollection<ValueMap>();

        /// <summary>
        /// Key of the child property (in a property grid) that holds the value.
        /// </summary>
        [XmlIgnore]
        public string ValueType => nameOf.DesignValue;

        /// <summary>
        /// Names of the data link's properties.
        /// </summary>
        public static class nameOf
        {
            /// <summary>
            /// These strings must equal the property names declared on DataLink&lt;T&gt;. Renaming
            /// DesignValue, LinkedColumn or LinkType there needs the matching change here.
            /// </summary>
            public const string DesignValue = "DesignValue";
            public const string LinkedColumn = "LinkedColumn";
            public const string LinkType = "LinkType";
        }
    }

    [Serializable]
    public class DataLink<T> : DataLink, IXmlSerializable
    {
        #region Constructors
        /// <summary>
        /// XmlSerializer requires a public parameterless constructor. It subscribes to nothing, so
        /// ReadXml subscribes after it sets DesignValue.
        /// </summary>
        public DataLink()
        {
        }

        /// <summary>
        /// Initializes a new instance holding the specified design value.
        /// </summary>
        /// <param name="data">The local property value.</param>
        public DataLink(T data) : base()
        {
            // Set the local data.
            DesignValue = data;

            // Subscribe to design data property
            // change events, if the type supports
            // property change events.
            if (DesignValue is INotifyPropertyChanged p)
                p.PropertyChanged += DesignValue_PropertyChanged;
        }

        /// <summary>
        /// Any change inside the design value is reported as a change of this link, so listeners on
        /// the link see edits made to a mutable value.
        /// </summary>
        private void DesignValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(DataLink_002.del2);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Assigning here does not subscribe to the new value's change events. Only the constructor
        /// taking data and ReadXml do that.
        /// </summary>
        [Velmetix.Core.PropertyAttribute(DataLink_002.del3)]
        public T DesignValue { get; set; }

        [Velmetix.Core.PropertyAttribute(DataLink_002.del4)]
        public string LinkedColumn { get; set; }

        /// <summary>
        /// Derived from LinkType: true for every value other than LinkType.None.
        /// </summary>
        [Velmetix.Core.PropertyAttribute(DataLink_002.del5)]
        [XmlIgnore]
        public bool IsLinked
        {
            get { return (LinkType != LinkType.None); }
        }

        [Velmetix.Core.PropertyAttribute(DataLink_002.del6)]
        public LinkType LinkType
        {
            get { return m_linkType; }
            set
            {
                m_linkType = value;
                OnPropertyChanged(DataLink_002.del7);
            }
        }
        private LinkType m_linkType;
        #endregion

        #region IXmlSerializable implementation
        /// <summary>
        /// Returning null is the expected answer for IXmlSerializable implementations; no schema is
        /// supplied.
        /// </summary>
        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Attributes are read first, while the reader is still on this link's element. After
        /// ReadToDescendant moves into the children, GetAttribute would read a child's attributes
        /// instead.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string tmp = reader.GetAttribute(DataLink_002.del8);
            // For primitive T and string, a missing attribute gives null, which ReadT turns into
            // default, or string.Empty for string.
            DesignValue = ReadT(tmp);
            if (DesignValue is INotifyPropertyChanged p)
                p.PropertyChanged += DesignValue_PropertyChanged;
            LinkedColumn = reader.GetAttribute(DataLink_002.del9);
            tmp = reader.GetAttribute(DataLink_002.del10);
            LinkType = XmlValue.ReadEnum<LinkType>(tmp, LinkType, DataLink_002.del11);

            reader.ReadToDescendant(DataLink_002.del12);
            if (reader.ReadToDescendant(DataLink_002.del13))
            {
                do
                {
                    string columnValue = reader.GetAttribute(DataLink_002.del14);
                    string value = reader.GetAttribute(DataLink_002.del15);
                    // Entries missing either attribute are skipped rather than stored with a null
                    // part.
                    if (columnValue != null && value != null)
                    {
                        T convertedValue = ReadT(value);
                        ValueMap.Add(new ValueMap {ColumnValue = columnValue, Value = convertedValue});
                    }
                } while (reader.ReadToNextSibling(DataLink_002.del16));
                // After the last sibling entry, this closes the map element.
                reader.ReadEndElement();
            }
            else
                reader.Read();
            // Consumes this link's own end element. An IXmlSerializable reader must leave the
            // reader past it, or the surrounding deserialization continues at the wrong node.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Each value is written the way ReadT reads it back. Primitives and strings become
        /// invariant-culture text. Anything else becomes XmlSerializer output, or XAML when that
        /// throws.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            string objectStr = null;

            if (IsPrimitiveOrString(typeof(T)))
            {
                objectStr = ConvertToString(DesignValue);
            }
            else
            {
                try
                {
                    // Built on every call. A type XmlSerializer cannot handle throws here and
                    // falls through to the XAML writer.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), string.Empty);
                    using (var textWriter = new StringWriter())
                    {
                        xmlSerializer.Serialize(textWriter, DesignValue);
                        objectStr = textWriter.ToString();
                    }
                }
                catch
                {
                    objectStr = System.Windows.Markup.XamlWriter.Save(DesignValue);
                }
            }

            writer.WriteAttributeString(DataLink_002.del17, objectStr);
            writer.WriteAttributeString(DataLink_002.del18, LinkedColumn);
            writer.WriteAttributeString(DataLink_002.del19, LinkType.ToString());

            writer.WriteStartElement(DataLink_002.del20);
            foreach (ValueMap vm in ValueMap)
            {
                writer.WriteStartElement(DataLink_002.del21);

                writer.WriteAttributeString(DataLink_002.del22, vm.ColumnValue);
                // Map values use the same encoding as DesignValue, so ReadT can decode both.
                if (IsPrimitiveOrString(typeof(T)))
                {
                    objectStr = ConvertToString(vm.Value);
                }
                else
                {
                    try
                    {
                        using (var textWriter = new StringWriter())
                        {
                            XmlSerializer xmlValueSerializer
                                = new XmlSerializer(typeof(T), string.Empty);
                            xmlValueSerializer.Serialize(textWriter, vm.Value);
                            objectStr = textWriter.ToString();
                        }
                    }
                    catch
                    {
                        objectStr = System.Windows.Markup.XamlWriter.Save(vm.Value);
                    }
                }
                writer.WriteAttributeString(DataLink_002.del23, objectStr);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Null becomes an empty string. ReadT turns that back into default, or string.Empty for
        /// string, so a null string comes back as empty rather than null.
        /// </summary>
        private static string ConvertToString(object value)
        {
            if (value == null)
                return String.Empty;

            // If this is a formattable object (double, int, etc.)
            // serialize it with the invarint culture so that it
            // can be deserialized correctly in all cultures.
            if (value is IFormattable formattable)
                return formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);

            // Otherwise assume the object has a reasonable
            // ToString() overload implemented.
            return value.ToString();
        }

        /// <summary>
        /// Gets a value of the specified type from the specified string
        /// encoding.  Primitive types and strings are converted with
        /// Convert.ChangeType; if that fails, a warning is logged and the
        /// default value is returned.  All other types are first read with
        /// an XmlSerializer, then decoded as XAML.
        /// </summary>
        /// <param name="value">The string value of the object.</param>
        private T ReadT(string value)
        {
            // For primitive types try to use Change type.
            if (IsPrimitiveOrString(typeof(T)))
            {
                // An empty or missing attribute yields 0 or false for value types instead of an
                // error.
                if (string.IsNullOrEmpty(value))
                {
                    if (typeof(T) == typeof(string))
                        return (T)(object)string.Empty;
                    return default;
                }

                // First try using the invariant culture
                // to convert the string value to the
                // specified type.
                try
                {
                    // Failures are swallowed here so the current-culture attempt below still runs.
                    return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                // Then try to convert the value with
                // the current culture (used for instance
                // for double parsing in languages that use
                // commas instead of decimals, etc.)
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    // Log the failure.
                    Log.Current?.Warning(Data.LanguageSheetMap_002.del24 + value + Data.LanguageSheetMap_002.del25 + typeof(T).Name + Data.LanguageSheetMap_002.del26);
                    // Returning default keeps one bad value from aborting the whole read. The
                    // warning is the only trace.
                    return default;
                }
            }

            // For all other types, first try using an XmlSerializer.
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), string.Empty);
                StringReader reader = new StringReader(value);
                // When XmlSerializer fails, the catch retries with the XAML reader. An exception
                // from that reader reaches the caller.
                return (T)xmlSerializer.Deserialize(reader);
            }
            catch
            {
                // Fall back to using a XAML deserializer.
                return (T)System.Windows.Markup.XamlReader.Load(XmlReader.Create(new StringReader(value)));
            }
        }

        /// <summary>
        /// Enums, decimal and DateTime are not primitive, so they take the XmlSerializer path
        /// rather than ChangeType.
        /// </summary>
        private static bool IsPrimitiveOrString(Type type)
        {
            if (type.IsPrimitive)
                return true;
            if (type == typeof(string))
                return true;
            return false;
        }
        #endregion

        #region Implicit casting operators
        public static implicit operator T(DataLink<T> rhs)
        {
            // A null link converts to default(T) instead of throwing.
            return rhs == null ? default : rhs.DesignValue;
        }
        public static implicit operator DataLink<T>(T rhs)
        {
            // Each conversion creates a new link with LinkType at its default and an empty value
            // map. The link subscribes to the value if it raises change events.
            return new DataLink<T>(rhs);
        }
        #endregion
    }
}
