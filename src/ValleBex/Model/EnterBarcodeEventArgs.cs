/*
 * Event arguments carrying a barcode string, which the constructor stores unchanged.
 */
using System;

namespace ValleBex.Model
{
    public class EnterBarcodeEventArgs : EventArgs
    {
        public string EnteredBarcode { get; set; }

        public EnterBarcodeEventArgs(string enteredBarcode)
        {
            EnteredBarcode = enteredBarcode;
        }
    }
}
