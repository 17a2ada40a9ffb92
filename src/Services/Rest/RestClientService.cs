/*
 * Sends GET and POST requests to an API base read from application resources, with every client
 * built here sharing one cookie container held on MainViewModel. Redirects are not followed, so a
 * 302 Found is treated as an expired session. In that case the service logs in again with the
 * stored credentials and repeats the request once. If the retry still gets 302, it shows an alert,
 * replaces the main page with the login page and returns null. Other replies are wrapped in
 * HttpResponse, and the generic variants also read the body and deserialize it from JSON into
 * Entity.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using MiroLix.Helpers;
using MiroLix.Interfaces.Rest;
using MiroLix.Models.Http;
using MiroLix.ViewModels;
using MiroLix.Views;
using System.Net;

namespace MiroLix.Services.Rest
{
    public class RestClientService : IRestClientService
    {
        #region Constructor
        public RestClientService()
        {
        }
        #endregion

        #region Implementation Methods
        /// <summary>
        /// Non-generic GET: returns status and raw message without reading the body. A null result
        /// means the user was sent to the login page.
        /// </summary>
        public async Task<HttpResponse> GetAsync(string url)
        {

            using HttpClient httpClient = GetHttpClient();
            string baseUrl = GetBaseUrl();
            // requestUri is already absolute, so the client's BaseAddress does not change the
            // target; url is appended directly after PrefAPI.
            string requestUri = baseUrl + url;

            HttpResponseMessage httpResponse = await httpClient.GetAsync(requestUri);

            // A 302 reaches this code only because GetHttpClient turns off automatic redirects.
            if (httpResponse.StatusCode == HttpStatusCode.Found)
            {
                await TryRefreshUserSession();

                // Reuses the same client and cookie container, so any cookies the refresh left in
                // the shared container are sent on this single retry.
                httpResponse = await httpClient.GetAsync(requestUri);

                if (httpResponse.StatusCode == HttpStatusCode.Found)
                {
                    await (Application.Current.MainPage).DisplayAlert(
                    "Session has expired",
                    "You need to login again",
                    "Accept");

                    // The login page becomes the new root, discarding the current navigation
                    // stack.
                    Application.Current.MainPage = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                    };

                    return null;
                }
            }

            HttpResponse response = CreateResponse(httpResponse);

            return response;
        }

        /// <summary>
        /// Same session flow as the non-generic GET, but the body is also read and deserialized
        /// into Entity.
        /// </summary>
        public async Task<HttpResponse<TResponse>> GetAsync<TResponse>(string url)
        {
            using HttpClient httpClient = GetHttpClient();
            string baseUrl = GetBaseUrl();
            string requestUri = baseUrl + url;

            HttpResponseMessage httpResponse = await httpClient.GetAsync(requestUri);

            if (httpResponse.StatusCode == HttpStatusCode.Found)
            {
                await TryRefreshUserSession();

                httpResponse = await httpClient.GetAsync(requestUri);

                if (httpResponse.StatusCode == HttpStatusCode.Found)
                {
                    await (Application.Current.MainPage).DisplayAlert(
                    "Session has expired",
                    "You need to login again",
                    "Accept");

                    Application.Current.MainPage = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                    };

                    return null;
                }
            }

            HttpResponse<TResponse> response = await CreateResponse<TResponse>(httpResponse);

            return response;
        }

        /// <summary>
        /// POST with no body, using the same one-retry session flow as GET.
        /// </summary>
        public async Task<HttpResponse> PostAsync(string url)
        {
            using HttpClient httpClient = GetHttpClient();
            string baseUrl = GetBaseUrl();
            string requestUri = baseUrl + url;

            HttpResponseMessage httpResponse = await httpClient.PostAsync(requestUri, null);

            if (httpResponse.StatusCode == HttpStatusCode.Found)
            {
                await TryRefreshUserSession();

                httpResponse = await httpClient.PostAsync(requestUri, null);

                if (httpResponse.StatusCode == HttpStatusCode.Found)
                {
                    await (Application.Current.MainPage).DisplayAlert(
                    "Session has expired",
                    "You need to login again",
                    "Accept");

                    Application.Current.MainPage = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                    };

                    return null;
                }
            }

            HttpResponse response = CreateResponse(httpResponse);

            return response;
        }

        /// <summary>
        /// Bodiless POST whose reply body is deserialized into TResponse.
        /// </summary>
        public async Task<HttpResponse<TResponse>> PostAsync<TResponse>(string url)
        {
            using HttpClient httpClient = GetHttpClient();
            string baseUrl = GetBaseUrl();
            string requestUri = baseUrl + url;

            HttpResponseMessage httpResponse = await httpClient.PostAsync(requestUri, null);

            if (httpResponse.StatusCode == HttpStatusCode.Found)
            {
                await TryRefreshUserSession();

                httpResponse = await httpClient.PostAsync(requestUri, null);

                if (httpResponse.StatusCode == HttpStatusCode.Found)
                {
                    await (Application.Current.MainPage).DisplayAlert(
                    "Session has expired",
                    "You need to login again",
                    "Accept");

                    Application.Current.MainPage = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                    };

                    return null;
                }
            }

            HttpResponse<TResponse> response = await CreateResponse<TResponse>(httpResponse);

            return response;
        }

        /// <summary>
        /// Posts the multipart form; the same content object is sent again on the retry.
        /// </summary>
        public async Task<HttpResponse> PostAsync(string url, MultipartFormDataContent formData)
        {
            using HttpClient httpClient = GetHttpClient();
            string baseUrl = GetBaseUrl();
            string requestUri = baseUrl + url;

            HttpResponseMessage httpResponse = await httpClient.PostAsync(requestUri, formData);

            if (httpResponse.StatusCode == HttpStatusCode.Found)
            {
                await TryRefreshUserSession();

                httpResponse = await httpClient.PostAsync(requestUri, formData);

                if (httpResponse.StatusCode == HttpStatusCode.Found)
                {
                    await (Application.Current.MainPage).DisplayAlert(
                    "Session has expired",
                    "You need to login again",
                    "Accept");

                    Application.Current.MainPage = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                    };

                    return null;
                }
            }

            HttpResponse response = CreateResponse(httpResponse);

            return response;
        }

        /// <summary>
        /// Multipart POST whose reply body is deserialized into TResponse, with the same
        /// expired-session handling.
        /// </summary>
        public async Task<HttpResponse<TResponse>> PostAsync<TResponse>(string url, MultipartFormDataContent formData)
        {
            using HttpClient httpClient = GetHttpClient();
            string baseUrl = GetBaseUrl();
            string requestUri = baseUrl + url;

            HttpResponseMessage httpResponse = await httpClient.PostAsync(requestUri, formData);

            if (httpResponse.StatusCode == HttpStatusCode.Found)
            {
                await TryRefreshUserSession();

                httpResponse = await httpClient.PostAsync(requestUri, formData);

                if (httpResponse.StatusCode == HttpStatusCode.Found)
                {
                    await (Application.Current.MainPage).DisplayAlert(
                    "Session has expired",
                    "You need to login again",
                    "Accept");

                    Application.Current.MainPage = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor")
                    };

                    return null;
                }
            }

            HttpResponse<TResponse> response = await CreateResponse<TResponse>(httpResponse);

            return response;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Logs in again through the Login object on MainViewModel with the stored user name and
        /// password. Any failure is ignored, so the caller still retries, and the retry's status
        /// decides whether the user is sent to login.
        /// </summary>
        private async Task TryRefreshUserSession()
        {
            try
            {
                string apiUrl = Application.Current.Resources["UrlAPI"].ToString();
                string apiPref = Application.Current.Resources["PrefAPI"].ToString();
                string userName = Preferences.Get("LastUserName", "").ToString();
                // A missing user name or password becomes an empty string, so the login call still
                // runs.
                string password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                await MainViewModel.GetInstance().Login.GetCookiesAsync(apiUrl, apiPref, "/auth/login/", userName, password);
                Uri uri = new Uri(apiUrl + apiPref + "/auth/login/");
                var cookies = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
            }
            catch (Exception)
            {
            }
        }

        private string GetBaseUrl()
        {
            // UrlAPI and PrefAPI are joined without a separator, so the resource values must carry
            // their own slashes.
            string baseUrl = Application.Current.Resources["UrlAPI"].ToString();

            string urlPref = Application.Current.Resources["PrefAPI"].ToString();

            return baseUrl + urlPref;
        }
        /// <summary>
        /// Builds a new client and handler on every call, disposed by each caller's using; the only
        /// state kept across requests is the shared cookie container.
        /// </summary>
        private HttpClient GetHttpClient()
        {
            string baseUrl = Application.Current.Resources["UrlAPI"].ToString();

            string urlApi = Application.Current.Resources["PrefAPI"].ToString();

            HttpClientHandler clientHandler = new HttpClientHandler();
            clientHandler.UseCookies = true;

            // The container is created once on the shared view model and then reused by every
            // client.
            if (MainViewModel.GetInstance().cookies == null)
            {
                MainViewModel.GetInstance().cookies = new CookieContainer();
            }
            clientHandler.CookieContainer = MainViewModel.GetInstance().cookies;

            // Without this, a 302 would be followed automatically and the expired-session check in
            // each request method could never see it.
            clientHandler.AllowAutoRedirect = false;

            HttpClient httpClient = new HttpClient(handler: clientHandler)
            {
                BaseAddress = new Uri(baseUrl + urlApi)
            };

            return httpClient;
        }

        /// <summary>
        /// The body is not read here; callers get it through ResponseMessage.
        /// </summary>
        private HttpResponse CreateResponse(HttpResponseMessage httpResponse)
        {
            return new HttpResponse()
            {
                StatusCode = httpResponse.StatusCode,
                ResponseMessage = httpResponse,
                IsSuccessful = httpResponse.IsSuccessStatusCode
            };
        }

        private async Task<HttpResponse<TResponse>> CreateResponse<TResponse>(HttpResponseMessage httpResponse)
        {
            var response = new HttpResponse<TResponse>()
            {
                StatusCode = httpResponse.StatusCode,
                ResponseMessage = httpResponse,
                IsSuccessful = httpResponse.IsSuccessStatusCode
            };

            // The whole body is read as text so it can be kept in TextResponse even when
            // deserialization fails.
            string textResponse = await httpResponse.Content?.ReadAsStringAsync();

            if (!string.IsNullOrEmpty(textResponse))
            {
                response.TextResponse = textResponse;
                try
                {
                    // Nulls in the JSON and members unknown to TResponse are skipped instead of
                    // raising errors.
                    var jsonSerializerSettings = new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };
                    response.Entity = JsonConvert.DeserializeObject<TResponse>(textResponse, jsonSerializerSettings);
                }
                catch (Exception ex)
                {
                    // Invalid JSON for TResponse is reported to crash tracking; TextResponse keeps
                    // the raw body while Entity falls back to its default.
                    Crashes.TrackError(ex);
                    response.Entity = default(TResponse);
                }
            }
            else
            {
                // An empty body also gives the default Entity, for example null for a reference
                // type.
                response.Entity = default(TResponse);
            }

            return response;
        }

        #endregion
    }
}
