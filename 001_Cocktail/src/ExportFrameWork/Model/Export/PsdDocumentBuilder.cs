using Velmetix.Core;
using ImageMagick;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Decides how a finished 8-bit (Q8) image is written as a PSD file.
    /// </summary>
    public static class PsdDocumentBuilder
    {
        /// <summary>
        /// Writes the image as a single-layer PSD and disposes it.
        /// </summary>
        public static void WriteFlat(IMagickImage<byte> image, string filename)
        {
            image.Write(filename, MagickFormat.Psd);
            image.Dispose();
        }

        /// <summary>
        /// Assembles a multi-layer PSD: the composite takes position 0, and
        /// each entry is appended with its own label.
        /// </summary>
        public static void WriteLayered(
            IMagickImage<byte> composite,
            IList<(string Label, IMagickImage<byte> Layer)> layers,
            string filename)
        {
            // With zero or one layer, a layered file would add nothing beyond the composite. The
            // layers are disposed and a flat file is written instead. Either way this method takes
            // ownership of every image passed in.
            if (layers.Count <= 1)
            {
                foreach (var (_, layer) in layers) layer.Dispose();
                WriteFlat(composite, filename);
                return;
            }

            // Disposing the collection also disposes the composite and every layer added to it.
            using var collection = new MagickImageCollection();
            collection.Add(composite);

            // The composite stays at position 0 and the layers follow in list order.
            foreach (var (label, layer) in layers)
            {
                // The label becomes the layer name in the written PSD.
                layer.Label = label;
                collection.Add(layer);
            }

            collection.Write(filename, MagickFormat.Psd);
        }
    }
}
