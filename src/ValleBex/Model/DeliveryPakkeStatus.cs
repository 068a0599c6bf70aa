/*
 * Carries one package status event that PakkeHelper.InsertStatus serializes to JSON. The property
 * names, in their existing casing, become the JSON keys, so renaming one changes what the server
 * receives.
 */
namespace ValleBex.Model
{
    public class DeliveryPakkeStatus
    {
        public string packageId { get; set; }
        public string statusId { get; set; }
        public string datoTid { get; set; }
        public string comments { get; set; }
        public string signature { get; set; }
        public string bruger { get; set; }
        public string billedeType { get; set; }
        public string url { get; set; }
        public string filnavn { get; set; }
        public string gps_l { get; set; }
        public string gps_b { get; set; }
        public bool manuelregistrering { get; set; }

        public DeliveryPakkeStatus(
            string _packageId,
            string _statusId,
            string _datoTid,
            string _comments,
            string _signature,
            string _bruger,
            string _billedeType,
            string _url,
            string _filnavn,
            string _gps_latitude,
            string _gps_longitude,
            bool _manuelregistrering)
        {
            packageId = _packageId;
            statusId = _statusId;
            datoTid = _datoTid;
            comments = _comments;
            signature = _signature;
            billedeType = _billedeType;
            bruger = _bruger;
            url = _url;
            filnavn = _filnavn;
            // gps_l is filled from the longitude argument and gps_b from the latitude one. The
            // constructor takes latitude before longitude, so keep that argument order when
            // calling it.
            gps_l = _gps_longitude;
            gps_b = _gps_latitude;
            manuelregistrering = _manuelregistrering;
        }
    }
}
