/*
 * Shared holder for the delivery currently being worked on. UpdateDeliveryData stores the package,
 * which raises PropertyChanged through the generated property, and then raises DeliveryDataChanged
 * with the same package.
 */
using ValleBex.Interfaces.Services;
using ValleBex.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValleBex.Services
{
    //https://learn.microsoft.com/en-us/dotnet/desktop/wpf/data/how-to-implement-property-change-notification?view=netframework-4.8
    public partial class DeliveryService : ObservableObject, IDeliveryService
    {
        /// <summary>
        /// The toolkit generates a public CurrentDeliveryDataPackage property from this field.
        /// Assigning that property directly raises PropertyChanged but not DeliveryDataChanged.
        /// </summary>
        [ObservableProperty]
        private DeliveryDataPackage _currentDeliveryDataPackage;

        public event EventHandler<DeliveryDataPackage> DeliveryDataChanged;

        public void UpdateDeliveryData(DeliveryDataPackage newPackage)
        {
            CurrentDeliveryDataPackage = newPackage;
            OnDeliveryDataChanged(newPackage);
        }

        protected virtual void OnDeliveryDataChanged(DeliveryDataPackage e)
        {
            DeliveryDataChanged?.Invoke(this, e);
        }
    }
}
