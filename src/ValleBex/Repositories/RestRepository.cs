/*
 * Thin wrapper over one RestSharp client made by the injected factory. GET sends a bare request,
 * POST serializes the body as JSON, and both return the raw RestResponse without checking its
 * status.
 */
using ValleBex.Interfaces;
using ValleBex.Interfaces.Repositories;
using RestSharp;

namespace ValleBex.Repositories
{
    public class RestRepository : IRestRepository
    {
        private readonly RestClient _client;

        public RestRepository(IRestClientFactory restClientFactory)
        {
            _client = restClientFactory.CreateClient();
        }

        public async Task<RestResponse> GetAsync(string endpoint)
        {
            var request = new RestRequest(endpoint, Method.Get);
            return await _client.ExecuteAsync(request);
        }

        public async Task<RestResponse> PostAsync(string endpoint, object body)
        {
            var request = new RestRequest(endpoint, Method.Post);
            request.AddJsonBody(body);
            return await _client.ExecuteAsync(request);
        }
    }

}
