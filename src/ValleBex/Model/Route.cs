/*
 * Summarises a route for one delivery day, with its reference, id, times, status and stop count.
 * Read-only properties render the date and times in Danish format and build a stop-count label.
 */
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
                // Only the date is converted to local time. The start and end times below are
                // formatted as stored.
                return DeliveryDate.ToLocalTime().ToString("d", new CultureInfo("da-DK"));
            }
        }
        public string DanishStartTime
        {
            get
            {
                return StartTime.ToString("t", new CultureInfo("da-DK"));
            }
        }
        public string DanishEndTime
        {
            get
            {
                return EndTime.ToString("t", new CultureInfo("da-DK"));
            }
        }
        public int NumberOfStops { get; set; }
        /// <summary>
        /// For example, a NumberOfStops of 12 gives "Antal stop: 12".
        /// </summary>
        public string NumberStopString { get {return "Antal stop: " + NumberOfStops.ToString(); } }
    }
}
