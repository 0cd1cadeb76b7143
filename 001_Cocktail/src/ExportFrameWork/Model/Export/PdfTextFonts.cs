/*
 * Stores font bytes keyed by family plus bold and italic flags and hands them to PdfSharp through
 * a resolver that is set once in its global font settings. Callers register bytes, then call
 * EnsureResolver before drawing PDF text. PdfSharp asks the resolver for a face name, which is the
 * key string, and then fetches that face's bytes. One lock guards both the dictionary and the
 * install flag.
 */
using System;
using System.Collections.Generic;
using PdfFontResolveInfo = PdfSharp.Fonts.FontResolverInfo;
using PdfIFontResolver = PdfSharp.Fonts.IFontResolver;
using PdfFontResolveMarker = PdfSharp.Fonts.IFontResolverMarker;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Central home for registered font bytes plus the font resolver
    /// registration used by PDF text rendering.
    /// </summary>
    public static class PdfTextFonts
    {
        private static bool resolverInstalled;

        private static readonly Dictionary<string, byte[]> fonts = new Dictionary<string, byte[]>();
        private static readonly object lockObj = new object();

        /// <summary>
        /// Installs the custom font resolver so PDF text can resolve the
        /// registered font bytes.
        /// </summary>
        public static void EnsureResolver()
        {
            if (resolverInstalled) return;
            lock (lockObj)
            {
                // Rechecked under the lock so that two threads which both passed the first check
                // install only one resolver.
                if (resolverInstalled) return;
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new Resolver();
                resolverInstalled = true;
            }
        }

        public static void Register(string family, bool bold, bool italic, byte[] fontBytes)
        {
            lock (lockObj) { fonts[Key(family, bold, italic)] = fontBytes; }
        }

        public static bool IsRegistered(string family, bool bold, bool italic)
        {
            lock (lockObj) { return fonts.ContainsKey(Key(family, bold, italic)); }
        }

        /// <summary>
        /// Example: "Arial" with bold and italic gives "Arial-Bold-Italic", and regular gives
        /// "Arial"; this string is also the face name GetFont later receives.
        /// </summary>
        internal static string Key(string family, bool bold, bool italic) =>
            family + (bold ? "-Bold" : string.Empty) + (italic ? "-Italic" : string.Empty);

        private sealed class Resolver : PdfIFontResolver, PdfFontResolveMarker
        {
            public PdfFontResolveInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                string exact = Key(familyName, isBold, isItalic);
                lock (lockObj)
                {
                    if (fonts.ContainsKey(exact))
                        return new PdfFontResolveInfo(exact);
                    // When the requested style was not registered, the regular face of the family
                    // is used; if that is missing too, the exact key is returned anyway and
                    // GetFont throws for it.
                    string regular = Key(familyName, false, false);
                    if (fonts.ContainsKey(regular))
                        return new PdfFontResolveInfo(regular);
                }
                return new PdfFontResolveInfo(exact);
            }

            public byte[] GetFont(string faceName)
            {
                lock (lockObj)
                {
                    if (fonts.TryGetValue(faceName, out byte[] bytes)) return bytes;
                }
                throw new InvalidOperationException(
                    "System font bytes were not registered (TextTypeProfile missing?): " + faceName);
            }
        }
    }
}
