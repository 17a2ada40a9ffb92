using Microsoft.AppCenter.Crashes;
using MiroLix.Helpers;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;

namespace MiroLix.Common.Services
{
    /// <summary>
    /// Old-style REST calls that answer with a Response (IsSuccess, Message, Result). The posts go
    /// through IRestClientService, which builds UrlAPI + PrefAPI + controller and shares the
    /// session cookies, so urlBase, servicePrefix and handler only name what the callers set up.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// True when the device has internet access and the server at urlBase answers at all,
        /// whatever the status code.
        /// </summary>
        public async Task<bool> CheckConnectionAsync(string urlBase)
        {
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            try
            {
                using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                using var reply = await httpClient.GetAsync(urlBase);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the form to controller. A 2xx reply gives IsSuccess with the body read as T in
        /// Result; any other reply gives the server's text in Message.
        /// </summary>
        public static async Task<Response> GetListAsync<T>(string urlBase, string servicePrefix, string controller, MultipartFormDataContent form, HttpClientHandler handler)
        {
            try
            {
                var restClientService = ServiceHelper.GetService<IRestClientService>();
                var response = await restClientService.PostAsync<T>(controller, form);

                if (!response.IsSuccessful)
                {
                    return new Response
                    {
                        IsSuccess = false,
                        Message = response.TextResponse,
                    };
                }

                return new Response
                {
                    IsSuccess = true,
                    Result = response.Entity
                };
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Logs in with the request's user name and password as form fields; Result holds the
        /// TokenResponse.
        /// </summary>
        public static async Task<Response> GetTokenAsync(string urlBase, string servicePrefix, string controller, TokenRequest request)
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(request.username), "username" },
                { new StringContent(request.password), "password" }
            };

            return await GetListAsync<TokenResponse>(urlBase, servicePrefix, controller, form, null);
        }
    }
}
