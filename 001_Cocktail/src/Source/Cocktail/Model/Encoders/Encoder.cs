/*
 * Holds one instance of each of four image encoders, keyed by ImageEncoderType, and exposes the
 * selected one as CurrentImageEncoder. The constructor must fill the dictionary before choosing
 * PNG, because the ImageEncoderType setter looks the encoder up by key. The XmlInclude attributes
 * let XmlSerializer write and read any of the four derived encoders under the Encoder element.
 */
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;

namespace Cocktail.Model.Encoders
{
    [Serializable]
    [XmlInclude(typeof(BmpEncoder))]
    [XmlInclude(typeof(JpgEncoder))]
    [XmlInclude(typeof(PngEncoder))]
    [XmlInclude(typeof(TiffEncoder))]
    public class Encoder : Base
    {
        public Encoder()
        {
            encoders.Add(ImageEncoderType.PNG, new PngEncoder());
            encoders.Add(ImageEncoderType.JPG, new JpgEncoder());
            encoders.Add(ImageEncoderType.BMP, new BmpEncoder());
            encoders.Add(ImageEncoderType.TIFF, new TiffEncoder());
            ImageEncoderType = ImageEncoderType.PNG;
        }

        [Velmetix.Core.EnumPropertyAttribute("Encoder Type", typeof(ImageEncoderType))]
        public ImageEncoderType ImageEncoderType
        {
            get { return m_ImageEncoderType; }
            set
            { 
                m_ImageEncoderType = value;
                // Reuses the cached instance, so switching back to a type returns the same encoder
                // object with any settings it held.
                CurrentImageEncoder = encoders[m_ImageEncoderType];
                OnPropertyChanged(Encoder_002.del17);
            }
        }
        private ImageEncoderType m_ImageEncoderType;

        /// <summary>
        /// Setting this property directly neither updates ImageEncoderType nor raises a change
        /// notification.
        /// </summary>
        [XmlElement(ElementName = "Encoder")]
        [Velmetix.Core.PropertyAttribute(Encoder_002.del23)]
        public ImageEncoder CurrentImageEncoder { get; set; }

        [XmlIgnore]
        [Velmetix.Core.PropertyAttribute(Encoder_002.del23)]
        private Dictionary<ImageEncoderType, ImageEncoder> encoders
        {
            get { return _encoders; }
            set { _encoders = value; }
        }
        private Dictionary<ImageEncoderType, ImageEncoder> _encoders = new Dictionary<ImageEncoderType, ImageEncoder>();
    }

    public abstract class ImageEncoder : ModelBase
    {
        public abstract void Encode(RenderTargetBitmap bmp, string filename);
    }
}
