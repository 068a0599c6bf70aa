/*
 * Holds one comment attached to a delivery, with credentials, author and timestamps.
 * DisplayCreateDate joins the current culture's short date and short time of CreateDate with a
 * single space.
 */
using System;

namespace ValleBex.Model
{
    public class CommentModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int MessageID { get; set; }
        public string DeliveryID { get; set; }
        public string Comment { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime SeenByHQ { get; set; }
        public string DisplayCreateDate 
        { 
            get
            {
                return CreateDate.ToShortDateString() + " " + CreateDate.ToShortTimeString();
            }
        }

    }
}
