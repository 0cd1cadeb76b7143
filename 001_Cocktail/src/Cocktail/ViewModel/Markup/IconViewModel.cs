/*
 * Turns an image element in the markup into a picture that sits inside running text. FromMarkup
 * reads the src attribute into a file path and skips any child content. ToTextElement loads the
 * file later: as a vector drawing when the name ends in .svg, and as a bitmap otherwise. It then
 * wraps the image in a container whose height follows the surrounding font size. A missing or
 * unreadable file yields null, and the paragraph and italic containers skip that result.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using Image = System.Windows.Controls.Image;

namespace Cocktail.ViewModel.Markup {

    public class IconViewModel : InlineViewModel {

        #region Private properties

        /// <summary>
        /// Stays a fresh, empty FilePath when the element has no src attribute.
        /// </summary>
        private Model.FilePath path = new Model.FilePath();

        #endregion

        #region Constructor

        public IconViewModel() { }

        #endregion

        #region Public static functions

        /// <summary>
        /// Only the src attribute is used; other attributes are ignored. On return the reader sits
        /// on the element itself if it is empty, or on its end tag otherwise, so the caller's next
        /// Read moves past it.
        /// </summary>
        public static IconViewModel FromMarkup(XmlReader reader, MarkupContext context) {

            IconViewModel imageInstance = new IconViewModel();

            if (reader.HasAttributes) {
                for (int i = 0; i < reader.AttributeCount; i++) {
                    reader.MoveToAttribute(i);
                    switch (reader.Name) {
                        case "src":
                            imageInstance.path = (Model.FilePath)reader.Value;
                            // The missing-file check only logs and keeps the path. ToTextElement
                            // checks FileExists again when it runs.
                            if (context.ReportErrors && !imageInstance.path.FileExists) {
                                Globals.Instance.Log.Error("Relative image path element for " + context.Describe() + " refers to '" + imageInstance.path.FullPath + "', which is not an existing file. Content will look incomplete.");
                            }
                            break;
                    }
                }
                // Returns from the attribute nodes to the element, because IsEmptyElement is false
                // while the reader is on an attribute.
                _ = reader.MoveToElement();
            }
            if (!reader.IsEmptyElement) {
                // Child content is discarded. Closing the subtree reader leaves this reader on the
                // matching end tag.
                reader.ReadSubtree().Close();
            }

            return imageInstance;

        }

        #endregion

        #region Inline implementation

        /// <summary>
        /// Builds a new control tree on each call. Returns null when the file is missing or cannot
        /// be decoded.
        /// </summary>
        public override FrameworkContentElement? ToTextElement() {
            
            if (path.FileExists) {

                Image imageControl = new Image();
                // The test ignores case, so 'Logo.SVG' also takes the vector path.
                if (path.RelativePath.EndsWith(".svg", true, System.Globalization.CultureInfo.InvariantCulture)) {
                    try {
                        SharpVectors.Converters.FileSvgReader reader = new FileSvgReader(new WpfDrawingSettings() { IncludeRuntime = true, TextAsGeometry = false });
                        System.Windows.Media.DrawingGroup drawing = reader.Read(path.FullPath);
                        // When Read yields null, the container is still returned, holding an Image
                        // with no source.
                        if (drawing != null) {
                            imageControl.Source = new DrawingImage(drawing);
                        }
                    }
                    catch (Exception e) {
                        Globals.Instance.Log.Error("Unable to read vector image from file '" + path.FullPath + "'.", e);
                        return null;
                    }
                }
                else {
                    try {
                        BitmapImage imageFile = new BitmapImage();
                        imageFile.BeginInit();
                        // The URI must be absolute, so FullPath is used here rather than
                        // RelativePath.
                        imageFile.UriSource = new Uri(path.FullPath, UriKind.Absolute);
                        imageFile.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                        imageFile.EndInit();

                        // Freezing makes the bitmap read-only, so it can be used across threads.
                        if (imageFile.CanFreeze) { imageFile.Freeze(); }

                        imageControl.Source = imageFile;
                    }
                    catch (Exception e) {
                        Globals.Instance.Log.Error("Unable to read raster image from file '" + path.FullPath + "'.", e);
                        return null;
                    }
                }
                // Centering on the baseline lines the icon up with the letters around it.
                InlineUIContainer iconContainer = new InlineUIContainer(imageControl) { BaselineAlignment = BaselineAlignment.Center };
                // Binds to the container's FontSize, which flow content inherits. The converter
                // therefore recomputes the icon height whenever the surrounding font size changes.
                Binding imageHeightBinding = new Binding("FontSize") { Source = iconContainer, Converter = new FontHeightToIconHeightConverter() };
                imageControl.SetBinding(Image.HeightProperty, imageHeightBinding);

                return iconContainer;
            }

            return null;
        }

        #endregion
    }
}
