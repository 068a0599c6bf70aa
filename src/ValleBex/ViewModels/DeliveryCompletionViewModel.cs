/*
 * Keeps a bindable copy of the delivery service's current data package. Each DeliveryDataChanged
 * event replaces it through the generated property, so the view is notified.
 */
using ValleBex.Interfaces.Services;
using ValleBex.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValleBex.ViewModels
{
    public partial class DeliveryCompletionViewModel : ObservableObject
    {
        private readonly IDeliveryService _deliveryService;

        [ObservableProperty]
        private DeliveryDataPackage _currentDeliveryDataPackage;

        public DeliveryCompletionViewModel(IDeliveryService deliveryService)
        {
            _deliveryService = deliveryService;
            _deliveryService.DeliveryDataChanged += OnDeliveryDataChanged;
            // Assigns the backing field directly, so this initial value raises no PropertyChanged.
            _currentDeliveryDataPackage = _deliveryService.CurrentDeliveryDataPackage;
        }

        private void OnDeliveryDataChanged(object? sender, DeliveryDataPackage e)
        {
            CurrentDeliveryDataPackage = e;
        }
    }
}
