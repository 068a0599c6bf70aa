/*
 * Plain data holder for one SMS message, with settable sender, recipient name, mobile number,
 * delivery ID and text, and no logic.
 */
using Microsoft.Maui.Networking;
using RestSharp;

namespace ValleBex.Model
{
    public class SMSModel
    {
        public string FirstName { get; set; }
        public string Afsender { get; set; }
        public string DeliveryID { get; set; }
        public string SMSTekst { get; set; }
        public string DestTelephone_Mob { get; set; }
        public SMSModel()
        {
        }
    }
}
