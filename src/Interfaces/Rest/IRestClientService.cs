/*
 * HTTP GET and POST returning the app's HttpResponse wrapper; generic overloads add a typed
 * response, and POST may include multipart form data.
 */
using MiroLix.Models.Http;

namespace MiroLix.Interfaces.Rest;

public interface IRestClientService
{
    Task<HttpResponse> GetAsync(string url);
    Task<HttpResponse<TResponse>> GetAsync<TResponse>(string url);
    Task<HttpResponse> PostAsync(string url);
    Task<HttpResponse<TResponse>> PostAsync<TResponse>(string url);
    Task<HttpResponse> PostAsync(string url, MultipartFormDataContent formData);
    Task<HttpResponse<TResponse>> PostAsync<TResponse>(string url, MultipartFormDataContent formData);
}
