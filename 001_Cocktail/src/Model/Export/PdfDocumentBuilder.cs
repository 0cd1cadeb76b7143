/*
 * Builds a multi-page PDF with PdfSharp in which each card becomes one page made of images, vector
 * paths, text runs and nested transparency groups. Callers construct the builder, call AddCard
 * once per card, then Save, and finally Dispose. Layers are either drawn through PdfSharp's
 * XGraphics or written as raw content-stream operators. Resources get unique names from a shared
 * sequence counter. Optional-content groups, PDF/X-4 boxes, an ICC output intent and XMP metadata
 * are added when the constructor flags ask for them, and the document-level parts are written only
 * during Save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Cocktail.Model.Export;

public sealed class PdfDocumentBuilder : IDisposable
{
    /// <summary>
    /// Reflection handle on XForm's "PdfForm" property, public or not, which GetInternalForm reads
    /// to reach the PdfFormXObject behind an XForm so it can be referenced from a hand-built
    /// resource dictionary.
    /// </summary>
    private static readonly PropertyInfo FormResourceInfo =
        typeof(XForm).GetProperty("PdfForm", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;

    /// <summary>
    /// When true, identical image and alpha data is embedded once and shared through _rgbCache and
    /// _grayCache.
    /// </summary>
    private readonly bool _deduplicate;
    /// <summary>
    /// Selects DeviceCMYK as the blending space of transparency groups and enables the ICC output
    /// intent.
    /// </summary>
    private readonly bool _cmyk;
    /// <summary>
    /// Raw ICC profile bytes, embedded only when _cmyk is set and the array is non-empty.
    /// </summary>
    private readonly byte[]? _iccProfile;
    /// <summary>
    /// Requests TrimBox/BleedBox entries and PDF/X-4 metadata; the metadata also needs _cmyk and a
    /// profile.
    /// </summary>
    private readonly bool _pdfX4;

    private readonly PdfDocument _document = new();
    /// <summary>
    /// Every OCG created across all cards, written as /OCGs during Save when it is non-empty.
    /// </summary>
    private readonly PdfArray _ocgArr;
    /// <summary>
    /// Root of the layer-panel tree written as /D /Order; folder arrays from AppendOcgPath nest
    /// inside it.
    /// </summary>
    private readonly PdfArray _ocgOrderArr;
    /// <summary>
    /// OCGs listed as initially visible; every created OCG is added, so all layers start switched
    /// on.
    /// </summary>
    private readonly PdfArray _ocgOnArr;

    /// <summary>
    /// Keyed by content hash plus image parameters; the stored bytes let a hit be confirmed byte
    /// for byte.
    /// </summary>
    private readonly Dictionary<string, (PdfReference Ref, byte[] Data)> _rgbCache = new();
    private readonly Dictionary<string, (PdfReference Ref, byte[] Data)> _grayCache = new();

    /// <summary>
    /// Shared counter for resource names (/L, /F, /GS, /T, /OC plus number); it rises once per
    /// drawn item, so names stay unique across pages and nested groups.
    /// </summary>
    private int _seq;
    /// <summary>
    /// Separate counter for /Sh shading names, raised once per gradient path.
    /// </summary>
    private int _gradSeq;

    public PdfDocumentBuilder(bool deduplicate = true, bool cmyk = false, byte[]? iccProfile = null, bool pdfX4 = false)
    {
        _deduplicate = deduplicate;
        _cmyk = cmyk;
        _iccProfile = iccProfile;
        _pdfX4 = pdfX4;

        _document.Info.Creator = CreatorString();

        // Makes PdfSharp emit CMYK for the XColor values used by its XGraphics drawing.
        if (cmyk)
            _document.Options.ColorMode = PdfColorMode.Cmyk;

        _ocgArr = new PdfArray(_document);
        _ocgOrderArr = new PdfArray(_document);
        _ocgOnArr = new PdfArray(_document);
    }

    /// <summary>
    /// Base type for what a card is made of; only nested subclasses can derive because the
    /// constructor is protected.
    /// </summary>
    public abstract class CardItem
    {
        protected CardItem() { }
    }

    /// <summary>
    /// One layer: TextRuns take precedence, then VectorPaths, and only when both are null are
    /// ImageBytes embedded as an image, which then must be non-null.
    /// </summary>
    public sealed class LayerInput : CardItem
    {
        public string? Name;
        public IReadOnlyList<string>? FolderPath;
        public byte[]? ImageBytes;
        /// <summary>
        /// Used only for lossless (Flate) images; JPEG data is always written with 8 bits per
        /// component.
        /// </summary>
        public int BitsPerComponent = 8;
        public bool IsCmyk;
        /// <summary>
        /// True means ImageBytes hold raw samples that get Flate-compressed; false means they are
        /// JPEG data passed through unchanged.
        /// </summary>
        public bool Lossless;
        /// <summary>
        /// Optional 8-bit gray alpha of the same pixel size, attached to the image as its /SMask.
        /// </summary>
        public byte[]? AlphaGray;
        public int PixelWidth;
        public int PixelHeight;
        public IReadOnlyList<TextRun>? TextRuns;
        public IReadOnlyList<VectorPath>? VectorPaths;
    }

    /// <summary>
    /// Children are rendered into a single transparency-group form, and Mask is then applied to
    /// that form as a whole.
    /// </summary>
    public sealed class CompositingGroup : CardItem
    {
        public IReadOnlyList<CardItem>? Children;
        public SoftMask? Mask;
    }

    /// <summary>
    /// With LuminosityGray set, the gray image becomes a luminosity mask; otherwise ConstantAlpha,
    /// clamped to 0..1, is used as fill and stroke opacity.
    /// </summary>
    public sealed class SoftMask
    {
        public byte[]? LuminosityGray;
        public int PixelWidth;
        public int PixelHeight;
        public double ConstantAlpha = 1.0;
    }

    /// <summary>
    /// Radial gradients use FocalX/FocalY in a unit space mapped by Cm; linear ones use X0/Y0 to
    /// X1/Y1 in page points with y measured from the top.
    /// </summary>
    public sealed class GradientFill
    {
        public bool Radial;
        public bool IsCmyk;
        public bool ExtendStart;
        public bool ExtendEnd;
        public IReadOnlyList<GradientColorStop>? Stops;
        public double X0, Y0, X1, Y1;
        public double[]? Cm;
        public double FocalX, FocalY;
    }

    /// <summary>
    /// C, M, Y and K are used when the gradient is CMYK, otherwise R, G and B divided by 255.
    /// </summary>
    public struct GradientColorStop
    {
        public double Offset;
        public double C, M, Y, K;
        public byte R, G, B;
    }

    /// <summary>
    /// The start point is the first current point; a sub-path with no segments is skipped entirely.
    /// </summary>
    public sealed class SubPath
    {
        public double StartX;
        public double StartY;
        public IReadOnlyList<Seg>? Segs;
        public bool Closed;
    }

    /// <summary>
    /// Glyphs share BaselineYPt and each is placed at its own XPt, in XGraphics coordinates with
    /// the origin at the top left.
    /// </summary>
    public sealed class TextRun
    {
        public IReadOnlyList<Glyph>? Glyphs;
        public double BaselineYPt;
        public double SizePt;
        public string? FontFamily;
        public bool Bold;
        public bool Italic;
        public bool IsCmyk;
        public double C, M, Y, K;
        public byte R, G, B;
        public bool HasClip;
        public double ClipXPt;
        public double ClipYPt;
        public double ClipWPt;
        public double ClipHPt;
    }

    /// <summary>
    /// Coordinates use a top-left origin; the raw-operator route flips y against the page height,
    /// and a Gradient replaces the solid fill there.
    /// </summary>
    public sealed class VectorPath
    {
        public IReadOnlyList<SubPath>? SubPaths;
        public bool EvenOdd;
        public bool HasFill;
        public bool FillIsCmyk;
        public double FC, FM, FY, FK;
        public byte FR, FG, FB;
        public bool HasStroke;
        public bool StrokeIsCmyk;
        public double SC, SM, SY, SK;
        public byte SR, SG, SB;
        public double StrokeWidthPt;
        public GradientFill? Gradient;
        public bool HasClip;
        public double ClipXPt;
        public double ClipYPt;
        public double ClipWPt;
        public double ClipHPt;
    }

    public struct Glyph
    {
        public string? Text;
        public double XPt;
    }

    /// <summary>
    /// A line segment uses only EX/EY; a Bezier also uses both control points, and each segment
    /// starts at the previous end point.
    /// </summary>
    public struct Seg
    {
        public bool IsBezier;
        public double C1X, C1Y;
        public double C2X, C2Y;
        public double EX, EY;
    }

    /// <summary>
    /// Adds one page and draws the card items in list order, so later items paint over earlier
    /// ones.
    /// </summary>
    public void AddCard(double widthPt, double heightPt, IReadOnlyList<CardItem> layers, bool useOcgLayers,
        double bleedPt = 0)
    {
        var page = _document.AddPage();
        page.Width = XUnit.FromPoint(widthPt);
        page.Height = XUnit.FromPoint(heightPt);
        // For PDF/X-4 the trim box is inset by the bleed. For a 180 x 252 pt page with 9 pt bleed,
        // TrimBox is 9 9 171 243 and BleedBox is the whole page. A bleed that leaves no positive
        // trim area falls back to a full-page TrimBox with no BleedBox.
        if (_pdfX4)
        {
            if (bleedPt > 0 && widthPt - 2 * bleedPt > 0 && heightPt - 2 * bleedPt > 0)
            {
                page.Elements["/TrimBox"] = new PdfRectangle(new XPoint(bleedPt, bleedPt),
                    new XPoint(widthPt - bleedPt, heightPt - bleedPt));
                page.Elements["/BleedBox"] = new PdfRectangle(new XPoint(0, 0), new XPoint(widthPt, heightPt));
            }
            else
            {
                page.Elements["/TrimBox"] = new PdfRectangle(new XPoint(0, 0), new XPoint(widthPt, heightPt));
            }
        }

        var resources = GetOrCreateDictionary(page, "/Resources");
        var xobjects = GetOrCreateDictionary(resources, "/XObject");
        var ocProperties = useOcgLayers ? GetOrCreateDictionary(resources, "/Properties") : null;
        // Folder arrays for the layer tree are cached per card, so same-named folders on different
        // cards stay separate entries in /Order.
        var ocgCache = new Dictionary<string, PdfArray>();
        // PDF images fill a unit square, so this matrix stretches one over the whole page, for
        // example "180 0 0 252 0 0 cm" for a 180 x 252 pt card.
        string base0 = PdfNum(widthPt) + " 0 0 " + PdfNum(heightPt) + " 0 0 cm\n";

        foreach (var item in layers)
        {
            // CardItem subclasses other than these two are skipped without output.
            switch (item)
            {
                case CompositingGroup group:
                    DrawCompositingGroup(group, page, resources, xobjects, ocProperties, useOcgLayers, widthPt,
                        heightPt,
                        base0, ocgCache);
                    break;
                case LayerInput legacy:
                    DrawLayer(legacy, page, resources, xobjects, ocProperties, useOcgLayers, base0, heightPt, ocgCache);
                    break;
            }
        }
    }

    /// <summary>Legacy-Pfad: ein einfacher Layer mit null/1 eingebettetem Image.</summary>
    private void DrawLayer(LayerInput input, PdfPage page, PdfDictionary resources, PdfDictionary xobjects,
        PdfDictionary? ocProperties, bool useOcgLayers, string base0, double pageHeightPt,
        Dictionary<string, PdfArray> ocgCache)
    {
        // Each layer gets its own new OCG, registered globally as visible and placed in the folder
        // tree; the page refers to it through an /OCn property name.
        string? ocgKey = null;
        if (useOcgLayers)
        {
            var ocg = CreateOcg(input.Name ?? "(unnamed)");
            _ocgArr.Elements.Add(ocg.Reference);
            _ocgOnArr.Elements.Add(ocg.Reference);

            AppendOcgPath(input.FolderPath, ocg.Reference, ocgCache);

            ocgKey = "/OC" + _seq;
            ocProperties!.Elements[ocgKey] = ocg.Reference;
        }

        if (input.TextRuns is not null)
        {
            // The BDC marker is appended as its own content stream before XGraphics opens its
            // stream, and EMC after it is disposed, so PdfSharp's drawing falls inside the marked
            // section.
            if (ocgKey is not null) AppendContent(page, "/OC " + ocgKey + " BDC\n");
            using (var gfx = XGraphics.FromPdfPage(page))
                foreach (var t in input.TextRuns)
                    DrawTextRunVector(gfx, t);
            if (ocgKey is not null) AppendContent(page, "EMC\n");
        }
        else if (input.VectorPaths is not null)
        {
            if (ocgKey is not null) AppendContent(page, "/OC " + ocgKey + " BDC\n");
            // A single gradient anywhere in the layer sends every path of that layer through raw
            // operators, keeping them in one stream in list order.
            bool hasGradient = false;
            foreach (var vp in input.VectorPaths)
                if (vp.Gradient is not null)
                {
                    hasGradient = true;
                    break;
                }

            if (!hasGradient)
            {
                using (var gfx = XGraphics.FromPdfPage(page))
                    foreach (var vp in input.VectorPaths)
                        DrawVectorPath(gfx, vp);
            }
            else
            {
                // The raw route registers /Shading entries directly in the page resources, which
                // the XGraphics route cannot express.
                var sb = new StringBuilder();
                foreach (var vp in input.VectorPaths)
                    AppendVectorPath(sb, vp, pageHeightPt, resources);
                AppendContent(page, sb.ToString());
            }

            if (ocgKey is not null) AppendContent(page, "EMC\n");
        }
        else
        {
            // Image names reuse the shared counter; with deduplication several names may point to
            // the same image object.
            string imageName = "/L" + _seq;
            xobjects.Elements[imageName] = GetOrCreateImage(input);
            string content = ocgKey is null
                ? "q " + base0 + " " + imageName + " Do Q\n"
                : "/OC " + ocgKey + " BDC\nq " + base0 + " " + imageName + " Do Q\nEMC\n";
            AppendContent(page, content);
        }

        // Raised even for text and vector layers, so the /OC key and the image name of one layer
        // always share a number.
        _seq++;
    }

    /// <summary>
    /// Verschachteltes Compositing: Gruppen-Form (Inhalt als Form-XObject) + Soft-Mask-ExtGState
    /// (Luminosity-Maske oder konstante Deckkraft), die per "q /GS gs /F Do Q" angewendet wird.
    /// </summary>
    private void DrawCompositingGroup(CompositingGroup group, PdfPage page, PdfDictionary resources,
        PdfDictionary xobjects, PdfDictionary? ocProperties, bool useOcgLayers,
        double cardWidthPt, double cardHeightPt, string base0, Dictionary<string, PdfArray> ocgCache)
    {
        // Building the group first lets nested groups consume lower counter values, so the names
        // taken here cannot clash with theirs.
        var (formRef, maskRef) = BuildCompositingGroup(group, page, useOcgLayers, cardWidthPt, cardHeightPt,
            base0, ocgCache);
        string formName = "/F" + _seq;
        string gsName = "/GS" + _seq;
        GetOrCreateDictionary(resources, "/ExtGState").Elements[gsName] = maskRef;
        xobjects.Elements[formName] = formRef;
        // Setting the ExtGState applies the mask or opacity to the form as one unit, and q/Q keeps
        // it from leaking to later items.
        AppendContent(page, "q " + gsName + " gs" + formName + " Do Q\n");
        _seq++;
    }

    private (PdfReference FormRef, PdfReference MaskRef) BuildCompositingGroup(CompositingGroup group, PdfPage page,
        bool useOcgLayers, double widthPt, double heightPt, string base0, Dictionary<string, PdfArray> ocgCache)
    {
        // The group has its own resource dictionary, so children's names live inside the form and
        // not in the page resources.
        var groupResources = new PdfDictionary(_document);
        var groupXObjects = GetOrCreateDictionary(groupResources, "/XObject");
        var groupOcProps = useOcgLayers ? GetOrCreateDictionary(groupResources, "/Properties") : null;

        var sb = new StringBuilder();
        foreach (var child in group.Children ?? Array.Empty<CardItem>())
            EmitCompositingChild(child, sb, page, groupResources, groupXObjects, groupOcProps, useOcgLayers,
                widthPt, heightPt, base0, ocgCache);

        // The group's colour space follows the document mode, so blending happens in CMYK or RGB
        // to match the output.
        var groupForm = BuildFormXObject(sb.ToString(), widthPt, heightPt, groupResources,
            _cmyk ? "/DeviceCMYK" : "/DeviceRGB");
        // A mask dictionary is always built; without a SoftMask it sets an opacity of 1.
        var maskRef = BuildMask(group.Mask, widthPt, heightPt, base0);
        return (groupForm.Reference, maskRef.Reference);
    }

    /// <summary>
    /// Schreibt ein Kind einer Gruppe (Layer oder verschachtelte Gruppe) in den Inhaltsstrom der Gruppen-Form.
    /// </summary>
    private void EmitCompositingChild(CardItem child, StringBuilder sb, PdfPage page, PdfDictionary resources,
        PdfDictionary xobjects, PdfDictionary? ocProperties, bool useOcgLayers,
        double widthPt, double heightPt, string base0, Dictionary<string, PdfArray> ocgCache)
    {
        // A nested group is built recursively and placed into this group's stream just as
        // DrawCompositingGroup places a top-level group onto the page.
        if (child is CompositingGroup inner)
        {
            var (innerFormRef, innerMaskRef) = BuildCompositingGroup(inner, page, useOcgLayers, widthPt,
                heightPt, base0, ocgCache);
            string innerFormName = "/F" + _seq;
            string innerGsName = "/GS" + _seq;
            GetOrCreateDictionary(resources, "/ExtGState").Elements[innerGsName] = innerMaskRef;
            xobjects.Elements[innerFormName] = innerFormRef;
            sb.Append("q ").Append(innerGsName).Append(" gs").Append(innerFormName).Append(" Do Q\n");
            _seq++;
            return;
        }

        // Any child that is neither a group nor a LayerInput makes this cast throw
        // InvalidCastException.
        var input = (LayerInput)child;
        string? ocgKey = null;
        if (useOcgLayers)
        {
            var ocg = CreateOcg(input.Name ?? "(unnamed)");
            _ocgArr.Elements.Add(ocg.Reference);
            _ocgOnArr.Elements.Add(ocg.Reference);
            AppendOcgPath(input.FolderPath, ocg.Reference, ocgCache);
            ocgKey = "/OC" + _seq;
            ocProperties!.Elements[ocgKey] = ocg.Reference;
        }

        // Inside a group the OC markers go straight into the form's stream, since no page content
        // is involved.
        if (ocgKey is not null) sb.Append("/OC ").Append(ocgKey).Append(" BDC\n");

        if (input.TextRuns is not null)
        {
            // Text needs XGraphics, which cannot write into a plain string, so the runs are drawn
            // into a page-sized XForm that is then invoked by name.
            var layerForm = new XForm(_document, XUnit.FromPoint(widthPt), XUnit.FromPoint(heightPt));
            using (var gfx = XGraphics.FromForm(layerForm))
                foreach (var t in input.TextRuns)
                    DrawTextRunVector(gfx, t);
            string formName = "/T" + _seq;
            xobjects.Elements[formName] = GetInternalForm(layerForm).Reference;
            sb.Append("q ").Append(formName).Append(" Do Q\n");
        }
        else if (input.VectorPaths is not null)
        {
            // Here vector paths always take the raw-operator route, gradient or not, and any
            // shadings land in the group's resources.
            foreach (var vp in input.VectorPaths)
                AppendVectorPath(sb, vp, heightPt, resources);
        }
        else
        {
            // Image placement mirrors DrawLayer and uses the same unit-square scale in base0.
            string imageName = "/L" + _seq;
            xobjects.Elements[imageName] = GetOrCreateImage(input);
            sb.Append("q ").Append(base0).Append(' ').Append(imageName).Append(" Do Q\n");
        }

        if (ocgKey is not null) sb.Append("EMC\n");
        _seq++;
    }

    private static PdfFormXObject GetInternalForm(XForm form)
    {
        // Reads the non-public PdfForm property through reflection; if no form comes back it
        // throws instead of returning null.
        return FormResourceInfo?.GetValue(form) as PdfFormXObject
               ?? throw new InvalidOperationException("Kein Zugriff auf die PdfSharp-Form-Ressource.");
    }

    /// <summary>
    /// Builds an isolated, non-knockout transparency group form covering 0,0 to width,height that
    /// uses the given resources and writes content as ASCII.
    /// </summary>
    private PdfDictionary BuildFormXObject(string content, double width, double height, PdfDictionary resources,
        string colorSpaceName)
    {
        var f = new PdfDictionary(_document);
        f.Elements["/Type"] = new PdfName("/XObject");
        f.Elements["/Subtype"] = new PdfName("/Form");
        f.Elements["/FormType"] = new PdfInteger(1);
        var bbox = new PdfArray(_document);
        foreach (double v in new[] { 0, 0, width, height}) bbox.Elements.Add(new PdfReal(v));
        f.Elements["/BBox"] = bbox;
        var group = new PdfDictionary(_document);
        group.Elements["/Type"] = new PdfName("/Group");
        group.Elements["/S"] = new PdfName("/Transparency");
        // Isolated means the group is composited against a transparent backdrop, which a soft mask
        // needs to act on the group alone.
        group.Elements["/I"] = new PdfBoolean(true);
        group.Elements["/K"] = new PdfBoolean(false);
        group.Elements["/CS"] = new PdfName(colorSpaceName);
        f.Elements["/Group"] = group;
        f.Elements["/Resources"] = resources;
        f.CreateStream(Encoding.ASCII.GetBytes(content));
        // Registering the dictionary as an indirect object is what gives it a Reference that other
        // dictionaries can point to.
        _document.Internals.AddObject(f);
        return f;
    }

    /// <summary>
    /// Returns an ExtGState holding either a constant opacity or a luminosity soft mask.
    /// </summary>
    private PdfDictionary BuildMask(SoftMask? mask, double widthPt, double heightPt, string base0)
    {
        var gs = new PdfDictionary(_document);
        gs.Elements["/Type"] = new PdfName("/ExtGState");
        if (mask is null || mask.LuminosityGray is null)
        {
            // A null mask gives full opacity; otherwise the alpha is clamped, so 1.4 becomes 1 and
            // -0.2 becomes 0.
            double alpha = mask is null ? 1.0 : Math.Clamp(mask.ConstantAlpha, 0.0, 1.0);
            gs.Elements["/ca"] = new PdfReal(alpha);
            gs.Elements["/CA"] = new PdfReal(alpha);
        }
        else
        {
            // The mask image is created directly and not through the gray cache, so each mask
            // embeds its own image.
            var maskImage = CreateGrayscaleImage(mask.LuminosityGray, mask.PixelWidth, mask.PixelHeight);
            var maskResources = new PdfDictionary(_document);
            var imgX = GetOrCreateDictionary(maskResources, "/XObject");
            imgX.Elements["/Im0"] = maskImage.Reference;
            // The mask form draws the gray image over the whole card in a DeviceGray group, so
            // white areas keep the group and black areas hide it.
            var maskForm = BuildFormXObject("q " + base0 + " /Im0 Do Q\n", widthPt, heightPt, maskResources,
                "/DeviceGray");

            var sMask = new PdfDictionary(_document);
            sMask.Elements["/Type"] = new PdfName("/Mask");
            sMask.Elements["/S"] = new PdfName("/Luminosity");
            sMask.Elements["/G"] = maskForm.Reference;
            gs.Elements["/SMask"] = sMask;
        }

        _document.Internals.AddObject(gs);
        return gs;
    }

    /// <summary>
    /// Each call appends a new content stream to the page, and the page draws its streams in the
    /// order they were added.
    /// </summary>
    private static void AppendContent(PdfPage page, string content)
    {
        var c = page.Contents.AppendContent();
        // The trailing space keeps the last token of this stream from running into the first token
        // of the next one when the streams are joined.
        c.CreateStream(Encoding.ASCII.GetBytes(content + " "));
    }

    private static void DrawTextRunVector(XGraphics gfx, TextRun r)
    {
        // Set up the font resolver before the first XFont is created.
        PdfTextFonts.EnsureResolver();
        // Combines bold and italic into one flag value; with neither set the style is 0, which is
        // regular.
        var style = (XFontStyleEx)((r.Bold ? XFontStyleEx.Bold : 0) | (r.Italic ? XFontStyleEx.Italic : 0));
        var font = new XFont(r.FontFamily, r.SizePt, style);
        var brush = r.IsCmyk
            ? (XBrush)new XSolidBrush(XColor.FromCmyk(r.C, r.M, r.Y, r.K))
            : new XSolidBrush(XColor.FromArgb(r.R, r.G, r.B));
        // The clip is saved and restored around the run only, so it does not affect later drawing
        // on the same XGraphics.
        XGraphicsState? state = null;
        if (r.HasClip)
        {
            state = gfx.Save();
            gfx.IntersectClip(new XRect(r.ClipXPt, r.ClipYPt, r.ClipWPt, r.ClipHPt));
        }

        // Glyphs must be non-null; each entry is drawn at its own x with its baseline on
        // BaselineYPt.
        foreach (var g in r.Glyphs!)
            gfx.DrawString(g.Text, font, brush, new XPoint(g.XPt, r.BaselineYPt), XStringFormats.BaseLineLeft);
        if (state is not null) gfx.Restore(state);
    }

    /// <summary>
    /// Draws a path through XGraphics in top-left coordinates, with fill, stroke, both or neither,
    /// under an optional rectangular clip.
    /// </summary>
    private static void DrawVectorPath(XGraphics gfx, VectorPath v)
    {
        if (v.SubPaths is null || v.SubPaths.Count == 0) return;
        // EvenOdd maps to Alternate fill mode; otherwise non-zero Winding is used.
        var path = new XGraphicsPath { FillMode = v.EvenOdd ? XFillMode.Alternate : XFillMode.Winding };
        foreach (var sp in v.SubPaths)
        {
            if (sp.Segs is null || sp.Segs.Count == 0) continue;
            double cx = sp.StartX, cy = sp.StartY;
            path.StartFigure();
            foreach (var seg in sp.Segs)
            {
                if (seg.IsBezier)
                    path.AddBezier(new XPoint(cx, cy), new XPoint(seg.C1X, seg.C1Y), new XPoint(seg.C2X, seg.C2Y),
                        new XPoint(seg.EX, seg.EY));
                else
                    path.AddLine(new XPoint(cx, cy), new XPoint(seg.EX, seg.EY));
                // The end point becomes the start of the next segment, because every Seg carries
                // only its target.
                cx = seg.EX;
                cy = seg.EY;
            }

            // Only sub-paths marked Closed get a closing segment back to the start point.
            if (sp.Closed) path.CloseFigure();
        }

        XGraphicsState? state = null;
        if (v.HasClip)
        {
            state = gfx.Save();
            gfx.IntersectClip(new XRect(v.ClipXPt, v.ClipYPt, v.ClipWPt, v.ClipHPt));
        }

        // A stroke needs a positive width, so a zero or negative StrokeWidthPt draws no outline
        // even when HasStroke is set.
        XBrush? fillBrush = null;
        if (v.HasFill)
            fillBrush = new XSolidBrush(v.FillIsCmyk
                ? XColor.FromCmyk(v.FC, v.FM, v.FY, v.FK)
                : XColor.FromArgb(v.FR, v.FG, v.FB));
        XPen? strokePen = null;
        if (v.HasStroke && v.StrokeWidthPt > 0)
            strokePen = new XPen(v.StrokeIsCmyk
                    ? XColor.FromCmyk(v.SC, v.SM, v.SY, v.SK)
                    : XColor.FromArgb(v.SR, v.SG, v.SB),
                v.StrokeWidthPt);
        // Fill and stroke are drawn in one call when both exist; when neither exists nothing is
        // drawn.
        if (fillBrush is not null && strokePen is not null)
            gfx.DrawPath(strokePen, fillBrush, path);
        else if (fillBrush is not null)
            gfx.DrawPath(fillBrush, path);
        else if (strokePen is not null)
            gfx.DrawPath(strokePen, path);
        if (state is not null) gfx.Restore(state);
    }

    /// <summary>
    /// Writes one path as raw content operators wrapped in q/Q, flipping y from top-down input to
    /// PDF's bottom-up space using pageHeightPt.
    /// </summary>
    private void AppendVectorPath(StringBuilder sb, VectorPath v, double pageHeightPt, PdfDictionary resources)
    {
        if (v.SubPaths is null || v.SubPaths.Count == 0) return;
        // The path geometry is built once and repeated for the clip, fill and stroke steps, since
        // each painting operator consumes the current path.
        string work = BuildPathOperators(v, pageHeightPt);
        // Skipped when every sub-path is empty, so no empty q/Q pair is written.
        if (work.Length == 0) return;

        sb.Append("q\n");
        if (v.HasClip)
        {
            // Converts the clip's top edge to a bottom edge: on a 300 pt page, ClipYPt 20 with
            // height 50 gives 230.
            double clipY = pageHeightPt - (v.ClipYPt + v.ClipHPt);
            sb.Append(PdfNum(v.ClipXPt)).Append(' ').Append(PdfNum(clipY)).Append(' ')
                .Append(PdfNum(v.ClipWPt)).Append(' ').Append(PdfNum(v.ClipHPt)).Append(" re W n\n");
        }

        if (v.Gradient is not null)
        {
            var g = v.Gradient;
            // Each gradient makes a new shading object; shadings are not shared between paths.
            var shading = g.Radial ? BuildShadingType3(g) : BuildShadingType2(g, pageHeightPt);
            string name = "/Sh" + _gradSeq++;
            GetOrCreateDictionary(resources, "/Shading").Elements[name] = shading.Reference;
            // The path is used only as a clip with "W n", and the shading then fills the clipped
            // area; the inner q/Q removes that clip before any stroke.
            sb.Append("q ").Append(work).Append(v.EvenOdd ? "W* n\n" : "W n\n");
            // The radial shading lives in a unit space; Cm maps it onto the page, with its y terms
            // negated and its y offset subtracted from the page height to match the flipped
            // coordinates.
            if (g.Radial && g.Cm is not null)
            {
                var cm = g.Cm;
                sb.Append(PdfNum(cm[0])).Append(' ').Append(PdfNum(-cm[1])).Append(' ')
                    .Append(PdfNum(cm[2])).Append(' ').Append(PdfNum(-cm[3])).Append(' ').Append(PdfNum(cm[4])).Append(' ')
                    .Append(PdfNum(pageHeightPt - cm[5]))
                    .Append(" cm\n");
            }

            sb.Append(name).Append(" sh\nQ\n");
        }
        else if (v.HasFill)
        {
            // The solid fill is used only without a gradient; RGB bytes become 0..1, so 255 gives
            // 1 and 128 gives 0.501961.
            sb.Append(v.FillIsCmyk
                ? $"{Fmt(v.FC)} {Fmt(v.FM)} {Fmt(v.FY)} {Fmt(v.FK)} k\n"
                : $"{Fmt(v.FR / 255.0)} {Fmt(v.FG / 255.0)} {Fmt(v.FB / 255.0)} rg\n");
            sb.Append(work).Append(v.EvenOdd ? "f*\n" : "f\n");
        }

        // The stroke is drawn after any fill or shading, so the outline stays on top.
        if (v.HasStroke && v.StrokeWidthPt > 0)
        {
            sb.Append(v.StrokeIsCmyk
                ? $"{Fmt(v.SC)} {Fmt(v.SM)} {Fmt(v.SY)} {Fmt(v.SK)} K\n"
                : $"{Fmt(v.SR / 255.0)} {Fmt(v.SG / 255.0)} {Fmt(v.SB / 255.0)} RG\n");
            sb.Append(PdfNum(v.StrokeWidthPt)).Append(" w\n").Append(work).Append("S\n");
        }

        sb.Append("Q\n");
    }

    /// <summary>
    /// Creates m, l, c and h operators with every y written as pageHeightPt minus the input y; on a
    /// 300 pt page a point at y 40 is written as 260.
    /// </summary>
    private static string BuildPathOperators(VectorPath v, double pageHeightPt)
    {
        var work = new StringBuilder();
        foreach (var sp in v.SubPaths!)
        {
            // Sub-paths without segments are left out, so no lone moveto is written.
            if (sp.Segs is null || sp.Segs.Count == 0) continue;
            work.Append(PdfNum(sp.StartX)).Append(' ').Append(PdfNum(pageHeightPt - sp.StartY)).Append(" m\n");
            foreach (var seg in sp.Segs)
            {
                if (seg.IsBezier)
                    work.Append(PdfNum(seg.C1X)).Append(' ').Append(PdfNum(pageHeightPt - seg.C1Y)).Append(' ')
                        .Append(PdfNum(seg.C2X)).Append(' ').Append(PdfNum(pageHeightPt - seg.C2Y)).Append(' ')
                        .Append(PdfNum(seg.EX)).Append(' ').Append(PdfNum(pageHeightPt - seg.EY)).Append(" c\n");
                else
                    work.Append(PdfNum(seg.EX)).Append(' ').Append(PdfNum(pageHeightPt - seg.EY)).Append(" l\n");
            }

            // h closes the sub-path only for Closed input; open sub-paths are stroked without the
            // closing segment.
            if (sp.Closed) work.Append("h\n");
        }

        return work.ToString();
    }

    /// <summary>
    /// Axial shading between two points in flipped page coordinates; Extend controls painting
    /// beyond each end.
    /// </summary>
    private PdfDictionary BuildShadingType2(GradientFill g, double pageHeightPt)
    {
        var d = new PdfDictionary(_document);
        d.Elements["/ShadingType"] = new PdfInteger(2);
        d.Elements["/ColorSpace"] = new PdfName(g.IsCmyk ? "/DeviceCMYK" : "/DeviceRGB");
        var coords = new PdfArray(_document);
        coords.Elements.Add(new PdfReal(g.X0));
        // Only y is flipped, as in BuildPathOperators, so the axis lines up with the clip path.
        coords.Elements.Add(new PdfReal(pageHeightPt - g.Y0));
        coords.Elements.Add(new PdfReal(g.X1));
        coords.Elements.Add(new PdfReal(pageHeightPt - g.Y1));
        d.Elements["/Coords"] = coords;
        d.Elements["/Function"] = BuildStitchedFunction(g.Stops!, g.IsCmyk).Reference;
        var extend = new PdfArray(_document);
        extend.Elements.Add(new PdfBoolean(g.ExtendStart));
        extend.Elements.Add(new PdfBoolean(g.ExtendEnd));
        d.Elements["/Extend"] = extend;
        _document.Internals.AddObject(d);
        return d;
    }

    /// <summary>
    /// Radial shading from a zero-radius circle at the focal point to the unit circle at the
    /// origin; where it lands on the page depends on the Cm matrix applied in AppendVectorPath.
    /// </summary>
    private PdfDictionary BuildShadingType3(GradientFill g)
    {
        var d = new PdfDictionary(_document);
        d.Elements["/ShadingType"] = new PdfInteger(3);
        d.Elements["/ColorSpace"] = new PdfName(g.IsCmyk ? "/DeviceCMYK" : "/DeviceRGB");
        var coords = new PdfArray(_document);
        coords.Elements.Add(new PdfReal(g.FocalX));
        coords.Elements.Add(new PdfReal(g.FocalY));
        coords.Elements.Add(new PdfReal(0));
        coords.Elements.Add(new PdfReal(0));
        coords.Elements.Add(new PdfReal(0));
        coords.Elements.Add(new PdfReal(1));
        d.Elements["/Coords"] = coords;
        d.Elements["/Function"] = BuildStitchedFunction(g.Stops!, g.IsCmyk).Reference;
        var extend = new PdfArray(_document);
        extend.Elements.Add(new PdfBoolean(g.ExtendStart));
        extend.Elements.Add(new PdfBoolean(g.ExtendEnd));
        d.Elements["/Extend"] = extend;
        _document.Internals.AddObject(d);
        return d;
    }

    /// <summary>
    /// Turns the stops into one function over 0..1. Stops at 0.2 red and 0.8 blue become red at 0,
    /// red at 0.2, blue at 0.8 and blue at 1: three Type 2 parts with bounds 0.2 and 0.8. An empty
    /// stop list throws at list[0].
    /// </summary>
    private PdfDictionary BuildStitchedFunction(IReadOnlyList<GradientColorStop> stops, bool isCmyk)
    {
        var list = new List<GradientColorStop>(stops);
        // The list is sorted before clamping, and clamping keeps the order, so offsets stay
        // non-decreasing afterwards.
        list.Sort((a, b) => a.Offset.CompareTo(b.Offset));
        for (int i = 0; i < list.Count; i++)
        {
            var s = list[i];
            s.Offset = Math.Clamp(s.Offset, 0.0, 1.0);
            list[i] = s;
        }

        // Repeating the first stop at 0 and the last at 1 makes the function cover the whole
        // domain with flat ends.
        if (list[0].Offset > 0)
        {
            var first = list[0];
            first.Offset = 0.0;
            list.Insert(0, first);
        }

        if (list[list.Count - 1].Offset < 1.0)
        {
            var last = list[list.Count - 1];
            last.Offset = 1.0;
            list.Add(last);
        }

        // A single interpolation needs no stitching; a lone stop at offset 0 ends up here as a
        // constant colour.
        if (list.Count == 2) return BuildFunction2(list[0], list[1], isCmyk);

        var f = new PdfDictionary(_document);
        f.Elements["/FunctionType"] = new PdfInteger(3);
        f.Elements["/Domain"] = BuildFuncType2Domain();
        var subs = new PdfArray(_document);
        var bounds = new PdfArray(_document);
        var encode = new PdfArray(_document);
        // Bounds must rise strictly and stay inside 0..1, so each one is at least 1e-6 past the
        // previous; equal offsets 0.5 and 0.5 become bounds 0.5 and 0.500001.
        double lastBound = 0;
        for (int i = 0; i < list.Count - 1; i++)
        {
            subs.Elements.Add(BuildFunction2(list[i], list[i + 1], isCmyk).Reference);
            // A stitching function with k parts takes k-1 bounds, so the first part adds none.
            if (i > 0)
            {
                var b = Math.Clamp(Math.Max(list[i].Offset, lastBound + 1e-6), 1e-6, 0.999999);
                bounds.Elements.Add(new PdfReal(b));
                lastBound = b;
            }

            // Each part is evaluated over its whole 0..1 domain within its own interval.
            encode.Elements.Add(new PdfReal(0));
            encode.Elements.Add(new PdfReal(1));
        }

        f.Elements["/Functions"] = subs;
        f.Elements["/Bounds"] = bounds;
        f.Elements["/Encode"] = encode;
        _document.Internals.AddObject(f);
        return f;
    }

    /// <summary>
    /// Linear interpolation (N = 1) from stop a's colour at 0 to stop b's colour at 1.
    /// </summary>
    private PdfDictionary BuildFunction2(GradientColorStop a, GradientColorStop b, bool isCmyk)
    {
        var d = new PdfDictionary(_document);
        d.Elements["/FunctionType"] = new PdfInteger(2);
        d.Elements["/Domain"] = BuildFuncType2Domain();
        d.Elements["/N"] = new PdfInteger(1);
        d.Elements["/C0"] = BuildColorComponents(a, isCmyk);
        d.Elements["/C1"] = BuildColorComponents(b, isCmyk);
        _document.Internals.AddObject(d);
        return d;
    }

    private PdfArray BuildColorComponents(GradientColorStop s, bool isCmyk)
    {
        var arr = new PdfArray(_document);
        if (isCmyk)
        {
            arr.Elements.Add(new PdfReal(s.C));
            arr.Elements.Add(new PdfReal(s.M));
            arr.Elements.Add(new PdfReal(s.Y));
            arr.Elements.Add(new PdfReal(s.K));
        }
        else
        {
            // RGB bytes are scaled to 0..1; CMYK components are written as given.
            arr.Elements.Add(new PdfReal(s.R / 255.0));
            arr.Elements.Add(new PdfReal(s.G / 255.0));
            arr.Elements.Add(new PdfReal(s.B / 255.0));
        }

        return arr;
    }

    private PdfArray BuildFuncType2Domain()
    {
        var arr = new PdfArray(_document);
        arr.Elements.Add(new PdfReal(0));
        arr.Elements.Add(new PdfReal(1));
        return arr;
    }

    /// <summary>
    /// Appends the OCG to the layer tree, creating one labelled array per folder level. Path
    /// ["Front", "Text"] uses keys "|Front" and "|Front|Text" and gives [ ("Front" [ ("Text" ocg)
    /// ]) ]. A null or empty path places the OCG at the root.
    /// </summary>
    private void AppendOcgPath(IReadOnlyList<string>? folderPath, PdfReference ocgRef,
        Dictionary<string, PdfArray> ocgCache)
    {
        var parent = _ocgOrderArr;
        if (folderPath is not null)
        {
            string prefixKey = string.Empty;
            foreach (string folder in folderPath)
            {
                // The key holds the whole path so far, so a folder of the same name under another
                // parent gets its own array.
                prefixKey += "|" + folder;
                if (!ocgCache.TryGetValue(prefixKey, out PdfArray? folderArr))
                {
                    folderArr = new PdfArray(_document);
                    folderArr.Elements.Add(new PdfString(folder));
                    ocgCache[prefixKey] = folderArr;
                    // A new folder array is attached to its parent once, when first seen; later
                    // layers reuse it through the cache.
                    parent.Elements.Add(folderArr);
                }

                parent = folderArr;
            }
        }

        parent.Elements.Add(ocgRef);
    }

    /// <summary>
    /// Returns the direct dictionary under key, creating and storing an empty one when absent, so
    /// callers can add entries without checking.
    /// </summary>
    private PdfDictionary GetOrCreateDictionary(PdfDictionary holder, string key)
    {
        var existing = holder.Elements.GetDictionary(key);
        if (existing is null)
        {
            existing = new PdfDictionary(_document);
            holder.Elements[key] = existing;
        }

        return existing;
    }

    /// <summary>
    /// Writes document-level parts and saves; it must come after all AddCard calls, since the OC
    /// properties take the arrays as they stand now.
    /// </summary>
    public void Save(string path)
    {
        // Without any OCG no /OCProperties entry is written, as happens when no card used OCG
        // layers.
        if (_ocgArr.Elements.Count > 0)
        {
            var d = new PdfDictionary(_document);
            d.Elements["/ON"] = _ocgOnArr;
            d.Elements["/Order"] = _ocgOrderArr;

            var ocProps = new PdfDictionary(_document);
            ocProps.Elements["/OCGs"] = _ocgArr;
            ocProps.Elements["/D"] = d;

            var root = _document.Internals.Catalog;
            root.Elements["/OCProperties"] = ocProps;
        }

        EmbedSourceIccProfile();

        // Metadata is added before saving because it takes the file name from the target path.
        EmbedXmpMetadata(path);
        _document.Save(path);
    }

    private void EmbedSourceIccProfile()
    {
        // The output intent is written only in CMYK mode with a non-empty profile; otherwise the
        // call does nothing.
        if (!_cmyk || _iccProfile is null || _iccProfile.Length == 0) return;
        var icc = new PdfDictionary(_document);
        // N = 4 declares a four-component profile, matching the CMYK-only condition above.
        icc.Elements["/N"] = new PdfInteger(4);
        icc.Elements["/Filter"] = new PdfName("/FlateDecode");
        // The profile is zlib-compressed to match the /FlateDecode filter declared on the stream.
        icc.CreateStream(DeflateCompress(_iccProfile));
        _document.Internals.AddObject(icc);

        var outputIntent = new PdfDictionary(_document);
        outputIntent.Elements["/Type"] = new PdfName("/OutputIntent");
        outputIntent.Elements["/S"] = new PdfName("/GTS_PDFX");
        outputIntent.Elements["/OutputConditionIdentifier"] = new PdfString("Custom");
        outputIntent.Elements["/Info"] = new PdfString("CMYK output profile");
        outputIntent.Elements["/DestOutputProfile"] = icc.Reference;
        _document.Internals.AddObject(outputIntent);

        var arr = new PdfArray(_document);
        arr.Elements.Add(outputIntent.Reference);
        _document.Internals.Catalog.Elements["/OutputIntents"] = arr;
    }

    /// <summary>
    /// Setzt die für PDF/X-4 nötigen Angaben (Version, /Trapped, Titel, /GTS_PDFXVersion, Datumsangaben)
    /// im Info-Dictionary.
    /// </summary>
    private void EmbedXmpMetadata(string path)
    {
        // Runs only when PDF/X-4, CMYK and a non-empty profile are all given, the same profile
        // condition as EmbedSourceIccProfile, so the metadata and the output intent appear
        // together.
        if (!_pdfX4 || !_cmyk || _iccProfile is null || _iccProfile.Length == 0) return;
        // 16 sets the file header to PDF 1.6.
        _document.Version = 16;

        ((PdfDictionary)_document.Info).Elements["/Trapped"] = new PdfName("/False");

        // The title comes from the file name without its extension, so "out/deck.pdf" gives
        // "deck"; a blank result falls back to "CocktailCards".
        string fileName = Path.GetFileNameWithoutExtension(path ?? string.Empty);
        if (string.IsNullOrWhiteSpace(fileName)) fileName = "CocktailCards";
        _document.Info.Title = fileName;
        ((PdfDictionary)_document.Info).Elements["/GTS_PDFXVersion"] = new PdfString("PDF/X-4");

        // One timestamp feeds both Info dates and the XMP dates, so the two places agree.
        var now = DateTime.Now;
        _document.Info.CreationDate = now;
        _document.Info.ModificationDate = now;

        // The zzz part writes the local UTC offset, such as +02:00.
        string date = now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        string xmp = "<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n"
            + "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n"
            + "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\""
            + " xmlns:pdf=\"http://ns.adobe.com/pdf/1.3/\" xmlns:pdfxid=\"http://www.npes.org/pdfx/ns/id/\">\n"
            + "<dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">" + System.Security.SecurityElement.Escape(fileName) + "</rdf:li></rdf:Alt></dc:title>\n"
            + "<xmp:CreatorTool>" + System.Security.SecurityElement.Escape(_document.Info.Creator) + "</xmp:CreatorTool>\n"
            + "<xmp:CreateDate>" + date + "</xmp:CreateDate><xmp:ModifyDate>" + date + "</xmp:ModifyDate>\n"
            + "<pdf:Trapped>False</pdf:Trapped><pdfxid:GTS_PDFXVersion>PDF/X-4</pdfxid:GTS_PDFXVersion>\n"
            + "</rdf:Description></rdf:RDF></x:xmpmeta>\n<?xpacket end=\"w\"?>";
        // The XMP packet is stored uncompressed as UTF-8 and linked from the catalog's /Metadata
        // entry; title and creator are XML-escaped.
        var metadata = new PdfDictionary(_document);
        metadata.Elements["/Type"] = new PdfName("/Metadata");
        metadata.Elements["/Subtype"] = new PdfName("/XML");
        metadata.CreateStream(Encoding.UTF8.GetBytes(xmp));
        _document.Internals.AddObject(metadata);
        _document.Internals.Catalog.Elements["/Metadata"] = metadata.Reference;
    }

    private static string CreatorString()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        return version is null ? "Cocktail" : "Cocktail " + version.ToString(3);
    }

    /// <summary>
    /// Disposes the PdfSharp document; the builder cannot be used afterwards.
    /// </summary>
    public void Dispose() => _document.Dispose();

    /// <summary>Findet oder erstellt einen RGB/Alpha-Bild-XObject (ggf. dedupliziert).</summary>
    private PdfReference GetOrCreateImage(LayerInput input)
    {
        // Without deduplication every call embeds a new image object.
        if (!_deduplicate) return CreateImage(input).Reference;

        // The key combines hashes of the image and the alpha with the size and both flags, so the
        // same pixels with a different alpha or encoding get separate objects.
        string key = HashKey(input.ImageBytes!) + "_"
                                                + (input.AlphaGray is not null ? HashKey(input.AlphaGray) : "noalpha") + "_"
                                                + input.PixelWidth + "x" + input.PixelHeight + "_" + input.IsCmyk + "_" + input.Lossless;
        // A key hit is confirmed against the stored bytes, so a hash collision cannot merge two
        // different images.
        if (_rgbCache.TryGetValue(key, out var hit) && EqualBytes(hit.Data, input.ImageBytes!)) return hit.Ref;

        var pdfRef = CreateImage(input).Reference;
        // On a colliding key the first entry is kept, and the new image stays uncached.
        if (!_rgbCache.ContainsKey(key)) _rgbCache[key] = (pdfRef, input.ImageBytes!);
        return pdfRef;
    }

    /// <summary>Findet oder erstellt einen Graustufen-Bild-XObject (ggf. dedupliziert) für Alpha-Kanäle.</summary>
    private PdfReference GetOrCreateGrayImage(byte[] gray, int width, int height)
    {
        // Alpha images are cached by content and size only, so two layers with the same alpha
        // share one /SMask.
        if (!_deduplicate) return CreateGrayscaleImage(gray, width, height).Reference;

        string key = HashKey(gray) + "_" + width + "x" + height;
        if (_grayCache.TryGetValue(key, out var hit) && EqualBytes(hit.Data, gray)) return hit.Ref;

        var pdfRef = CreateGrayscaleImage(gray, width, height).Reference;
        if (!_grayCache.ContainsKey(key)) _grayCache[key] = (pdfRef, gray);
        return pdfRef;
    }

    /// <summary>
    /// A length check first avoids a full comparison when the sizes differ.
    /// </summary>
    private static bool EqualBytes(byte[] a, byte[] b) => a.Length == b.Length && a.AsSpan().SequenceEqual(b);

    /// <summary>
    /// SHA-256 as uppercase hex, used only to build cache keys.
    /// </summary>
    private static string HashKey(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes));

    private PdfDictionary CreateImage(LayerInput input)
    {
        var image = CreateImageDictionary(input.ImageBytes!, input.PixelWidth, input.PixelHeight, input.IsCmyk,
            input.Lossless, input.BitsPerComponent);
        // The alpha uses the colour image's pixel size, so AlphaGray must hold width times height
        // bytes.
        if (input.AlphaGray is not null)
            image.Elements["/SMask"] = GetOrCreateGrayImage(input.AlphaGray, input.PixelWidth, input.PixelHeight);
        return image;
    }

    /// <summary>
    /// Creates the image XObject: raw samples are Flate-compressed, and any other data is embedded
    /// as DCT (JPEG) bytes unchanged.
    /// </summary>
    private PdfDictionary CreateImageDictionary(byte[] data, int width, int height, bool isCmyk, bool lossless, int nBits)
    {
        var img = new PdfDictionary(_document);
        img.Elements["/Type"] = new PdfName("/XObject");
        img.Elements["/Subtype"] = new PdfName("/Image");
        img.Elements["/Width"] = new PdfInteger(width);
        img.Elements["/Height"] = new PdfInteger(height);
        img.Elements["/ColorSpace"] = new PdfName(isCmyk ? "/DeviceCMYK" : "/DeviceRGB");
        img.Elements["/BitsPerComponent"] = new PdfInteger(lossless ? nBits : 8);

        if (lossless)
        {
            img.Elements["/Filter"] = new PdfName("/FlateDecode");
            img.CreateStream(DeflateCompress(data));
        }
        else
        {
            img.Elements["/Filter"] = new PdfName("/DCTDecode");
            // The Decode pairs 1 0 read each of the four JPEG components inverted, so a stored 0
            // means full ink.
            if (isCmyk)
            {
                var invert = new PdfArray(_document);
                foreach (int i in new[] { 1, 0, 1, 0, 1, 0, 1, 0 }) invert.Elements.Add(new PdfInteger(i));
                img.Elements["/Decode"] = invert;
            }

            img.CreateStream(data);
        }

        _document.Internals.AddObject(img);
        return img;
    }

    /// <summary>
    /// 8-bit DeviceGray image with Flate compression, used for alpha masks and luminosity masks.
    /// </summary>
    private PdfDictionary CreateGrayscaleImage(byte[] gray, int width, int height)
    {
        var img = new PdfDictionary(_document);
        img.Elements["/Type"] = new PdfName("/XObject");
        img.Elements["/Subtype"] = new PdfName("/Image");
        img.Elements["/Width"] = new PdfInteger(width);
        img.Elements["/Height"] = new PdfInteger(height);
        img.Elements["/ColorSpace"] = new PdfName("/DeviceGray");
        img.Elements["/BitsPerComponent"] = new PdfInteger(8);
        img.Elements["/Filter"] = new PdfName("/FlateDecode");
        img.CreateStream(DeflateCompress(gray));
        _document.Internals.AddObject(img);
        return img;
    }

    /// <summary>
    /// Creates an OCG carrying its display name and registers it as an indirect object; it only
    /// shows in a viewer once Save writes /OCProperties.
    /// </summary>
    private PdfDictionary CreateOcg(string baseName)
    {
        var ocg = new PdfDictionary(_document);
        ocg.Elements["/Type"] = new PdfName("/OCG");
        ocg.Elements["/Name"] = new PdfString(baseName);
        _document.Internals.AddObject(ocg);
        return ocg;
    }

    /// <summary>zlib-/FlateDecode-komprimiert (PDF-Standardfilter ist zlib, nicht rohes Deflate).</summary>
    private static byte[] DeflateCompress(byte[] data)
    {
        using var ms = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the zlib stream is disposed, and that
        // dispose flushes the final block before ToArray.
        using (var zlib = new ZLibStream(ms, CompressionLevel.Optimal, leaveOpen: true))
            zlib.Write(data, 0, data.Length);
        return ms.ToArray();
    }

    /// <summary>
    /// Numbers for geometry: invariant culture gives a dot separator in any locale, with up to four
    /// decimals and no trailing zeros, so 12.345678 becomes "12.3457" and 5.0 becomes "5".
    /// </summary>
    private static string PdfNum(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);
    /// <summary>
    /// Colour components get six decimals, so 128/255 is written as 0.501961.
    /// </summary>
    private static string Fmt(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);
}
