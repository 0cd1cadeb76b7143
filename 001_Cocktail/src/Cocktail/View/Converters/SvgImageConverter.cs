/*
 * Loads an SVG file as a DrawingImage for binding. A FilePath supplies its full path. A rooted
 * string is used as it is, and any other string is appended directly to the session root path, so
 * that root must end in a separator. Missing files return null, and parse failures are logged and
 * return null.
 */
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using System;
using System.IO;
using System.Windows.Media;

namespace App.Views
{
    public sealed class SvgImageConverter : ValueConverterBase
    {
        public SvgImageConverter() { }
        

        protected override object? ConvertValue(object? value, Type targetType)
        {
            string? fullPath = null;
            if (value is Cocktail.Model.FilePath filePath)
            {
                fullPath = filePath.FullPath;
            }
            else if (value is string rel)
            {
                if (Path.IsPathRooted(rel)) fullPath = rel;
                else fullPath = AppSession.Instance.RootPath + rel;
            }

            // An empty path or a file that does not exist yields null without logging.
            if (string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath)) return null;

            try
            {
                // TextAsGeometry false keeps SVG text as text instead of converting it to
                // outlines.
                var drawingGroup = new FileSvgReader(new WpfDrawingSettings { IncludeRuntime = true, TextAsGeometry=false }, false).Read(fullPath);

                if (drawingGroup != null)
                {
                    var image = new DrawingImage(drawingGroup);
                    return image;
                }
            }
            catch (Exception)
            {
                AppSession.Instance.Log.Error(ResourceStrings.Lookup(66522430) + fullPath);
            }

            return null;
        }
    }
}
