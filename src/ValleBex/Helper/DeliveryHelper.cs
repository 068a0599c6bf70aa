/*
 * Wraps three calls to the delivery web API. Each call builds its own RestClient on ApiModel.URI,
 * sends the Basic authorization header from settings and maps JSON with Newtonsoft. They fail in
 * different ways: the header update turns every failure into false, the delivery lookup throws a
 * wrapped exception, and the header lookup returns null for any non-200 status while letting
 * exceptions escape.
 */
using ValleBex.Model;
using Mopups.Services;
using RestSharp;
using System.Net;

namespace ValleBex.Helper
{
    public static class DeliveryHelper
    {
        /// <summary>
        /// Posts the whole header as JSON. It returns true only for HTTP 200; any other status, and
        /// any exception (serialization or network), gives false.
        /// </summary>
        public static async Task<bool> UpdateHeaderPlanningStatus(DeliveryHeader deliveryHeader)
        {
            try
            {
                using var client = new RestClient(ApiModel.URI);
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(deliveryHeader);
                var request = new RestRequest("DeliveryHeader/UpdateHubAndRemark", Method.Post).AddBody(json);

                request.AddHeader("Authorization", Data.Settings.BasicAuthHeader);
                if ((await client.ExecuteAsync(request)).StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<Delivery> GetDelivery(string pakke_id)
        {
            // This check runs before the try, so an offline device gets NoNetworkException itself
            // rather than the wrapped exception thrown by the catch.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoNetworkException();
            }
            try
            {
                using var deliveryClient = new RestClient(ApiModel.URI);
                var deliveryRequest = new RestRequest("delivery/getdelivery?pakke_id=" + pakke_id, Method.Get);
                deliveryRequest.AddHeader("Authorization", Data.Settings.BasicAuthHeader);
                var response = await deliveryClient.ExecuteAsync(deliveryRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Delivery delivery = Newtonsoft.Json.JsonConvert.DeserializeObject<Delivery>(response.Content);
                    // The status list is shared and loaded on first need, so later
                    // RouteStop.IsOpen lookups have data. A failure here, even NoNetworkException,
                    // is wrapped by the catch below.
                    if (DeliveryStatusHelper.AllDeliveryStatuses == null)
                    {
                        await DeliveryStatusHelper.LoadDeliveryStatuses();
                    }
                    return delivery;                    
                }
                // A 404 falls through to the final null. Other statuses go to ThrowIfError, and if
                // that does not throw, the method also returns null.
                if (response.StatusCode != HttpStatusCode.NotFound)
                {
                    response.ThrowIfError();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Pakken kunne ikke hentes. " + ex.Message, ex);
            }
            return null;
        }

       

        /// <summary>
        /// There is no network check or catch here. Exceptions reach the caller, and any status
        /// other than 200 yields null.
        /// </summary>
        public static async Task<DeliveryHeader> GetHeaderFromPakkeId(string pakkeId)
        {
            using var client = new RestClient(ApiModel.URI);
            var request = new RestRequest($"DeliveryHeader/GetHeaderFromPakkeId?pakkeId={pakkeId}", Method.Get);
            request.AddHeader("Authorization", Data.Settings.BasicAuthHeader);
            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var deliveryHeader = Newtonsoft.Json.JsonConvert.DeserializeObject<DeliveryHeader>(response.Content);
                return deliveryHeader;
            }
            return null;
        }
    }
}
