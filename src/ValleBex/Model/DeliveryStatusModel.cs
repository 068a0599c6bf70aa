/*
 * Selectable delivery status option with flags for the comment, photo and signature it requires
 * and whether it shows in the app. Setting IsSelected notifies bindings that SelectionImage
 * changed, and SelectionImage maps the flag to one of two image names. The other properties are
 * plain and raise no change notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValleBex.Model
{
    public class DeliveryStatusModel : INotifyPropertyChanged
    {
        private bool _isSelected = false;
        public event PropertyChangedEventHandler PropertyChanged;

        public long ID { get; set; }
        public string Name { get; set; }
        public bool RequireComment { get; set; }
        public bool RequirePhoto { get; set; }
        public bool SenderPhotos { get; set; }
        public bool RequireSignature { get; set; }
        public bool ShowInApp { get; set; }
        public bool IsOpen { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Notifies SelectionImage rather than IsSelected, so views bound to the image
                // update when selection toggles.
                OnPropertyChanged("SelectionImage");
            }
        }

        public string SelectionImage
        {
            get
            {
                if (!IsSelected)
                    return "not_approved_circle";
                else
                    return "approved_circle";
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string selectionImage = null)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(selectionImage));

        }
    }
}
