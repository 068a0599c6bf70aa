/*
 * Contract for making RestSharp clients, which RestSharpClientFactory fulfils.
 */
using RestSharp;
namespace ValleBex.Interfaces;

public interface IRestClientFactory
{
    RestClient CreateClient();
}
