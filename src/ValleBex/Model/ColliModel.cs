/*
 * Bindable package row with a barcode, a status and a scan flag. The barcode is shown struck
 * through unless Status is exactly "Ankommet", and the two Show flags are always opposites.
 * Setting IsScanned notifies bindings that SelectionImage changed, and SelectionImage maps the
 * flag to one of two image names. The other properties raise no change notifications.
 */
using Microsoft.Maui.Storage;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValleBex.Model
{
    public class ColliModel : INotifyPropertyChanged
    {
        private bool _isScanned = false;
        public event PropertyChangedEventHandler PropertyChanged;

        public string Barcode { get; set; }
        public string Status { get; set; }
        public bool ShowFormattedBarcode => Status != "Ankommet";
        public bool ShowNormalBarcode => Status == "Ankommet";
        public string FormattedBarcode
        {
            get
            {
                if (Status != "Ankommet")
                {
                    return ConvertToStrikethrough(Barcode);
                }
                else
                {
                    return Barcode;
                }
            }
        }
        /// <summary>
        /// Appends a combining strike-through mark after each character, so "AB" becomes four
        /// chars: A, mark, B, mark. A null input throws on Length.
        /// </summary>
        private string ConvertToStrikethrough(string stringToChange)
        {
            string FormattedBarcode = "";
            for(int i = 0; i < stringToChange.Length; i++)
            {
                FormattedBarcode += stringToChange[i] + "̶";
            }
            return FormattedBarcode;
        }
        public string Content { get; set; }
        public bool IsScanned 
        {
            get
            {
                return _isScanned;
            }
            set
            {
                _isScanned = value;
                // Raises the change for SelectionImage rather than IsScanned, so bindings to the
                // image refresh when the flag flips.
                OnPropertyChanged("SelectionImage");
            }
        }
        public string SelectionImage
        {
            get
            {
                if (!IsScanned)
                    return "not_approved_circle";
                else
                    return "approved_circle";
            }
        }
        public bool ManuelRegistrering { get; set; }
        public FileResult DefectPackageImage { get; set; }
        /// <summary>
        /// The parameter is the property name to report. CallerMemberName fills it only when it is
        /// omitted, and the one call here passes it explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string selectionImage = null)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(selectionImage));

        }

    }
}
