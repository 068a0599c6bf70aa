/*
 * Wraps four calls to the plukliste endpoints of the REST API, each sending the Basic auth header
 * from Settings. Every method first throws NoNetworkException when there is no network access.
 * After that, any exception is logged to the console and swallowed. Each method then returns a
 * fallback value: null, the negated flag, false or 0.
 */
using ValleBex.Data;
using ValleBex.Model;
using Newtonsoft.Json;
using RestSharp;

namespace ValleBex.Helper;

public static class PluklisteHelper
{
	public static async Task<List<Plukliste>> GetPlukliste(int actualRouteId)
	{
		// This check sits outside the try, so NoNetworkException reaches the caller instead of
		// being caught below.
		if (Connectivity.NetworkAccess is NetworkAccess.None)
		{
			throw new NoNetworkException();
		}

		try
		{
			using var client = new RestClient(ApiModel.URI);
			var request = new RestRequest($"v2/plukliste/get?actualrouteId={actualRouteId}");
			request.AddHeader("Authorization", Settings.BasicAuthHeader);
			var response = await client.ExecuteAsync(request);
			if (response.StatusCode == System.Net.HttpStatusCode.OK)
			{
				JsonSerializerSettings serializerSettings = new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore
				};
				// The list is sorted by descending StopNr, so stops 1, 3, 2 become 3, 2, 1. If
				// deserialization returns null, ?. keeps the result null.
				var plukliste = JsonConvert.DeserializeObject<List<Plukliste>>(response.Content, serializerSettings)?.OrderByDescending(o=>o.StopNr).ToList();
				return plukliste;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
		}

		// This is reached on a non-OK status or a caught exception, so callers must handle null.
		return null;
	}

	 public static async Task<bool> UpdateHideDetails(string artID, bool hideDetails)
	 {
	 	if (Connectivity.NetworkAccess is NetworkAccess.None)
	 	{
	 		throw new NoNetworkException();
	 	}
	 
	 	try
	 	{
	 		using var client = new RestClient(ApiModel.URI);
	 		var request = new RestRequest($"v2/plukliste/updateshowdetails?pakkeId={artID}&hideDetails={hideDetails}");
	 		request.AddHeader("Authorization", Settings.BasicAuthHeader);
	 		var response = await client.ExecuteAsync(request);
	 		if (response.StatusCode == System.Net.HttpStatusCode.OK)
	 		{
	 			// On OK the requested flag is echoed back; otherwise the method returns its
	 			// negation, so a failed request for true yields false.
	 			return hideDetails;
	 		}
	 	}
	 	catch (Exception e)
	 	{
	 		Console.WriteLine(e.Message);
	 	}

		 return !hideDetails;
	 }

	 public static async Task<bool> Close(int actualRouteId)
	 {
		 if (Connectivity.NetworkAccess is NetworkAccess.None)
		 {
			 throw new NoNetworkException();
		 }
	 
		 try
		 {
			 using var client = new RestClient(ApiModel.URI);
			 var request = new RestRequest($"v2/plukliste/close?actualrouteId={actualRouteId}&bruger={Settings.Username}");
			 request.AddHeader("Authorization", Settings.BasicAuthHeader);
			 var response = await client.ExecuteAsync(request);
			 if (response.StatusCode == System.Net.HttpStatusCode.OK)
			 {
				 return true;
			 }
		 }
		 catch (Exception e)
		 {
			 Console.WriteLine(e.Message);
		 }

		 return false;
	 }

	 public static async Task<int> GetLaveringsStatus(int actualRouteId)
	 {
		 if (Connectivity.NetworkAccess is NetworkAccess.None)
		 {
			 throw new NoNetworkException();
		 }
	 
		 try
		 {
			 var url = ApiModel.URI;
			 // This client has no base URI, so the request path below carries the full address
			 // built from ApiModel.URI.
			 using var client = new RestClient();
	 
			 var request = new RestRequest($"{url}v2/plukliste/getleveringsstatus?actualrouteId={actualRouteId}");
			 request.AddHeader("Authorization", Settings.BasicAuthHeader);
	 
			 var response = await client.ExecuteAsync(request);
			 if (response.StatusCode == System.Net.HttpStatusCode.OK)
			 {
				 var status = JsonConvert.DeserializeObject<int>(response.Content);
				 return status;
			 }
		 }
		 catch (Exception e)
		 {
			 Console.WriteLine(e.Message);
		 }

		 // A non-OK response or a caught exception yields 0.
		 return 0;
	 }
}
