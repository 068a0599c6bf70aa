/*
 * Collects everything recorded while delivering one route stop, so the delivery screens can share
 * it: scanned colli, the chosen status event, photos, comment, signature and position.
 * ContainsData reports whether any of it has been filled in.
 */
using Microsoft.Maui.Storage;
using System.Collections.Generic;
using System.Linq;

namespace ValleBex.Model
{
    //Hele formålet med denne klasse er overskueligheden i arbejdet med levering af en stop.
    public class DeliveryDataPackage
    {
        public RouteStop RouteStop { get; set; }
        public List<ColliModel> ScannedBarcodes { get; set; }
        public DeliveryStatusModel SelectedEvent { get; set; }
        public List<FileResult> Photos { get; set; }
        public string? Comment { get; set; }
        public string? SignatureName { get; set; }
        public Microsoft.Maui.Controls.Image? Signature { get; set; }
        public string? Longitude { get; set; }
        public string? Latitude { get; set; }

        /// <summary>
        /// Property til at tjekke om der er blevet foretaget handling på denne levering
        /// </summary>
        public bool ContainsData 
        {
            get
            {
                if (SelectedEvent is not null)
                    return true;

                if (Photos is not null && Photos.Count > 0 )
                    return true;

                if (Comment is not null)
                    return true;

                if (SignatureName is not null)
                    return true;

                if (Signature is not null)
                    return true;

                // Barcodes only count when at least one is marked scanned, so a loaded but
                // unscanned list gives false.
                if (ScannedBarcodes is not null && ScannedBarcodes.Any(x => x.IsScanned))
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Only RouteStop is set here, and every other property starts as null.
        /// </summary>
        public DeliveryDataPackage(RouteStop routeStop)
        {
            this.RouteStop = routeStop;
        }

    }
}
