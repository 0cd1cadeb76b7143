/*
 * Writes numbers and booleans for the project XML and reads them back leniently. Blank text
 * quietly gives the fallback, while unreadable text logs a warning and also gives the fallback.
 */
using Velmetix.Core;
using System.Globalization;

namespace Cocktail.Model
{
   /// <summary>
   /// Lenient value parsing / serialization for the project XML.
   /// </summary>
   public static class XmlValue
   {
      public static string Write(double value) =>
         value.ToString(CultureInfo.InvariantCulture);

      /// <summary>
      /// Booleans are written in lowercase; ReadBool accepts them in any case through
      /// bool.TryParse.
      /// </summary>
      public static string Write(bool value) => value ? "true" : "false";

      public static double ReadDouble(string text, double fallback, string what)
      {
         if (string.IsNullOrWhiteSpace(text)) return fallback;
         // Float style has no thousands separator, so invariant parsing rejects "0,85". That text
         // is then read in the current culture, where a comma-decimal culture gives 0.85.
         if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var invariant)) return invariant;
         // Legacy files may hold culture-formatted numbers like "0,85".
         if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var localized)) return localized;
         Warn(what, text, fallback.ToString(CultureInfo.InvariantCulture));
         return fallback;
      }

      public static bool ReadBool(string text, bool fallback, string what)
      {
         if (string.IsNullOrWhiteSpace(text)) return fallback;
         if (bool.TryParse(text, out var value)) return value;
         Warn(what, text, fallback.ToString());
         return fallback;
      }

      public static TEnum ReadEnum<TEnum>(string text, TEnum fallback, string what) where TEnum : struct
      {
         if (string.IsNullOrWhiteSpace(text)) return fallback;
         // Numeric text also parses, but IsDefined rejects numbers with no named member, such as
         // "42". Names are matched case-sensitively.
         if (Enum.TryParse<TEnum>(text, out var value) && Enum.IsDefined(typeof(TEnum), value)) return value;
         Warn(what, text, fallback.ToString());
         return fallback;
      }

      public static Version? ReadVersion(string text, Version? fallback, string what)
      {
         if (string.IsNullOrWhiteSpace(text)) return fallback;
         if (Version.TryParse(text, out var value)) return value;
         Warn(what, text, fallback?.ToString() ?? "(none)");
         return fallback;
      }

      private static void Warn(string what, string text, string fallback)
      {
         // When Log.Current is null the warning is dropped, and the fallback is still returned.
         Log.Current?.Warning($"Invalid value for {what}: '{text}'; using '{fallback}'.");
      }
   }
}
