/*
 * Plain data holder for one package on a route, with its stop number, hub, colli count, date,
 * weight, volume and status name. It has no behaviour.
 */
using System;

namespace ValleBex.Model
{
    public class Delivery
    {
       
        public string PakkeId { get; set; }
        public string RouteRef { get; set; }
        public int StopNr { get; set; }
        public int Hub { get; set; }
        public int Colli { get; set; }
        public DateTime Date { get; set; }
        public double Weight { get; set; }
        public double Volume { get; set; }
        public string MappeNavn { get; set; }
        public string StatusName { get; set; }
    }
}
