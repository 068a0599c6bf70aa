/*
 * Asks a warehouse admin to log in before something is confirmed, either a general check or that a
 * given pick list's package is missing. When the credentials pass, it raises AdminConfirmed with
 * the pick list and the trimmed login, then closes itself.
 */
using ValleBex.Helper;
using ValleBex.Model;
using Mopups.Animations;
using Mopups.Enums;
using Mopups.Pages;
using Mopups.Services;

namespace ValleBex
{
    public partial class AdminConfirmPopup : PopupPage
    {

        // Event to notify the parent page when data is entered
        public event EventHandler<PluklisteEventArgs> AdminConfirmed;
        protected virtual void OnAdminConfirm(PluklisteEventArgs e)
        {
            AdminConfirmed?.Invoke(this, e);
        }
        private Plukliste _plukliste { get; set; }

        /// <summary>
        /// Leaves _plukliste null, so a confirmation from this popup sends a null pick list.
        /// </summary>
        public AdminConfirmPopup()
        {
            InitializeComponent();
            lblConfirmText.Text = "Bekræft at alt er OK.";
        }
        /// <summary>
        /// plukliste must not be null, because ArtID is read from it.
        /// </summary>
        public AdminConfirmPopup(Plukliste plukliste)
        {
            InitializeComponent();
            _plukliste = plukliste;
            lblConfirmText.Text = $"Bekræft at pakken {plukliste.ArtID} mangler.";
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await MopupService.Instance.PopAsync();
        }

        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            // The login is trimmed but the password is not; a null field becomes an empty string.
            if (UserHelper.ConfirmWarehouseAdmin((txtLogin.Text ?? string.Empty).Trim(), txtPassword.Text ?? string.Empty))
            {
                // The event fires before the popup is popped, so handlers run while it is still
                // shown.
                OnAdminConfirm(new PluklisteEventArgs(_plukliste, (txtLogin.Text ?? string.Empty).Trim()));
                await MopupService.Instance.PopAsync();
            }
            else
            {
                // The popup stays open so the user can try again.
                await DisplayAlert("Fejl", "Login er ikke gyldigt", "OK");
            }
        }
    }
}
