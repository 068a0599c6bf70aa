/*
 * Event arguments that report whether the shared current delivery package holds any barcode
 * flagged as scanned.
 */
using ValleBex.Model;
using System;
using System.Linq;

namespace ValleBex
{
    public class BarcodesScannedEventargs : EventArgs
    {
        public bool AnyScanned
        {
            get
            {
                // Evaluated on every read, and a null barcode list yields false instead of
                // throwing.
                if (App.CurrentDeliveryDataPackage.ScannedBarcodes != null)
                {
                    return App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(c => c.IsScanned).ToList().Count > 0;
                }
                else return false;
            }
        }
    }
}
