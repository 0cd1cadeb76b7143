// The tables of strings the obfuscator moved out of the DataLink, DataVersion, LanguageSheetMap and encoder files (X_002.delN: string N of file X).
namespace Cocktail.Model
{
    /// <summary>
    /// Display texts paired with the matching identifiers: "Design Value" with "DesignValue",
    /// "Linked Column" with "LinkedColumn", "Value Map" with "ValueMap". Some identifiers appear
    /// under several constants (DesignValue three times, LinkType four times), so changing one
    /// spelling means changing each copy. "DesignValue" equals ElementNames.DesignValue. "ValueMap"
    /// equals the ".ValueMap" suffix of LayoutLinkMapped less its dot.
    /// </summary>
    internal static class DataLink_002
    {
        public const string del1 = "Value Map";
        public const string del2 = "DesignValue";
        public const string del3 = "Design Value";
        public const string del4 = "Linked Column";
        public const string del5 = "Is Linked";
        public const string del6 = "Link Type";
        public const string del7 = "LinkType";
        public const string del8 = "DesignValue";
        public const string del9 = "LinkedColumn";
        public const string del10 = "LinkType";
        public const string del11 = "LinkType";
        public const string del12 = "ValueMap";
        public const string del13 = "Entry";
        public const string del14 = "ColumnValue";
        public const string del15 = "Value";
        public const string del16 = "Entry";
        public const string del17 = "DesignValue";
        public const string del18 = "LinkedColumn";
        public const string del19 = "LinkType";
        public const string del20 = "ValueMap";
        public const string del21 = "Entry";
        public const string del22 = "ColumnValue";
        public const string del23 = "Value";
    }

    /// <summary>
    /// The messages are fragments joined around values. For example, del25 + "2.1" + del26 reads
    /// "The file was saved with a newer version (2.1) of Cocktail; update Cocktail to load it
    /// completely." del29 opens with a space, so a subject goes before it: subject + del29 + "1.4"
    /// + del30 + "2.0" + del31.
    /// </summary>
    internal static class DataVersion_002
    {
        public const string del22 = "Edition";
        public const string del23 = "Version";
        public const string del24 = "The file has no version information.";
        public const string del25 = "The file was saved with a newer version (";
        public const string del26 = ") of Cocktail; update Cocktail to load it completely.";
        public const string del27 = "The file was saved with version ";
        public const string del28 = " of Cocktail; the element is not supported any more.";
        public const string del29 = " was saved with version ";
        public const string del30 = " of Cocktail, but this is version ";
        public const string del31 = ". Some content may not load correctly.";
    }

    /// <summary>
    /// Each attribute class below names the key of its property-grid editor template and, where it
    /// validates, the texts of its messages.
    /// </summary>
    internal static class DataLinkPropertyAttribute_002
    {
        public const string del12 = "DataLinkTemplate";
        public const string del13 = "DataLinkExtendedTemplate";
    }

    internal static class DataLinkThicknessPropertyAttribute_002
    {
        public const string del29 = "ThicknessTemplate";
        public const string del30 = "ThicknessExtendedTemplate";
    }

    /// <summary>
    /// del31 equals ConstantsCocktail.UNIT_EDITOR, so both name the same unit editor template key.
    /// </summary>
    internal static class DataLinkUnitPropertyAttribute_002
    {
        public const string del31 = "UnitTemplate";
        public const string del32 = "Value cannot be negative.";
        public const string del46 = "Value must be a number.";
        public const string del47 = "Internal error. Could not parse value.";
    }

    internal static class DataLinkBrushPropertyAttribute_002
    {
        public const string del33 = "BrushHolderTemplate";
    }

    internal static class DataLinkEnumPropertyAttribute_002
    {
        public const string del34 = "ComboBox";
    }

    internal static class DataLinkExtendedStringPropertyAttribute_002
    {
        public const string del35 = "ExtendedTextBox";
    }

