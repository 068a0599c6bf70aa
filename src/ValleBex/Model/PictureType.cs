/*
 * Tells whether a picture is absent, a photo or a signature.
 */
namespace ValleBex.Model;

public enum PictureType
{
    None, Photo, Signature
}
