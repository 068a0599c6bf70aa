/*
 * Contract for sending POST requests with a body and GET requests to an endpoint.
 */
using RestSharp;

namespace ValleBex.Interfaces.Repositories;

interface IRestRepository
{
    Task<RestResponse> PostAsync(string endpoint, Object body);
    Task<RestResponse> GetAsync(string endpoint);
}
