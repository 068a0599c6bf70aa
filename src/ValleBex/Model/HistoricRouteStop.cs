/*
 * Describes one stop on a past route, with its destination address, package data and delivery
 * type. Read-only properties format the date in Danish and build address strings, including a
 * lowercase address-plus-type key.
 */
using System;
using System.Threading;
using System.Globalization;

namespace ValleBex.Model
{
    public class HistoricRouteStop
    {
        public DateTime Date { get; set; }
        public int StopNr { get; set; }
        public string DeliveryID { get; set; }
        public string CustomerOrderRef { get; set; }
        public int Colli { get; set; }
        public string pakke_indhold { get; set; }
        public string pakke_ID { get; set; }
        public string DestName { get; set; }
        public string DestAdr { get; set; }
        public string DestAdr2 { get; set; }
        public string DestZip { get; set; }
        public string DestCity { get; set; }
        public string DestContact { get; set; }
        public string StopNrTekst { get; set; }
        public int DeliveryType { get; set; }
        public string DateString
        {
            get
            {
                return Date.ToLocalTime().ToString("d", new CultureInfo("da-DK"));
            }
        }
        public string ZipCity { get { return DestZip + " " + DestCity; } }
        /// <summary>
        /// Trim is called on DestAdr and DestZip, so reading this property throws a
        /// NullReferenceException when either is null. Reading GroupByField throws in the same
        /// case.
        /// </summary>
        public string DestFullAdr { get { return DestAdr.Trim() + " " + DestZip.Trim(); } }
        /// <summary>
        /// Lowercasing gives stops with the same address and zip but different casing equal keys.
        /// The type is appended as digits, so "vej 1 8000" with type 2 gives "vej 1 80002".
        /// </summary>
        public string GroupByField { get { return DestFullAdr.ToLower() + DeliveryType.ToString(); } }
    }
}
