/*
 * Plain data holder for a user's ID, license ID and title.
 */
namespace ValleBex.Model
{
    public class User
    {
        public int ID { get; set; }
        public short LicenseID { get; set; }
        public string Title { get; set; }
    }
}
