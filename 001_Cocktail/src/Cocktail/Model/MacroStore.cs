using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Velmetix.Core;

namespace Cocktail.Model
{
    /// <summary>
    /// The project's text macros: a text matching InFormat (with {0}, {1}... placeholders)
    /// is expanded to OutFormat.
    /// </summary>
    [Serializable]
    [XmlRoot("StringMacros")]
    public class MacroStore : ModelBase
    {
        public ObservableCollection<Macro> Macros { get; set; } = new ObservableCollection<Macro>();
    }

    [Serializable]
    public class Macro : ModelBase
    {
        [StringProperty("In Format")]
        public string InFormat { get; set; } = string.Empty;

        [StringProperty("Out Format")]
        public string OutFormat { get; set; } = string.Empty;
    }
}
