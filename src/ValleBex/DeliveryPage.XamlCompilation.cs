using CommunityToolkit.Maui.Views;

namespace ValleBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPage : ContentPage
    {
    }
}