    internal static class DataLinkFilePathPropertyAttribute_002
    {
        public const string del36 = "FileSystemTemplate";
        public const string del37 = "All Files|*.*";
    }

    internal static class DataLinkFilePropertyAttribute_002
    {
        public const string del37 = "All Files|*.*";
        public const string del38 = "FilePicker";
    }

    internal static class DataLinkFloatPropertyAttribute_002
    {
        public const string del39 = "Number";
    }

    /// <summary>
    /// The range message is built as del42 + minimum + del43 + maximum + del44, for example "Value
    /// must be between 0 and 100." The other ranged classes hold identical copies, so each must be
    /// edited to change the wording everywhere.
    /// </summary>
    internal static class DataLinkRangedFloatPropertyAttribute_002
    {
        public const string del40 = "RangedFloatTemplate";
        public const string del42 = "Value must be between ";
        public const string del43 = " and ";
        public const string del44 = ".";
        public const string del46 = "Value must be a number.";
        public const string del47 = "Internal error. Could not parse value.";
    }

    internal static class DataLinkRangedUnitPropertyAttribute_002
    {
        public const string del41 = "RangedUnitTemplate";
        public const string del42 = "Value must be between ";
        public const string del43 = " and ";
        public const string del44 = ".";
        public const string del46 = "Value must be a number.";
        public const string del47 = "Internal error. Could not parse value.";
    }

    internal static class DataLinkFontSizePropertyAttribute_002
    {
        public const string del42 = "Value must be between ";
        public const string del43 = " and ";
        public const string del44 = ".";
        public const string del45 = "EntryTemplate";
        public const string del46 = "Value must be a number.";
        public const string del47 = "Internal error. Could not parse value.";
    }

    internal static class DataLinkRangedIntPropertyAttribute_002
    {
        public const string del42 = "Value must be between ";
        public const string del43 = " and ";
        public const string del44 = ".";
        public const string del46 = "Value must be a number.";
        public const string del47 = "Internal error. Could not parse value.";
        public const string del48 = "RangedIntegerTemplate";
    }

    /// <summary>
    /// del50 + font name + del51 gives, for example, "The font 'Arial' is not installed."
    /// </summary>
    internal static class DataLinkFontFamilyPropertyAttribute_002
    {
        public const string del49 = "FontSelectionTemplate";
        public const string del50 = "The font '";
        public const string del51 = "' is not installed.";
        public const string del52 = "Invalid font.";
    }

    internal static class DataLinkStringPropertyAttribute_002
    {
        public const string del53 = "StringTextBoxWithColor";
    }

    internal static class DataSourceColumnPropertyAttribute_002
    {
        public const string del55 = "DataSourceColumnTemplate";
    }

    /// <summary>
    /// del61 begins with a space because a name is put before it, as in "Column must be set.";
    /// del60 is the text for no choice.
    /// </summary>
    internal static class DataSourceNonNullableProperty_002
    {
        public const string del59 = "DataSourceNonNullableColumnTemplate";
        public const string del60 = "(none)";
        public const string del61 = " must be set.";
    }
}

namespace Cocktail.Model.Data
{
    /// <summary>
    /// Joined around the value and the target type: del24 + "abc" + del25 + "Double" + del26 reads
    /// "Could not convert 'abc' to Double; the default value is used."
    /// </summary>
    internal static class LanguageSheetMap_002
    {
        public const string del9 = "Language";
        public const string del10 = "Sheet";
        public const string del24 = "Could not convert '";
        public const string del25 = "' to ";
        public const string del26 = "; the default value is used.";
    }
}

namespace Cocktail.Model.Encoders
{
    internal static class Encoder_002
    {
        public const string del17 = "ImageEncoderType";
        public const string del23 = "";
    }

    /// <summary>
    /// The file extension includes its leading dot.
    /// </summary>
    internal static class BmpEncoder_002
    {
        public const string del19 = ".bmp";
    }
}
