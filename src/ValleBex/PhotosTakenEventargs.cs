/*
 * Event data carrying captured photo files and a flag for whether changes were made.
 */
namespace ValleBex
{
    public class PhotosTakenEventargs: EventArgs
    {
        public List<FileResult> Photos { get; set; }
        public bool ChangesMade { get; set; }

        /// <summary>
        /// False when Photos is null or holds no items.
        /// </summary>
        public bool AnyPhotosTaken => Photos != null && Photos.ToList().Count > 0;

        public PhotosTakenEventargs(List<FileResult> photos, bool changesMade)
        {
            Photos = photos;
            ChangesMade= changesMade;
        }
        private void btnPickPhoto_Clicked(object sender, EventArgs e)
        {
        }
    }
}
