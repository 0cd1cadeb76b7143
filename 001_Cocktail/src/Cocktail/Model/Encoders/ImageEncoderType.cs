/*
 * Image file formats an encoder can write: PNG, JPEG, BMP and TIFF.
 */
namespace Cocktail.Model.Encoders
{
    public enum ImageEncoderType
    {
        PNG,
        JPG,
        BMP,
        TIFF
    }
}
