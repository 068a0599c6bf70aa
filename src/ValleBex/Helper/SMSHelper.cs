/*
 * Sends text messages and reports them to the backend, with each call synchronous and returning
 * true only for an HTTP 200 reply. SendSMS calls the external SMS gateway directly. UpdateSMS and
 * UpdateAdviseringTime call the app's own API at ApiModel.URI with the Basic header that
 * UserHelper.SignIn stores. Every method throws NoNetworkException when the device reports no
 * network access.
 */
using System.Text;
using ValleBex.Model;
using ValleBex.Data;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace ValleBex.Helper;

public static class SMSHelper
{

    public static bool SendSMS(string mobile, string message)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            throw new NoNetworkException();
        }

        // For example, "12345678" becomes "4512345678" and "4512345678" stays as it is. An
        // eight-digit number that already starts with 45 still gets the prefix, so "45123456"
        // becomes "4545123456".
        if (!mobile.StartsWith("45") || mobile.Length == 8)
        {
            mobile = "45" + mobile;
        }

        // With .NET's default UTF-8 encoding this round trip keeps the text as it is. The text is
        // then percent-escaped so it fits in the query string, and the appended utf8=1 becomes a
        // separate query parameter.
        var bytes = Encoding.Default.GetBytes(message);
        message = Uri.EscapeDataString(Encoding.UTF8.GetString(bytes));
        message += "&utf8=1";

        var resource = $"sms/?username=YOUR_SMS_USERNAME&password=YOUR_SMS_PASSWORD&recipient=+{mobile}&from=TELVIDEX&message={message}";
        using var client = new RestClient("https://www.cpsms.dk/");
        var request = new RestRequest(resource, Method.Get);

        var response = client.Execute(request);

        // Any other status returns false instead of throwing.
        return response.StatusCode == HttpStatusCode.OK ? true : false;

    }

    public static bool UpdateSMS(SMSModel smsModel)
    {
        using var client = new RestClient(ApiModel.URI);

        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == NetworkAccess.None)
        {
            throw new NoNetworkException();
        }

        var request = new RestSharp.RestRequest("DeliveryHeader/SendSMSAndUpdate", Method.Post);
        // This is an empty string until a sign-in has succeeded, because the getter falls back to
        // empty.
        request.AddHeader("Authorization", Settings.BasicAuthHeader);

        var body = JsonConvert.SerializeObject(smsModel);

        // Sends the serialized SMSModel as the raw JSON request body.
        request.AddParameter("application/json", body, ParameterType.RequestBody);
        var response = client.Execute(request);

        return response.StatusCode == HttpStatusCode.OK ? true : false;
    }

    public static bool UpdateAdviseringTime(string deliveryId)
    {
        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == NetworkAccess.None)
        {
            throw new NoNetworkException();
        }
        using var client = new RestClient(ApiModel.URI);

        var request = new RestSharp.RestRequest($"DeliveryHeader/UpdateAdviseringTime?deliveryId={deliveryId}", Method.Get);

        request.AddHeader("Authorization", Settings.BasicAuthHeader);

        var response = client.Execute(request);

        return response.StatusCode == HttpStatusCode.OK ? true : false;
    }
}
