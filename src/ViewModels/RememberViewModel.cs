/*
 * Drives a password-reset request screen: the view binds Email, ErrorMens and IsRunning, and
 * RememberCommand runs Remember. Remember first checks that the server answers. It then requires
 * Email to be non-empty and to pass IsValidEmail. Only then does it send a GET carrying the email
 * as an escaped query parameter. The JSON reply is read as a Response: on failure its errors text
 * is shown and copied to ErrorMens, and on success a confirmation alert is shown and the page is
 * popped. IsRunning is set true on entry and set back to false on every path out.
 */
using MiroLix.Common.Services;
using MiroLix.Models;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.ComponentModel;
using System.Net.Http;
using Command = Microsoft.Maui.Controls.Command;

namespace MiroLix.ViewModels
{
    public class RememberViewModel : INotifyPropertyChanged
    {
        private string _email;
        private string _errorMens;
        private bool _isRunning;
        private ApiService apiService;

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    // PropertyChanged is raised only when the value really changes, so assigning
                    // the same text again does not refresh bindings.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email)));
                }
            }
        }

        public string ErrorMens
        {
            get { return _errorMens; }
            set
            {
                if (_errorMens != value)
                {
                    _errorMens = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ErrorMens)));
                }
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RememberViewModel()
        {
            apiService = new ApiService();
            // Email starts as an empty string rather than null; Remember treats both the same
            // through IsNullOrEmpty.
            Email = "";
        }

        public System.Windows.Input.ICommand RememberCommand
        {
            get
            {
                // Each read of the getter builds a new Command that runs Remember.
                return new Command(async () =>
                {
                    await Remember();
                });
            }
        }

        public bool IsValidEmail(string email)
        {

            // Null, empty or whitespace-only input is rejected before any regex work.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            // Normalize the domain
            try
            {
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                                      RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                // Tiempo de espera excedido al normalizar
                return false;
            }
            catch (ArgumentException)
            {
                // Dominio mal formado
                return false;
            }

            // Expresión regular para validar el formato de la dirección de correo
            string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

            try
            {
                // Validar la dirección de correo electrónico
                return Regex.IsMatch(email, emailPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                // Tiempo de espera excedido al validar el formato de correo
                return false;
            }
        

            // MatchEvaluator for the replace above: group 1 is the '@' and group 2 the whole
            // domain, so only the domain is swapped for its ASCII form.
            string DomainMapper(Match match)
            {
                // IdnMapping class with default property values.
                IdnMapping idn = new IdnMapping();

                string domainName = idn.GetAscii(match.Groups[2].Value);
                return match.Groups[1].Value + domainName;
            }
        }

        private async Task Remember()
        {
            IsRunning = true;
            // The base URL from the UrlAPI resource serves both the reachability check and the
            // request prefix.
            string url = Application.Current.Resources["UrlAPI"].ToString();

            // The connection check runs before validation, so an offline device gets the
            // connection alert even when Email is empty.
            bool isOnline = await apiService.CheckConnectionAsync(url);

            if (!isOnline)
            {
                await Application.Current.MainPage.DisplayAlert("Reset password failure", "There is no internet connection.", "Accept");
                IsRunning = false;
                return;
            }

            // Validation problems go only to ErrorMens, with no alert.
            if (string.IsNullOrEmpty(Email))
            {
                ErrorMens = "You must enter a Email";
                IsRunning = false;
                return;
            }
            else
            {
                if (!IsValidEmail(Email))
                {
                    ErrorMens = "Enter a valid email address.";
                    IsRunning = false;
                    return;
                }
            }

            try
            {
                using (var client = new HttpClient())
                {
                    using var content = new MultipartFormDataContent();
                    string prefApi = Application.Current.Resources["PrefAPI"].ToString();
                    // The URL is UrlAPI + PrefAPI + the fixed path, with the email passed through
                    // Uri.EscapeDataString so characters such as '+' or '@' survive in the query
                    // string.
                    var response = await client.GetAsync(url + prefApi + "/edit/password_change_ask" + "?email=" + Uri.EscapeDataString(Email));
                    var result1 = await response.Content.ReadAsStringAsync();
                    // The body is parsed whatever the HTTP status code; only the success flag
                    // picks the outcome, and a null result or null errors throws into the catch
                    // below.
                    var result = JsonConvert.DeserializeObject<Response>(result1);
                    if (!result.success)
                    {
                        // Every 'Error:' substring is removed before the text is shown and stored.
                        await Application.Current.MainPage.DisplayAlert("Password reset incorrect", result.errors.Replace("Error:", ""), "Accept");
                        ErrorMens = result.errors.Replace("Error:", "");
                        IsRunning = false;
                        return;
                    }
                    else
                    {
                        // The busy flag is cleared before the alert, and PopAsync returns to the
                        // previous page only after the alert is dismissed.
                        IsRunning = false;
                        await Application.Current.MainPage.DisplayAlert("Request processed", "An email to your " + Email + " address has been sent. Follow the instructions in it to continue the password reset process.", "Accept");
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }

                }
            }
            catch (Exception)
            {
                // Network, parsing and null failures all end here with the same generic alert.
                await Application.Current.MainPage.DisplayAlert("Password reset incorrect", "Fail in the recover password try again.", "Accept");
                IsRunning = false;
            }

        }



    }
}
