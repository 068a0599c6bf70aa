/*
 * Data row for one package on a route stop, with weight and volume text formatted in Danish
 * culture. Only PackageStatus raises a change notification, and only when the new value differs.
 * ShowDetails is computed as the inverse of HideDetails on each read.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Globalization;

namespace ValleBex.Model
{
    public class Plukliste : INotifyPropertyChanged
    {
        CultureInfo _culture;
        public int RouteId { get; set; }
        public int StopNr { get; set; }
        public int DeliveryType { get; set; }
        public string DeliveryID { get; set; }
        public string ArtID { get; set; }
        public string pakke_indhold { get; set; }
        public double Weight_pakke { get; set; }
        public double Volumen_pakke { get; set; }
        public string DestName { get; set; }
        public string DestZip { get; set; }

        //Ny properties
        public string PakkeID { get; set; }
        public bool HideDetails { get; set; }
        public int KanLæsses { get; set; }
        public bool ShowDetails { get { return !HideDetails; } }

        //New for SideData
        public string PackageStatus
        {
            get { return _packageStatus; }
            set
            {
                // Skips the notification when the same status is assigned again, so repeated
                // assignments don't refresh bindings.
                if (value != _packageStatus)
                {
                    _packageStatus = value;
                    NotifyPropertyChanged("PackageStatus");
                }
            }
        }
        public string Afsender { get; set; }
        /// <summary>
        /// Starts as empty rather than null, so a first assignment of null still counts as a change
        /// and notifies.
        /// </summary>
        private string _packageStatus = string.Empty;

        //Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //Formattering
        public string Weight_pakke_string { get { return Weight_pakke.ToString("N4", _culture) + " Kg"; } }

        /// <summary>
        /// N4 with da-DK gives four decimals, a comma decimal separator and period grouping, so
        /// 1234.5 becomes "1.234,5000 M2". The weight string above uses the same format with a "
        /// Kg" suffix.
        /// </summary>
        public string Volumen_pakke_string { get { return Volumen_pakke.ToString("N4", _culture) + " M2"; } }

        public Plukliste()
        {
            // The culture is created per instance, so both formatted strings use Danish separators
            // whatever the device culture is.
            _culture = CultureInfo.CreateSpecificCulture("da-DK");
        }
    }
}
