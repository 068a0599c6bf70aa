/*
 * Lets the user type a colli's barcode by hand, and enables OK only when the typed text matches
 * that colli's barcode, ignoring case. Confirming marks the colli as manually registered and
 * scanned, clears the current delivery's signature, raises BarcodeEntered with the typed text and
 * closes the popup. Cancelling resets both flags and closes.
 */
using ValleBex.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mopups.Pages;
using Mopups.Services;

namespace ValleBex;

public partial class EnterBarcodePopup : PopupPage
{
    public event EventHandler<EnterBarcodeEventArgs> BarcodeEntered;
    protected virtual void OnValidBarcodeEntered(EnterBarcodeEventArgs e)
    {
        BarcodeEntered?.Invoke(this, e);
    }

    private ColliModel _foundColli { get; set; }
    public EnterBarcodePopup(ColliModel foundColli)
    {
        InitializeComponent();

        _foundColli = foundColli;

        lblConfirmText.Text = "Indtast stregkoden";
    }

    async void btnCancel_Clicked(System.Object sender, System.EventArgs e)
    {
        _foundColli.ManuelRegistrering = false;
        _foundColli.IsScanned = false;

        await MopupService.Instance.PopAsync(true);
    }

    private void txtBarcode_TextChanged(object sender, TextChangedEventArgs e)
    {
        // OK is disabled first, so a later edit away from a match turns it off again; typing
        // "ab12" against barcode "AB12" re-enables it.
        btnOK.IsEnabled = false;
        if (_foundColli.Barcode.ToLower() == txtBarcode.Text.ToLower())
        {
            btnOK.IsEnabled = true;
        }
    }

    async void btnOK_Clicked(System.Object sender, System.EventArgs e)
    {
        _foundColli.ManuelRegistrering = true;
        _foundColli.IsScanned = true;
        App.CurrentDeliveryDataPackage.Signature = null;
        OnValidBarcodeEntered(new EnterBarcodeEventArgs(txtBarcode.Text));

        await MopupService.Instance.PopAsync(true);
    }
}
