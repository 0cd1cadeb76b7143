/*
 * Model object that pairs a language string with a sheet string. The two-argument constructor
 * fills both, and the plain setters store values without raising a property-change notification.
 */
using Velmetix.Core;
using System.Windows;
using System.Windows.Xps.Packaging;


namespace Cocktail.Model.Data
{
    public class LanguageSheetMap : ModelBase
    {
        public LanguageSheetMap()
        {
        }

        /// <summary>
        /// Stores both arguments as given, including null, with no checks or trimming.
        /// </summary>
        public LanguageSheetMap(string language, string sheet)
        {
            Language = language;
            Sheet = sheet;
        }

        [Velmetix.Core.PropertyAttribute(Data.LanguageSheetMap_002.del9)]
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        private string _language;

        [Velmetix.Core.PropertyAttribute(Data.LanguageSheetMap_002.del10)]
        public string Sheet
        {
            get { return _sheet; }
            set { _sheet = value; }
        }
        private string _sheet;
    }
}
