/*
 * Keeps one app-wide list of delivery statuses fetched from the API and answers whether a status
 * ID counts as open. The list is replaced only after a 200 response, so a failed reload keeps the
 * previous list. IsOpen needs at least one successful load beforehand.
 */
using ValleBex.Model;
using RestSharp;
using System.Collections.ObjectModel;
using System.Net;
using Newtonsoft.Json;
using System.Linq;
using Microsoft.Maui.Networking;

namespace ValleBex.Helper
{
    public static class DeliveryStatusHelper
    {
        /// <summary>
        /// Shared mutable state that stays null until LoadDeliveryStatuses succeeds.
        /// DeliveryHelper.GetDelivery treats null as the signal to load.
        /// </summary>
        public static ObservableCollection<DeliveryStatusModel> AllDeliveryStatuses { get; set; }


        public static async Task LoadDeliveryStatuses()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoNetworkException();
            }
            var deliveryStatusClient = new RestClient(ApiModel.URI);
            var deliveryStatusRequest = new RestRequest("v1/deliverystatus/get", Method.Get);
            deliveryStatusRequest.AddHeader("Authorization", Data.Settings.BasicAuthHeader);
            var response = await deliveryStatusClient.ExecuteGetAsync(deliveryStatusRequest);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var collection = new ObservableCollection<DeliveryStatusModel>(
                    JsonConvert.DeserializeObject<List<DeliveryStatusModel>>(response.Content, TELVIDEXHelper.IgnoreNullSettings));

                if (collection != null)
                {
                    AllDeliveryStatuses = collection;
                }
            }
        }

        /// <summary>
        /// Throws if the list was never loaded. An ID missing from the list counts as closed, so ID
        /// 7 with no entry gives false. If IDs repeat, the first match wins.
        /// </summary>
        public static bool IsOpen(int deliveryStatusId)
        {
            var deliveryStatus = AllDeliveryStatuses.Where(e => e.ID == deliveryStatusId).FirstOrDefault();
            return deliveryStatus != null && deliveryStatus.IsOpen;
        }
    }
}
