/*
 * Plain holder for a single image path string.
 */
namespace ValleBex.Model
{
    public class ImageData
    {
        public string path { get; set; }
    }
}
