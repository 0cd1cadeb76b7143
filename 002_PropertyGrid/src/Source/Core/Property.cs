/*
 * Wraps one reflected property of an owner object for an editor grid. It reads the live value
 * through PropertyInfo, keeps a text form alongside it, and turns text edits into typed values
 * through a chain of conversions before writing them with an undoable operation. UpdateValue is
 * the refresh path: it re-reads the owner, rewrites the text only when needed, rebuilds child
 * properties for the value and raises change events. Validation is delegated to the
 * PropertyAttribute metadata on a background task. Its errors, along with errors copied up from
 * child properties, are kept in a locked dictionary keyed by name and announced on the captured UI
 * context. Metadata and Owner must be set before the PropertyInfo, because setting it triggers the
 * first read.
 */
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Velmetix.Core
{
    /// <summary>
    /// Holds the generic details about a Property in a class including its value
    /// </summary>
    public class Property : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private DataTemplate dataTemplate;
        private DataTemplate extendedDataTemplate;
        private PropertyAttribute metadata;
        private List<DependantAttribute> dependantAttributes;
        private object owner; // The object that this property belongs to
        private IUndoContext undoContext;
        private PropertyCollection siblingProperties; // Properties of objects surrounding that this property belongs to
        private object value;
        private PropertyInfo propertyInfo;
        private PropertyCollection childProperties;
        /// <summary>
        /// Captured at construction so error notifications raised after thread-pool validation can
        /// be posted back; null when the object is created on a thread without a context.
        /// </summary>
        private readonly SynchronizationContext uiContext;
        private string textValue;
        private bool isExpanded;
        /// <summary>
        /// Error messages keyed by name: "Value" for validation of the value, "TextValue" for text
        /// checks, and each child property's name for errors copied up from children; guarded by
        /// errorLock because validation finishes off the UI thread.
        /// </summary>
        private readonly Dictionary<String, ICollection<String>> errorList = new Dictionary<String, ICollection<String>>();
        private readonly Object errorLock = new Object();
        private bool extendedDataTemplateEnabled = true;
        private bool enabled = true;

        #region Properties

        #region PublicProperties

        /// <summary>
        /// The order matters: SetPropertyInfo reads the value immediately, and that read uses Owner
        /// and Metadata.Converter, so those are assigned first.
        /// </summary>
        public Property(PropertyAttribute metadata, PropertyInfo propertyInfo, object owner, IUndoContext undoContext, PropertyCollection siblingProperties)
        {
            uiContext = SynchronizationContext.Current;

            Metadata = metadata;
            Owner = owner;
            UndoContext = undoContext;
            SiblingProperties = siblingProperties;
            SetPropertyInfo(propertyInfo);

            // Editors are looked up by resource key in the running WPF application; with no
            // application, or no matching DataTemplate resource, the templates stay null.
            var dictionary = System.Windows.Application.Current;
            var editor = metadata.Editor;
            DataTemplate = dictionary?.TryFindResource(editor) as DataTemplate;
            // The extended editor is optional, so an empty key skips its lookup entirely.
            editor = metadata.ExtendedEditor;
            if (!string.IsNullOrEmpty(editor))
            {
                ExtendedDataTemplate = dictionary?.TryFindResource(editor) as DataTemplate;
            }

            // Initial expansion comes from the attribute; later changes go through IsExpanded so
            // the view is notified.
            isExpanded = metadata.DefaultsExpanded;
        }

        /// <summary>
        /// The name of the property (as taken from reflection)
        /// </summary>
        public String Name
        {
            // Reads propertyInfo directly, so it cannot be used after Release clears it; GetName
            // is the variant that tolerates that and is used for logging.
            get
            {
                return propertyInfo.Name;
            }
        }

        private string GetName()
        {
            if (this.propertyInfo != null)
            {
                return this.propertyInfo.Name;
            }

            return "Unknown";
        }

        /// <summary>
        /// Whether the property can be edited or not
        /// </summary>
        public Boolean Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                this.enabled = value;

                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// The value of the property, in its text form
        /// </summary>
        public String TextValue
        {
            get
            {
                return textValue;
            }
            set
            {
                // Everything between StartAtomicOperation and EndAtomicOperation, including the
                // Value write further down, is grouped so a single undo reverts both the text and
                // the converted value.
                var undoContext = UndoContext;
                undoContext?.StartAtomicOperation();

                var oldTextValue = this.textValue;
                var updateTextValue = true;

                if (undoContext != null)
                {
                    // Undo restores the previous text; both directions start background
                    // revalidation of the current typed value without waiting for it.
                    undoContext.Execute(new UndoableActionPair(() =>
                    {
                        this.textValue = value;
                        RevalidateAsync(this.value);

                    }, () =>
                    {
                        this.textValue = oldTextValue;
                        RevalidateAsync(this.value);
                    }));
                }
                else
                {
                    this.textValue = value;
                    RevalidateAsync(this.value);
                }

                if (updateTextValue)
                {
                    // Text reaches Value either through the metadata converter or as the raw
                    // string, which the Value setter then parses with ConvertValue. A converter
                    // that rejects the text leaves Value untouched while the new text stays, so
                    // text and value can differ until the next UpdateValue.
                    if (Metadata?.Converter != null)
                    {
                        // The text value cannot directly be converted to an internal value

                        object newValue;
                        if (Metadata.Converter.FromText(this.textValue, out newValue))
                        {
                            Value = newValue;
                        }
                    }
                    else
                    {
                        Value = this.textValue;
                    }
                }

                undoContext?.EndAtomicOperation();
            }
        }

        public void SetMetadata(PropertyAttribute metadata)
        {
            if (metadata != null)
            {
                Metadata = metadata;
            }
        }

        /// <summary>
        /// The value of the property, in its internal form
        /// </summary>
        public Object Value
        {
            get
            {
                return value;
            }
            set
            {
                // Writes are ignored once propertyInfo is null, which is the state after Release.
                if (this.propertyInfo != null)
                {
                    // Filters out writes that are Equal to the cached value and treats null over a
                    // non-null value as a change; null over null does nothing.
                    bool bInsertable = false;
                    if (value != null)
                    {
                        if (!value.Equals(this.value))
                        {
                            bInsertable = true;
                        }
                    }
                    else if ((value == null) && (this.value != null))
                    {
                        bInsertable = true;
                    }

                    if (bInsertable)
                    {
                        object convertedValue = null;
                        var oldValue = this.value;

                        bool bValid = true;
                        // A null conversion result means every conversion route failed, so the
                        // write is dropped rather than turned into null.
                        if (value != null)
                        {
                            try
                            {
                                var valueType = value.GetType();
                                var propertyType = this.propertyInfo.PropertyType;

                                convertedValue = ConvertValue(value, valueType, propertyType);

                                if (convertedValue == null)
                                {
                                    bValid = false;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            convertedValue = null;
                        }
                        if (bValid)
                        {
                            // The second comparison uses the converted value: setting the string
                            // "5" on an int property holding 5 passes the first check because "5"
                            // does not equal 5, but it converts to 5 and then produces no
                            // operation.
                            if (((convertedValue == null) && (oldValue != null)) || ((convertedValue != null) && (convertedValue.Equals(oldValue) == false)))
                            {
                                var ourProperty = this.propertyInfo;
                                var ourOwner = this.Owner;
                                var ourName = this.Name;

                                // The change is applied through a PropertyChangeOperation, inside
                                // the undo context when one exists so it can be undone; this
                                // setter never assigns the cached field, which changes only when
                                // UpdateValue reads the owner again.
                                PropertyChangeOperation actionToExec = new PropertyChangeOperation(ourOwner, ourProperty, ourName, oldValue, convertedValue);

                                if (UndoContext != null)
                                {
                                    UndoContext.Execute(actionToExec);
                                }
                                else
                                {
                                    actionToExec.Execute();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries conversion routes in order and keeps the first that applies; any exception yields
        /// null, which callers read as failure. For example, "7" is not assignable to Int32, but
        /// the Int32 TypeConverter accepts strings and returns 7.
        /// </summary>
        private static object ConvertValue(object value, Type valueType, Type propertyType)
        {
            object result = null;

            if (value != null)
            {
                // First try to use the propertyInfo itself to convert the data type:
                try
                {
                    var converter = TypeDescriptor.GetConverter(propertyType);

                    // Values already of the target type, or of a subtype, pass through unchanged.
                    if (propertyType.IsAssignableFrom(valueType)) // Can convert an object of type valueType into an object of type propertyType
                    {
                        result = value;
                    }
                    else if (converter.CanConvertFrom(valueType))
                    {
                        result = converter.ConvertFrom(value);
                    }
                    // Try Parse with given value input type:
                    else if (HasConvertMethod(propertyType, valueType))
                    {
                        // Looks for a public static method on the target type that returns the
                        // target type and has a parameter of the source type, such as an implicit
                        // conversion operator, and calls the first one found with the value as its
                        // only argument.
                        var convertMethod = propertyType
                                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                                .Where(member => member.ReturnType == propertyType && member.GetParameters().Any(param => param.ParameterType == valueType));

                        if (convertMethod.Any())
                        {
                            object[] mParamS = { value };
                            result = convertMethod.First().Invoke(value, mParamS);
                        }
                    }
                    // Try convert in reverse of the arguments
                    else if (HasMethod(valueType, propertyType))
                    {
                        // Entered when the source type has a static Parse taking the target type;
                        // it then searches the source type for a static method that returns the
                        // target type and takes a target-type parameter.
                        var convertMethod = valueType
                            .GetMethods(BindingFlags.Static | BindingFlags.Public)
                            .Where(member => member.ReturnType == propertyType && member.GetParameters().Any(param => param.ParameterType == propertyType));

                        if (convertMethod.Any())
                        {
                            object[] mParamS = { value };
                            result = convertMethod.First().Invoke(value, mParamS);
                        }
                    }
                    // Try enumerator conversion:
                    else if (propertyType.IsEnum)
                    {
                        // Enums parse member names from strings without regard to case; other
                        // inputs are converted from their ToString text.
                        var stringValue = value as string;
                        if (stringValue != null)
                        {
                            result = Enum.Parse(propertyType, stringValue, true);
                        }
                        else if (!(value is string))
                        {
                            result = converter.ConvertFrom(value.ToString());
                        }
                    }
                    else if (!(value is string))
                    {
                        // Non-string values of other types go through their text form, e.g. an int
                        // 3 becomes "3" before the target's TypeConverter reads it.
                        result = converter.ConvertFrom(value.ToString());
                    }

                    // As a last chance minute try to use a built-in converter.
                    // Note: This is a bad idea, because this means that the argument cast from the source
                    // to the underlying type does not occur - this can result in loss of precision,
                    // e.g. cast from double into float - but works in most cases. Single precision numbers
                    // are perfectly good for the IOT at this point, so this is acceptable.
                    if (result == null && (value is IConvertible))
                    {
                        // An empty string is returned as failure here instead of being passed to
                        // Convert.ChangeType.
                        var stringValue = value as string;
                        if (stringValue != null && String.IsNullOrEmpty(stringValue))
                        {
                            return result;
                        }

                        try
                        {
                            // ChangeType errors are swallowed so the null result stands.
                            result = Convert.ChangeType(value, propertyType);
                        }
                        catch { }
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// The underlying outer type of the property, as a DataTemplate
        /// </summary>
        public DataTemplate DataTemplate
        {
            get
            {
                return dataTemplate;
            }
            set
            {
                dataTemplate = value;
            }
        }

        public DataTemplate ExtendedDataTemplate
        {
            get
            {
                return extendedDataTemplate;
            }
            set
            {
                extendedDataTemplate = value;
            }
        }

        public bool ExtendedDataTemplateEnabled
        {
            get
            {
                return extendedDataTemplateEnabled;
            }
            set
            {
                extendedDataTemplateEnabled = value;

                OnPropertyChanged("ExtendedDataTemplateEnabled");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;

                OnPropertyChanged("IsExpanded");
            }
        }

        internal PropertyInfo GetPropertyInfo()
        {
            return propertyInfo;
        }

        /// <summary>
        /// Setting the reflected property always re-reads the value, so Owner and Metadata must
        /// already be set.
        /// </summary>
        internal void SetPropertyInfo(PropertyInfo propertyInfo)
        {
            this.propertyInfo = propertyInfo;
            UpdateValue();
        }

        /// <summary>
        /// The attached annotated information for the property
        /// </summary>
        public PropertyAttribute Metadata
        {
            get
            {
                return metadata;
            }
            private set
            {
                metadata = value;
            }
        }

        /// <summary>
        /// The description of the property, taken from its metadata
        /// </summary>
        public String Description
        {
            get
            {
                if (Metadata == null)
                {
                    return null;
                }

                return Metadata.GetDescription();
            }
        }

        /// <summary>
        /// A collection of DependantAttribute(s)
        /// </summary>
        public List<DependantAttribute> Dependencies
        {
            get
            {
                return dependantAttributes;
            }
            set
            {
                dependantAttributes = value;
            }
        }

        /// <summary>
        /// The object that the property belongs to
        /// </summary>
        public Object Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        /// <summary>
        /// The undo context to execute undoable actions in
        /// </summary>
        public IUndoContext UndoContext
        {
            get
            {
                return undoContext;
            }
            private set
            {
                undoContext = value;
            }
        }

        /// <summary>
        /// Access for child properties (if any) by key
        /// </summary>
        public Property this[string key]
        {
            get
            {
                Property childProperty;
                // Returns null when there are no children or the key is missing, rather than
                // throwing.
                return (ChildProperties != null && ChildProperties.TryGetValue(key, out childProperty)) ? childProperty : null;
            }
        }

        /// <summary>
        /// The list of properties at the same level as this property
        /// </summary>
        public PropertyCollection SiblingProperties
        {
            get
            {
                return siblingProperties;
            }
            set
            {
                siblingProperties = value;
            }
        }

        /// <summary>
        /// The list of child properties for this property object (if any)
        /// </summary>
        public PropertyCollection ChildProperties
        {
            get
            {
                return childProperties;
            }
            private set
            {
                // The previous collection is released and unsubscribed before it is replaced, so
                // old children no longer push errors or value changes into this property.
                if (this.childProperties != null)
                {
                    this.childProperties.Release();

                    foreach (var keyValuePair in this.childProperties)
                    {
                        keyValuePair.Value.ErrorsChanged -= ChildPropertyErrorChanged;
                        keyValuePair.Value.ValueChanged -= ChildPropertyValueChanged;
                    }
                }

                this.childProperties = value;

                OnPropertyChanged("ChildProperties");

                // Each child's errors are mirrored into this property's error list, and each child
                // value change revalidates this property's value, so a parent's validation can
                // depend on its children.
                if (this.childProperties != null)
                {
                    foreach (var keyValuePair in this.childProperties)
                    {
                        keyValuePair.Value.ErrorsChanged += ChildPropertyErrorChanged;
                        keyValuePair.Value.ValueChanged += ChildPropertyValueChanged;
                    }
                }
            }
        }

        private void ChildPropertyErrorChanged(object sender, DataErrorsChangedEventArgs e)
        {
            var childProperty = sender as Property;
            if (childProperty != null)
            {
                // The child's errors for the reported name are stored under the child's own name;
                // a null result, when the child has none, removes that entry.
                SetErrors(childProperty.Name, (ICollection<String>)childProperty.GetErrors(e.PropertyName));
                DataErrorChanged(e.PropertyName);
            }
        }

        private void ChildPropertyValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The parent's value object is the same instance but its contents changed, so
            // validation runs again on it.
            RevalidateAsync(this.value);
        }

        #endregion PublicProperties

        /// <summary>
        /// Drops references so the owner, templates and subscribers can be collected.
        /// PropertyChanged is cleared before ChildProperties, so the notification raised when
        /// children are cleared reaches no one. Afterwards, Value writes and validation do nothing,
        /// while UpdateValue and Name need propertyInfo and cannot be used.
        /// </summary>
        public void Release()
        {
            Metadata = null;
            Owner = null;
            UndoContext = null;
            DataTemplate = null;
            ExtendedDataTemplate = null;
            PropertyChanged = null;
            ValueChanged = null;
            value = null;
            propertyInfo = null;
            textValue = null;
            ChildProperties = null;
        }

        /// <summary>
        /// Re-reads the value from the owner and keeps the text in step, then rebuilds children and
        /// raises the Value, TextValue and ChildProperties notifications. It requires propertyInfo
        /// and, for a non-null value, Metadata.
        /// </summary>
        public void UpdateValue()
        {
            var valueBeforeUpdate = this.value;
            this.value = this.propertyInfo.GetValue(this.Owner, null);

            if (this.value != null)
            {
                // When the text is only a type name, as default ToString output is, it is not
                // parsed. Otherwise the current text is converted back, so valueBeforeUpdate
                // becomes the value the text represents.
                if (textValue != propertyInfo.PropertyType.ToString())
                {
                    // The user has changed the underlying value. If its a text value, we need to reconvert

                    string typeString = null;

                    if (valueBeforeUpdate != null)
                    {
                        typeString = valueBeforeUpdate.GetType().ToString();
                    }

                    if ((typeString == null) || (textValue != typeString))
                    {
                        if (Metadata.Converter != null)
                        {
                            // The text value cannot directly be converted to an internal value

                            object newValue;
                            if (Metadata.Converter.FromText(textValue, out newValue))
                            {
                                valueBeforeUpdate = newValue;
                            }
                        }
                        else
                        {
                            valueBeforeUpdate = ConvertValue(textValue, typeof(string), this.propertyInfo.PropertyType);
                        }
                    }
                }

                // The text is regenerated only if the live value differs from what the text stands
                // for, which keeps the user's formatting: text "5.0" for a double 5 converts to 5,
                // equals the live value, and stays as typed.
                if (!this.value.Equals(valueBeforeUpdate))
                {
                    if (Metadata.Converter != null)
                    {
                        this.textValue = Metadata.Converter.ToText(this.value);
                    }
                    else
                    {
                        try
                        {
                            this.textValue = this.value.ToString();
                        }
                        catch { }
                    }
                }

                // Children are built the first time, and rebuilt on every refresh only if the
                // metadata allows recursion; otherwise the first collection is kept.
                if ((ChildProperties == null) || Metadata.AllowRecursion)
                {
                    ChildProperties = new PropertyCollection(this.value, UndoContext);
                }
            }
            else
            {
                // A null value has no text and no children.
                this.textValue = string.Empty;
                ChildProperties = null;
            }

            RevalidateAsync(this.value);
            // The old value passed to ValueChanged can be the value parsed from the text rather
            // than the previously cached one.
            OnValueChanged(valueBeforeUpdate, this.value);
            OnPropertyChanged("Value");
            OnPropertyChanged("TextValue");
            OnPropertyChanged("ChildProperties");
        }

        #endregion Properties

        #region DataErrors

        /// <summary>
        /// Event triggered when the validation errors of the property change
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises the ErrorsChanged event for the given property name,
        /// on the UI thread if one was captured
        /// </summary>
        private void DataErrorChanged(String propertyName)
        {
            var uiContext = this.uiContext;
            // Validation finishes on a thread-pool thread because of ConfigureAwait(false), so the
            // event is posted to the captured context for bindings; on that context, or with none
            // captured, it is raised directly.
            if ((uiContext != null) && (uiContext != SynchronizationContext.Current))
            {
                uiContext.Post((o) =>
                {
                    OnErrorsChanged(propertyName);
                }, null);
            }
            else
            {
                OnErrorsChanged(propertyName);
            }
        }

        private void OnErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }

            // HasErrors and ErrorText are derived from the error list, so they are announced with
            // every error change.
            OnPropertyChanged("HasErrors");
            OnPropertyChanged("ErrorText");
        }

        public string ErrorText
        {
            get
            {
                lock (errorLock)
                {
                    if (errorList.Count == 0)
                        return null;

                    // Joins every stored message, including those copied from children, one per
                    // line; returns null rather than an empty string when there are none.
                    return string.Join(Environment.NewLine, errorList.Values.SelectMany(errors => errors));
                }
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            lock (errorLock)
            {
                ICollection<string> propertyErrors;
                // A null or empty name returns null, so only named entries such as "Value",
                // "TextValue" or a child's name can be queried; the copy lets callers enumerate
                // without holding the lock.
                if (string.IsNullOrEmpty(propertyName) || !errorList.TryGetValue(propertyName, out propertyErrors))
                    return null;

                return new List<string>(propertyErrors);
            }
        }

        public bool HasErrors
        {
            get
            {
                lock (errorLock)
                {
                    return errorList.Count > 0;
                }
            }
        }

        /// <summary>
        /// Revalidates the current property
        /// </summary>
        public void Revalidate()
        {
            // Starts validation without waiting for it; results arrive later through
            // ErrorsChanged.
            if (Metadata != null)
            {
                RevalidateAsync(value);
            }
        }

        /// <summary>
        /// Validates the value passed in, not the field, and also passes the sibling properties so
        /// rules can compare against them.
        /// </summary>
        private async Task RevalidateAsync(object value)
        {
            var metadata = Metadata;
            if (metadata != null)
            {
                bool valid = false;
                ICollection<string> validationErrors = null;
                try
                {
                    // The metadata validator runs on the thread pool; exceptions are logged using
                    // GetName because the property may already have been released.
                    valid = await Task.Run(() =>
                    {
                        return metadata.Validate(value, SiblingProperties, out validationErrors);
                    })
                    .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Current?.Error($"Error validating property: {GetName()}", ex);
                }

                // Metadata is checked again after the await, so results are not stored for a
                // property released while validation was running.
                if (Metadata != null)
                {
                    // Errors are stored only when validation failed; a pass clears the "Value"
                    // entry.
                    if (SetErrors("Value", valid ? null : validationErrors))
                    {
                        DataErrorChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when it stores a non-empty list or removes an existing entry, so callers
        /// raise ErrorsChanged only then; a null or empty list with no existing entry returns
        /// false.
        /// </summary>
        private bool SetErrors(String propertyName, ICollection<String> value)
        {
            lock (errorLock)
            {
                if (value != null && value.Count > 0)
                {
                    errorList[propertyName] = value;
                    return true;
                }

                return errorList.Remove(propertyName);
            }
        }

        /// <summary>
        /// Checks whether the current text converts to the property type and passes validation,
        /// recording failures under "TextValue". A converter rejection is thrown as an exception so
        /// that the catch adds the single "Invalid input value" message.
        /// </summary>
        private bool CastTextContentSuccessful()
        {
            if (Metadata == null)
            {
                return false;
            }

            var valid = true;
            var error = new List<String>();
            try
            {
                object castedObject = null;

                if (Metadata.Converter != null)
                {
                    // The text value cannot directly be converted to an internal value

                    object newValue;
                    if (Metadata.Converter.FromText(textValue, out newValue))
                    {
                        castedObject = newValue;
                    }
                    else
                    {
                        // Couldn't convert the text value - the type is wrong
                        throw new Exception();
                    }
                }
                else
                {
                    // Without a converter, the text goes through ConvertValue from string.
                    castedObject = ConvertValue(textValue, typeof(string), propertyInfo.PropertyType);
                }

                ICollection<string> validationErrors = null;
                valid = Metadata.Validate(castedObject, SiblingProperties, out validationErrors);

                foreach (var message in validationErrors)
                {
                    error.Add(message);
                }
            }
            catch
            {
                error.Add("Invalid input value");
                valid = false;
            }

            // A pass removes any earlier "TextValue" errors.
            if (SetErrors("TextValue", (valid ? null : error)))
            {
                DataErrorChanged("TextValue");
            }

            return valid;
        }

        #endregion DataErrors

        #region Validation Helpers

        /// <summary>
        /// True when classType has a public static method named Parse with exactly one parameter of
        /// the given type.
        /// </summary>
        private static bool HasMethod(Type classType, Type methodParameterType)
        {
            var convertMethods = classType
                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(member => member.Name == "Parse" && (member.GetParameters().Length == 1 && (member.GetParameters()[0].ParameterType == methodParameterType)));

            return convertMethods.Any();
        }

        /// <summary>
        /// True when classType has any public static method that returns classType and has at least
        /// one parameter of paramType; this is the same query ConvertValue uses to pick the method
        /// it calls.
        /// </summary>
        private static bool HasConvertMethod(Type classType, Type paramType)
        {
            var convertMethods = classType
                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(member => member.ReturnType == classType && member.GetParameters().Any(param => param.ParameterType == paramType));

            return convertMethods.Any();
        }

        #endregion Validation Helpers

        #region INotifyPropertyChanged

        /// <summary>
        /// Event triggered when the property data is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so other code can raise notifications for this object; nothing is raised when
        /// there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event ValueChangedEventHandler ValueChanged;
        /// <summary>
        /// The event args carry this property together with the old and new values.
        /// </summary>
        public void OnValueChanged(Object oldValue, Object newValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new ValueChangedEventArgs(this, oldValue, newValue));
            }
        }

        #endregion INotifyPropertyChanged
    }
}
