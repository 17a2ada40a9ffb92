/*
 * Drives the login screen: it binds user name, password and a remember flag, and on login either
 * signs in against the server or falls back to offline mode. Offline, the entered credentials are
 * compared with the last pair that succeeded online. Online, a form post returns a token; the
 * credentials are then saved, with passwords kept in secure storage. On Android and iOS the
 * per-user SQLite file is matched or taken over. After that the database is opened, predefined
 * evaluation lists are fetched when missing or outdated, pending trial positions are uploaded,
 * trials are refreshed and the trials page is shown. The constructor restores or clears the
 * remembered credentials, and GetStoredSecretAsync moves any password still in plain preferences
 * into secure storage on first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using MiroLix.Views;
using System.IO;
using System.Linq;

using MiroLix.Common.Services;
using MiroLix.Models;
using MiroLix.Helpers;

using MopupsPopupPage = Mopups.Pages.PopupPage;
using MiroLix.Common;
using System.Net.Http.Headers;
using MiroLix.Models.Http;
using System.Runtime.CompilerServices;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;

namespace MiroLix.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        #region Services        
        /// <summary>
        /// Used only to test whether the API base URL is reachable before choosing the online or
        /// offline path.
        /// </summary>
        private readonly ApiService apiService;
        private bool isRunning;
        private bool isEnabled;
        private bool isRemember;
        /// <summary>
        /// Both services are resolved from ServiceHelper in the constructor; the rest client
        /// carries the login post and the predefined-list downloads.
        /// </summary>
        private readonly IRestClientService _restClientService;
        private readonly ITrialPositionService _trialPositionService;


        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public ICommand LoginCommand { get; }
        /// <summary>
        /// Each read of this property builds a new Command around RecoverPassword.
        /// </summary>
        public ICommand RecoverPasswordCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await RecoverPassword();
                });
            }
        }

        /// <summary>
        /// Sets a fresh RememberViewModel on the shared main view model before pushing the recovery
        /// page, so the page finds its model in place; both steps run on the main thread.
        /// </summary>
        private async Task RecoverPassword()
        {
            var mainViewModel = MainViewModel.GetInstance();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                mainViewModel.Remember = new RememberViewModel();
                Application.Current.MainPage.Navigation.PushAsync(new RememberLogin());
            });
        }


        #region Properties
        public string UserName { get; set; }
        /// <summary>
        /// Assigning this property directly raises no change notification; only Password below
        /// notifies bindings.
        /// </summary>
        public string password { get; set; }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password != value)
                {
                    password = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
                }
            }
        }
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }
        public bool IsRemember
        {
            get
            {
                return isRemember;
            }
            set
            {
                if (isRemember != value)
                {
                    isRemember = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRemember)));
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }
        #endregion


        public LoginViewModel()
        {
            try
            {
                _restClientService = ServiceHelper.GetService<IRestClientService>();
                _trialPositionService = ServiceHelper.GetService<ITrialPositionService>();

                // The method group binds to the parameterless Login overload, which reads UserName
                // and Password from the bound properties.
                LoginCommand = new Command(Login);
                apiService = new ApiService();
                isEnabled = true;

                if (!Preferences.ContainsKey("Remmember"))
                {
                    IsRemember = false;
                }
                else
                {
                    // The stored value is written by Login as IsRemember.ToString(), i.e. "True"
                    // or "False", so the upper-case compare accepts "True" and treats anything
                    // else as false.
                    if (Preferences.Get("Remmember", "").ToUpper() == "TRUE")
                    {
                        IsRemember = true;
                    }
                    else
                    {
                        IsRemember = false;
                    }
                }
                if (IsRemember)
                {
                    if (Preferences.ContainsKey("UserName"))
                    {
                        UserName = Preferences.Get("UserName", "");
                    }
                    // Started without await, so the constructor returns before the password is
                    // loaded. LoadRememberedPasswordAsync keeps any password the user typed in the
                    // meantime.
                    _ = LoadRememberedPasswordAsync();
                }
                else
                {
                    // Without remember, the saved user name is blanked and the password is dropped
                    // from both preferences and secure storage. LastUserName and LastPassword,
                    // used for offline login, are left as they are.
                    Preferences.Set("UserName", "");
                    Preferences.Remove("Password");
                    SecureStorage.Default.Remove("Password");
                    UserName = "";
                    Password = "";
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

        }

        private async Task LoadRememberedPasswordAsync()
        {
            try
            {
                var stored = await GetStoredSecretAsync("Password");
                // The stored value is applied only to an empty field, so typing during the
                // asynchronous load is not overwritten.
                if (string.IsNullOrEmpty(Password))
                {
                    Password = stored;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Migrates on read. If the key still exists in plain preferences it is removed there; a
        /// non-empty value is copied into secure storage and returned. Otherwise secure storage is
        /// read, and null becomes "". Example: preference Password="abc" gives secure storage "abc"
        /// and returns "abc"; the next call finds no preference and reads "abc" from secure
        /// storage.
        /// </summary>
        private static async Task<string> GetStoredSecretAsync(string key)
        {
            if (Preferences.ContainsKey(key))
            {
                var legacy = Preferences.Get(key, "");
                Preferences.Remove(key);
                if (!string.IsNullOrEmpty(legacy))
                {
                    await SecureStorage.Default.SetAsync(key, legacy);
                    return legacy;
                }
            }
            return await SecureStorage.Default.GetAsync(key) ?? "";
        }

        private static async Task StoreSecretAsync(string key, string value)
        {
            // Removing the preference copy first keeps GetStoredSecretAsync from later replacing
            // this value with an older plain one.
            Preferences.Remove(key);
            await SecureStorage.Default.SetAsync(key, value);
        }

        /// <summary>
        /// Makes nine sequential requests, three endpoints for each indication value 1, 2 and 3.
        /// Each successful reply with an entity is stored as JSON in preferences. A failed reply
        /// leaves that key as it was, and an exception skips every request after it.
        /// </summary>
        public async Task GetPredefinedEvaluations()
        {
            try
            {
                var controller = "/info/predefined_evaluations/";
                controller += "?indication=1";

                var response = await _restClientService.GetAsync<ResponsePredefinedEvaluations>(controller);
                if (response.IsSuccessful && response.Entity != null)
                {
                    Preferences.Set("Insecticides", JsonConvert.SerializeObject(response.Entity));
                }
                var controllerTypes = "/info/organism_types_by_indication/";
                controllerTypes += "?indication=1";
                var responseTypes = await _restClientService.GetAsync<ResponsePredefinedOrganismType>(controllerTypes);
                if (responseTypes.IsSuccessful && responseTypes.Entity != null)
                {
                    Preferences.Set("InsecticidesOrganismType", JsonConvert.SerializeObject(responseTypes.Entity));
                }

                var controllerCodes = "/info/organism_codes/";
                controllerCodes += "?indication=1";
                var responseCodes = await _restClientService.GetAsync<OrganismResponse>(controllerCodes);
                if (responseCodes.IsSuccessful && responseCodes.Entity != null)
                {
                    Preferences.Set("InsecticidesOrganismCode", JsonConvert.SerializeObject(responseCodes.Entity));
                }


                var controller2 = "/info/predefined_evaluations/";
                controller2 += "?indication=2";

                var response2 = await _restClientService.GetAsync<ResponsePredefinedEvaluations>(controller2);
                if (response2.IsSuccessful && response2.Entity != null)
                {
                    Preferences.Set("Hervicides", JsonConvert.SerializeObject(response2.Entity));
                }
                var controllerTypes2 = "/info/organism_types_by_indication/";
                controllerTypes2 += "?indication=2";
                var responseTypes2 = await _restClientService.GetAsync<ResponsePredefinedOrganismType>(controllerTypes2);
                if (responseTypes2.IsSuccessful && responseTypes2.Entity != null)
                {
                    Preferences.Set("HervicidesOrganismType", JsonConvert.SerializeObject(responseTypes2.Entity));
                }

                var controllerCodes2 = "/info/organism_codes/";
                controllerCodes2 += "?indication=2";
                var responseCodes2 = await _restClientService.GetAsync<OrganismResponse>(controllerCodes2);
                if (responseCodes2.IsSuccessful && responseCodes2.Entity != null)
                {
                    // Readers of the indication-2 organism codes must use this exact key spelling.
                    Preferences.Set("HevicidesOrganismCode", JsonConvert.SerializeObject(responseCodes2.Entity));
                }


                var controller3 = "/info/predefined_evaluations/";
                controller3 += "?indication=3";

                var response3 = await _restClientService.GetAsync<ResponsePredefinedEvaluations>(controller3);
                if (response3.IsSuccessful && response3.Entity != null)
                {
                    Preferences.Set("Fungicides", JsonConvert.SerializeObject(response3.Entity));
                }
                var controllerTypes3 = "/info/organism_types_by_indication/";
                controllerTypes3 += "?indication=3";
                var responseTypes3 = await _restClientService.GetAsync<ResponsePredefinedOrganismType>(controllerTypes3);
                if (responseTypes3.IsSuccessful && responseTypes3.Entity != null)
                {
                    Preferences.Set("FungicidesOrganismType", JsonConvert.SerializeObject(responseTypes3.Entity));
                }

                var controllerCodes3 = "/info/organism_codes/";
                controllerCodes3 += "?indication=3";
                var responseCodes3 = await _restClientService.GetAsync<OrganismResponse>(controllerCodes3);
                if (responseCodes3.IsSuccessful && responseCodes3.Entity != null)
                {
                    Preferences.Set("FungicidesOrganismCode", JsonConvert.SerializeObject(responseCodes3.Entity));
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Both values are replaced only when both are non-null. The call to Login() is not
        /// awaited, so its errors are handled inside Login and not by this catch.
        /// </summary>
        public async void Login(string userN, string pass)
        {
            try
            {
                if (userN != null && pass != null)
                {
                    UserName = userN;
                    Password = pass;
                }
                Login();                
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs in this order: validate the inputs, record the connection and remember preferences,
        /// then branch on server reachability. The offline branch checks the last successful
        /// credentials; the online branch authenticates, saves credentials, resolves the database
        /// file, opens the database and moves to the trials page.
        /// </summary>
        public async void Login()
        {            
            try
            {
                IsRunning = true;
                if (string.IsNullOrEmpty(UserName))
                {
                    IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert("Error", "You must enter an user", "Accept");
                    return;
                }

                if (string.IsNullOrEmpty(Password))
                {
                    IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert("Error", "You must enter an password", "Accept");
                    return;
                }


                // Only an existing key is reset to "0"; a missing one is not created.
                if (Preferences.ContainsKey("compesation"))
                {
                    Preferences.Set("compesation", "0");
                }

                IsEnabled = false;

                var request = new TokenRequest
                {
                    username = UserName,
                    password = Password
                };

                Preferences.Set("Connection", "new");
                // Written before the connection check, so the remember choice is saved even when
                // the login then fails.
                Preferences.Set("Remmember", IsRemember.ToString());

                var url = Application.Current.Resources["UrlAPI"].ToString();

                var mainViewModel = MainViewModel.GetInstance();
                mainViewModel.Usarname = UserName;

                // Offline login succeeds only when both LastUserName and LastPassword are
                // non-empty and equal the entered pair. For example, last online login "ana"/"x1"
                // accepts "ana"/"x1" and rejects "ana"/"x2" with the incorrect-credentials alert.
                bool connection = await apiService.CheckConnectionAsync(url);
                if (!connection)
                {
                    var UserName_Shared = "";
                    var Password_Shared = "";
                    if (Preferences.ContainsKey("LastUserName"))
                    {
                        UserName_Shared = Preferences.Get("LastUserName", "");
                    }
                    Password_Shared = await GetStoredSecretAsync("LastPassword");
                    IsEnabled = true;
                    if (Password_Shared != "" && UserName_Shared != "")
                    {
                        IsRunning = false;
                        if (UserName_Shared == UserName && Password_Shared == Password)
                        {
                            mainViewModel.Usarname = UserName;
                            await DataService.Instance.OpenOrCreateDB();
                            mainViewModel.Trials = new TrialsViewModel();
                            // The refresh flag is false here and true on the online path.
                            mainViewModel.Trials.GoRefresh(false);

                            await Application.Current.MainPage.DisplayAlert("App is working offline", "The App can not connect with the SelraVan server, it will work in offline mode", "Accept");
                            await Application.Current.MainPage.Navigation.PushAsync(new TrialsPage());
                            return;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Email or password incorrect", "Accept");
                            // Replacing MainPage with a new navigation page on LoginPage discards
                            // the current navigation stack and this view model's field values.
                            Application.Current.MainPage = new NavigationPage(new LoginPage())
                            {
                                BarBackgroundColor = ResourceHelper.GetResource<Microsoft.Maui.Graphics.Color>("PrimarySelravanColor")
                            };
                        }
                    }
                    else
                    {
                        IsRunning = false;
                        await Application.Current.MainPage.DisplayAlert("Error", "Email or password incorrect", "Accept");
                        Application.Current.MainPage = new NavigationPage(new LoginPage())
                        {
                            BarBackgroundColor = ResourceHelper.GetResource<Microsoft.Maui.Graphics.Color>("PrimarySelravanColor")
                        };
                        return;
                    }
                }
                else
                {
                    var prefix = Application.Current.Resources["PrefAPI"].ToString();
                    var response = await GetCookiesAsync(url, prefix, "/auth/login/", request.username, request.password);
                    IsEnabled = true;
                    // Any failure in GetCookiesAsync, including a network exception turned into a
                    // failed Response, is shown as incorrect email or password.
                    if (!response.IsSuccess)
                    {
                        IsRunning = false;
                        await Application.Current.MainPage.DisplayAlert("Error", "Email or password incorrect", "Accept");                        
                        Application.Current.MainPage = new NavigationPage(new LoginPage())
                        {
                            BarBackgroundColor = ResourceHelper.GetResource<Microsoft.Maui.Graphics.Color>("PrimarySelravanColor")
                        };
                        return;
                    }

                    // A successful Response carries the TokenResponse entity from the login post
                    // in Result.
                    var token = (TokenResponse)response.Result;
                    mainViewModel.Token = token;
                    mainViewModel.Usarname = UserName;

                    Preferences.Set("UserName", UserName);
                    // The password is saved whether or not remember is set; the constructor clears
                    // the Password copy on the next start when remember is off, while LastPassword
                    // stays for offline login.
                    await StoreSecretAsync("Password", Password);
                    Preferences.Set("LastUserName", UserName);
                    await StoreSecretAsync("LastPassword", Password);

                    string databasePath = "";
                    string action = "";



                    // The database folder is the parent of the personal documents folder. User
                    // names are recovered from .db3 file names by removing "SELRAVAN_" and ".db3",
                    // e.g. "SELRAVAN_ana.db3" gives "ana". The scan stops at the first file
                    // matching the current user.
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        var UserN = MainViewModel.GetInstance().Usarname;
                        string folderPath = Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)).FullName;
                        Directory.CreateDirectory(folderPath);
                        databasePath = folderPath;

                        var files = Directory.GetFiles(databasePath);
                        List<string> myListUser = new List<string>();
                        bool exitUser = false;
                        foreach (var file in files)
                        {
                            var filename = Path.GetFileName(file);
                            if (filename.Contains(".db3"))
                            {
                                var userDB = filename.Replace("SELRAVAN_", "");
                                userDB = userDB.Replace(".db3", "");
                                if (userDB == UserName)
                                {
                                    exitUser = true;
                                    break;
                                }
                                myListUser.Add(userDB);
                            }
                        }
                        // The user is asked which earlier user they were only when no file matches
                        // the current user and at least one other user file exists.
                        if (!exitUser && myListUser != null && myListUser.Count > 0)
                        {
                            IsRunning = false;
                            // This exact text is compared below to recognise the new-user option.
                            myListUser.Add("None, I am a new user");
                            action = await Application.Current.MainPage.CustomDisplayActionSheet("New username detected. Please, select which user you were before:", "Cancel", null, myListUser.ToArray());
                            if (action == null || action == "Cancel")
                            {
                                // A fresh, empty cookie container drops the session cookies set by
                                // the login post when the user backs out.
                                mainViewModel.cookies = new CookieContainer();
                                return;
                            }
                            if (action == "None, I am a new user")
                            {
                                var res = await Application.Current.MainPage.DisplayAlert("A new empty database will be created for you", "Are you sure?", "Yes", "No");
                                if (!res)
                                {
                                    mainViewModel.cookies = new CookieContainer();
                                    return;
                                }
                            }
                            else
                            {
                                var res = await Application.Current.MainPage.DisplayAlert(UserName + "'s database will be from now on your database.", "Are you sure?", "Yes", "No");
                                if (action == null)
                                {
                                    mainViewModel.cookies = new CookieContainer();
                                    return;
                                }
                                else
                                {
                                    if (res)
                                    {
                                        // Renames the chosen user's file to the current user's
                                        // name, so that user's data now sits under the current
                                        // user's file name.
                                        File.Move(Path.Combine(databasePath, $"SELRAVAN_{action}.db3"), Path.Combine(databasePath, $"SELRAVAN_{UserName}.db3"));
                                        File.Delete(Path.Combine(databasePath, action));
                                    }
                                    else
                                    {
                                        mainViewModel.cookies = new CookieContainer();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // Works like the Android selection, with one addition. A file named exactly
                    // "MiroLix.db3" is renamed to the current user's file, and the prompt is
                    // skipped.
                    if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                    {
                        string folderPath = Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments)).FullName;
                        databasePath = folderPath;
                        var files = Directory.GetFiles(databasePath);
                        List<string> myListUser = new List<string>();
                        bool exitUser = false;
                        bool migraton_Old = false;
                        foreach (var file in files)
                        {
                            var filename = Path.GetFileName(file);
                            if (filename.Contains(".db3"))
                            {
                                // The loop works over the file list taken before the rename, so
                                // the renamed file is not seen again in this scan.
                                if (filename == "MiroLix.db3")
                                {
                                    File.Move(Path.Combine(databasePath, $"MiroLix.db3"), Path.Combine(databasePath, $"SELRAVAN_{UserName}.db3"));
                                    File.Delete(Path.Combine(databasePath, "MiroLix.db3"));
                                    migraton_Old = true;
                                }
                                else
                                {
                                    var userDB = filename.Replace("SELRAVAN_", "");
                                    userDB = userDB.Replace(".db3", "");
                                    if (userDB == UserName)
                                    {
                                        exitUser = true;
                                        break;
                                    }
                                    myListUser.Add(userDB);
                                }
                            }
                        }
                        // The prompt is also skipped when the MiroLix.db3 rename happened in the
                        // scan above.
                        if (!migraton_Old && !exitUser && myListUser != null && myListUser.Count > 0)
                        {
                            IsRunning = false;
                            myListUser.Add("None, I am a new user");
                            action = await Application.Current.MainPage.CustomDisplayActionSheet("New username detected. Please, select which user you were before:", "Cancel", null, myListUser.ToArray());
                            if (action == null || action == "Cancel")
                            {
                                mainViewModel.cookies = new CookieContainer();
                                return;
                            }
                            if (action == "None, I am a new user")
                            {
                                var res = await Application.Current.MainPage.DisplayAlert("A new empty database will be created for you", "Are you sure?", "Yes", "No");
                                if (!res)
                                {
                                    mainViewModel.cookies = new CookieContainer();
                                    return;
                                }
                            }
                            else
                            {
                                var res = await Application.Current.MainPage.DisplayAlert(UserName + "'s database will be from now on your database.", "Are you sure?", "Yes", "No");
                                if (action == null)
                                {
                                    mainViewModel.cookies = new CookieContainer();
                                    return;
                                }
                                else
                                {
                                    if (res)
                                    {
                                        // Same rename as on Android: the chosen user's file takes
                                        // the current user's name.
                                        File.Move(Path.Combine(databasePath, $"SELRAVAN_{action}.db3"), Path.Combine(databasePath, $"SELRAVAN_{UserName}.db3"));
                                        File.Delete(Path.Combine(databasePath, action));
                                    }
                                    else
                                    {
                                        mainViewModel.cookies = new CookieContainer();
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    //CREO DIRECTORIO E BASE DE DATOS SQLITE (after the choice above, so the listing sees only existing files)
                    await DataService.Instance.OpenOrCreateDB();
                    // A new TrialsViewModel is set on the main view model before GoRefresh is
                    // called on it below.
                    mainViewModel.Trials = new TrialsViewModel();

                    //DESCARGO LAS PRE EVALUACIONES EN CASO DE NO EXISTIR EN PREFERENCES
                    if (!Preferences.ContainsKey("Insecticides") || !Preferences.ContainsKey("HervicidesOrganismType"))
                    {
                        await GetPredefinedEvaluations();
                    }
                    else
                    {
                        var predefined = JsonConvert.DeserializeObject<ResponsePredefinedEvaluations>(Preferences.Get("Insecticides", ""));
                        if (predefined.PredefinedEvaluations != null && predefined.PredefinedEvaluations.Count > 0)
                        {
                            if (predefined.PredefinedEvaluations[0].Predefined_Combintaions != null && predefined.PredefinedEvaluations[0].Predefined_Combintaions.Count > 0)
                            {
                                var sampleClass = predefined.PredefinedEvaluations[0].Predefined_Combintaions[0].Sample_class;
                                if (predefined.PredefinedEvaluations[0].Predefined_Combintaions[0].Sample_class < 1)
                                {
                                    await GetPredefinedEvaluations();
                                }
                            }
                        }
                    }
                    //check for trial position changed offline
                    _trialPositionService.UploadAllTrialPositionAsync();
                    //DESCARGO LOS TRIALS DESDE EL SERVER
                    mainViewModel.Trials.GoRefresh(true);
                    await Application.Current.MainPage.Navigation.PushAsync(new TrialsPage());
                    // The busy flag is cleared only after the trials page has been pushed.
                    IsRunning = false;
                }

            }
            catch (Exception exl)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exl);
            }


        }
        /// <summary>
        /// Builds a multipart form with username and password fields and posts it to the controller
        /// path through the rest client. urlBase, servicePrefix and controller are joined as-is
        /// only to build the URI whose cookies, from the main view model's container, have their
        /// names written to the console. The rest client's outcome is mapped to a Response: an
        /// entity on success, the response text on failure.
        /// </summary>
        public async Task<Response> GetCookiesAsync(string urlBase, string servicePrefix, string controller, string userN, string passwordN)
        {
            try
            {
                var content = new MultipartFormDataContent();

                HttpContent contUser = new StringContent(userN);
                HttpContent contPass = new StringContent(passwordN);

                content.Add(contUser, "username");
                content.Add(contPass, "password");


                string url = servicePrefix + controller;
                
                var response = await _restClientService.PostAsync<TokenResponse>(controller, content);

                var uri = new System.Uri(urlBase + url);

                foreach (System.Net.Cookie cookie in MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>())
                {
                    Console.WriteLine($"{cookie.Name}");
                }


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
                // An exception becomes a failed Response carrying its message, so callers check
                // IsSuccess instead of catching.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }

        }
    }
}
