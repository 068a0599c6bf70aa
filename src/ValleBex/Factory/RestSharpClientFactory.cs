/*
 * Builds a RestSharp client whose base address is ApiModel.URI and which asks for JSON replies.
 */
using ValleBex.Interfaces;
using ValleBex.Model;
using RestSharp;

namespace ValleBex.Factory;

public class RestSharpClientFactory : IRestClientFactory
{
    public RestClient CreateClient()
    {
        var options = new RestClientOptions()
        {
            BaseUrl = new Uri(ApiModel.URI)
        };
        var result = new RestClient(options);
        // Every request sent through the returned client carries this Accept header.
        result.AddDefaultHeader("Accept", "application/json");
        return result;
    }
}
