/*
 * Contract for holding the current delivery data package and raising DeliveryDataChanged when it
 * is replaced.
 */
using ValleBex.Model;

namespace ValleBex.Interfaces.Services;

public interface IDeliveryService
{
    public DeliveryDataPackage CurrentDeliveryDataPackage { get; set; }
    public event System.EventHandler<DeliveryDataPackage> DeliveryDataChanged;
    public void UpdateDeliveryData(DeliveryDataPackage newPackage);
}
