/*
 * Lets the user edit a weight or volume figure in a popup. The current value is shown with four
 * decimals. On save, the text is parsed and ValueChanged is raised with the value type and the
 * parsed number, and then the popup closes through the Mopups service. Cancel closes it without
 * raising anything.
 */
using Mopups.Pages;

namespace ValleBex;

public class ValueChangedEventArgs : EventArgs
{
    public ChangeValueType ChangeValueType { get; set; }
    public double NewValue { get; set; }

    public ValueChangedEventArgs(ChangeValueType changeValueType, double newValue)
    {
        ChangeValueType = changeValueType;
        NewValue = newValue;
    }
}

public partial class ValueChangePopup : PopupPage
{
    public event EventHandler<ValueChangedEventArgs> ValueChanged;
    private ChangeValueType CurrentChangeValueType;
    private double CurrentValue;

    protected virtual void OnValueChange(ValueChangedEventArgs e)
    {
        ValueChanged?.Invoke(this, e);
    }

    public ValueChangePopup(ChangeValueType valueType, double currentValue)
    {
        InitializeComponent();

        CurrentChangeValueType = valueType;
        CurrentValue = currentValue;

        // Any type other than Weight gets the volume header.
        if (valueType == ChangeValueType.Weight) lblHeader.Text = "Ændr vægt";
        else lblHeader.Text = "Ændr volume";

        // "n4" adds group separators and four decimals in the current culture, e.g. 1234.5 becomes
        // "1,234.5000" in en-US, which TryParse reads back because it also accepts thousands
        // separators.
        txtValue.Text = currentValue.ToString("n4");
    }

    private async void btnSave_Clicked(object sender, EventArgs e)
    {
        double resultValue = 0.0;

        // Validate entered Value
        if (!Double.TryParse(txtValue.Text, out resultValue))
        {
            // On invalid text the popup stays open so the user can correct the entry.
            await DisplayAlert("Ugyldig værdi", "Indtast venligst et tal", "OK");
            return;
        }

        ValueChanged(this, new ValueChangedEventArgs(CurrentChangeValueType, resultValue));

        // Closes the topmost popup only after the handlers have run.
        await Mopups.Services.MopupService.Instance.PopAsync();
    }

    private async void btnCancel_Clicked(object sender, EventArgs e)
    {
        await Mopups.Services.MopupService.Instance.PopAsync();
    }
}
