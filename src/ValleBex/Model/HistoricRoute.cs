/*
 * Describes a past route run with its vehicle, employee, drive date, status and comment.
 * DriveDateString converts DriveDate to local time and formats it as a Danish short date.
 */
using System;
using System.Threading;
using System.Globalization;

namespace ValleBex.Model
{
    public class HistoricRoute
    {
        public int ActualRouteID { get; set; }
        public int RouteID { get; set; }
        public int VehicleID { get; set; }
        public int EmployeeID { get; set; }
        public DateTime DriveDate { get; set; }
        public int Type { get; set; }
        public int LaveringsStatus { get; set; }
        public string RouteRef { get; set; }
        public string Comment { get; set; }
        public string GPS_Tracker { get; set; }
        public string PortNr { get; set; }
        public bool Picked { get; set; }
        public string DriveDateString
        {
            get
            {
                // The culture is fixed to da-DK, so the date pattern ignores the device language.
                // ToLocalTime treats an Unspecified DateTime as UTC.
                return DriveDate.ToLocalTime().ToString("d", new CultureInfo("da-DK"));
            }
        }
    }
}
