using System;
using System.Threading;
using System.Globalization;

namespace ValleBex.Model
{
    public class Route
    {
        public string RouteRef { get; set; }
        public int ActualRouteID { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int LaveringsStatus { get; set; }
        public string DanishDateTime
        {
            get
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
                return DeliveryDate.ToLocalTime().ToShortDateString();
            }
        }
        public string DanishStartTime
        {
            get
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
                return StartTime.ToShortTimeString();
            }
        }
        public string DanishEndTime
        {
            get
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
                return EndTime.ToShortTimeString();
            }
        }
        public int NumberOfStops { get; set; }
        public string NumberStopString { get {return "Antal stop: " + NumberOfStops.ToString(); } }
    }
}
