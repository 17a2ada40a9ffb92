/*
 * Part of the view model behind the assessment editing screen. It sets up services, defaults and
 * commands, posts part-rate values to the server, refreshes a stored login token, edits the
 * evaluation number and jumps the carousel to a chosen plot. Most refresh methods follow one path:
 * work out whether columns are editable from the owner and the date, rebuild the organism grid
 * through AddDataOrganims, recompute IconUpload from app settings and connectivity, then call
 * UpdateSettingAssessment and SetPartRates. SetPartRates stores pending part rates locally when
 * the server can't be reached; when it can, SavePartRatesPen posts each one through
 * GoSavePartRate. The methods share Assesment, DateAssessment, IconUpload, _iconAddOrgPre and
 * IsWaiting.
 */
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Interfaces.Speech;
using MiroLix.Models;
using MiroLix.Models.AppSettings;
using Microsoft.AppCenter.Crashes;
using Mopups.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.Maui.Platform;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        #region Method
        /// <summary>
        /// Sends one part-rate value for an assessment and returns true only when the server
        /// answers with Entity.success. It returns false without posting when the API URL can't be
        /// reached. It also returns false after showing an alert when the server reports failure,
        /// and when any exception is thrown, which is logged and tracked.
        /// </summary>
        public async Task<bool> GoSavePartRate(long idAssessment, long idPartRate, long valuePR)
        {
            try
            {
                // A new ApiService replaces the shared apiService field, which other methods in
                // this class also use for connection checks.
                apiService = new ApiService();
                var url = Application.Current.Resources["UrlAPI"].ToString();
                var connection = await apiService.CheckConnectionAsync(url);
                if (!connection)
                {

                    return false;
                }

                // Logs in again with the last stored credentials only when there is no cookie
                // container or it holds no cookies. A missing stored password becomes an empty
                // string.
                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    var url1 = Application.Current.Resources["UrlAPI"].ToString();
                    var prefix1 = Application.Current.Resources["PrefAPI"].ToString();
                    var UserName = Preferences.Get("LastUserName", "");
                    var Pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url1, prefix1, "/auth/login/", UserName, Pass);
                    Uri uri = new Uri(url1 + prefix1 + "/auth/login/");
                    var listCookie = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
                }
                MultipartFormDataContent multipartFormContent;
                // The server reads the fields assessment, part_rated and value. For example, ids
                // 12 and 7 with value 3 are sent as the strings "12", "7" and "3".
                multipartFormContent = new MultipartFormDataContent
                    {
                            {new StringContent(idAssessment.ToString()),"assessment"},
                            {new StringContent(idPartRate.ToString()),"part_rated"},
                            {new StringContent(valuePR.ToString()),"value"}

                        };
                var service = DependencyService.Get<Common.Interfaces.IApiService>();

                Response responsemessage2 = await _restClientService.PostAsync<Response>("/edit/assessment_subsamples/", multipartFormContent);

                // A null response would throw here and land in the catch below, which also returns
                // false.
                if (!responsemessage2.Entity.success)
                {
                    await Application.Current.MainPage.CustomDisplayAlert("Error change subsamples", "Fail in the change try again", "ACCEPT");
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return false;
            }
        }
        /// <summary>
        /// Requests a token with the last stored user name and password. On failure it returns
        /// false and changes nothing. On success it puts the token on the MainViewModel singleton
        /// and writes the credentials back under both the plain and the "Last" keys. There is no
        /// catch here, so exceptions from the request or the cast reach the caller.
        /// </summary>
        public async Task<bool> GetToken()
        {
            var UserNam = Preferences.Get("LastUserName", "");
            var Pass2 = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
            var url = Application.Current.Resources["UrlAPI"].ToString();
            TokenRequest tokenRequest = new TokenRequest
            {
                username = UserNam,
                password = Pass2
            };
            var prefix = Application.Current.Resources["PrefAPI"].ToString();
            var responsetoken = await ApiService.GetTokenAsync(url, prefix, "/auth/login/", tokenRequest);
            if (!responsetoken.IsSuccess)
            {
                return false;
            }

            // Result is cast directly, so any object other than a TokenResponse throws
            // InvalidCastException.
            TokenResponse token = (TokenResponse)responsetoken.Result;
            var main = MainViewModel.GetInstance();
            main.Token = token;
            main.Usarname = Preferences.Get("LastUserName", "");
            Preferences.Set("UserName", UserNam);
            await SecureStorage.Default.SetAsync("Password", Pass2);
            Preferences.Set("LastUserName", UserNam);
            await SecureStorage.Default.SetAsync("LastPassword", Pass2);
            return true;
        }

        /// <summary>
        /// Acts only when the server can't be reached. It adds each predefined evaluation stored
        /// locally for this assessment, rebuilds the view, clears the popup flag and closes the
        /// popup. When the server is reachable, this method does nothing.
        /// </summary>
        public async Task AddPredAss()
        {
            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);

            if (!connection)
            {
                List<PredefinedEvaluationBD> localPredefinedEvaluation = await dataService.GetPredefinedEvaluationAss(Assesment.Id);
                foreach(PredefinedEvaluationBD predefined in localPredefinedEvaluation)
                {
                    AddPredefiedAssessment(predefined); 
                }
                 
                // The full rebuild runs after every predefined evaluation has been added, so the
                // grid shows them all at once.
                await EditAssessmentViewModelNew(Assesment, trial);
                 isPopupAddOrganism = false;
                await TryPopAsyncMopupService();
            }

        }

        /// <summary>
        /// When the server is reachable, it finds the earlier assessment of the same trial from the
        /// local database and loads its samples. gettingPrevValues is true only while that load
        /// runs.
        /// </summary>
        public async Task getValuesAssAnt()
        {
            
            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);
            if (connection)
            {
                Assesment prevAssssment = await dataService.GetPreviusAssessmentsBD(assesment.TrialId, assesment.EvDate);
                gettingPrevValues = true;
                await GetSamplesSer(prevAssssment.Id, prevAssssment.TrialId, prevAssssment.EvNumber, prevAssssment.Use, prevAssssment.EvDate);
                gettingPrevValues = false;
            }
        }

        public bool isSampleImages = true;

        private string _colorCarrusel = "#fff";
        public List<Assesment> ListAssessment = new List<Assesment>();
        private string ssuPR = "";

        long numBlock = 1;
        long numColumnNumber = 1;

        long numPlotCom = 1;
        long numSampCom = 1;

        private List<string> AllListElment = new List<string>();

        private object m_Locker= new object();

        #endregion

        private string _txtChangeSamGen = "Change to General images/videos";

        private bool _isYesEdit = true;
        private bool _visibleChecImg = true;

        public string AllNumber = "";
        public List<MyEntry> listEntry = new List<MyEntry>();

        /// <summary>
        /// Resolves the services, sets defaults, builds the commands and starts the first data
        /// loads. Any exception is logged and tracked. The steps after the failing one don't run,
        /// so commands created later in the block stay unset.
        /// </summary>
        public EditAssessmentViewModel(Models.Assesment assesment, Models.Trial trial)
        {
            try
            {              
                _restClientService = ServiceHelper.GetService<IRestClientService>();
                _preferencesService = ServiceHelper.GetService<IPreferencesService>();
                _platformService = ServiceHelper.GetService<ICustomPlatformService>();

                _speechPlatformService = ServiceHelper.GetService<ISpeechPlatformService>();
                _trialPositionService = ServiceHelper.GetService<ITrialPositionService>();
                _appSettingsService = ServiceHelper.GetService<IAppSettingsService>();

                VisibleKey = false;                
                isUploadAnalysis = false;
                EditAssessmentClass dateAssessment = new EditAssessmentClass();
                IsWaiting = true;
                dateAssessment.VisibleNotas = false;
                PendingUpladComb = false;
                DateAssessment = dateAssessment;
                apiService = new ApiService();
                dataService = DataService.Instance;

                Assesment = assesment;
                this.trial = trial;

                // Max throws InvalidOperationException when trial.Plots is empty. That sends the
                // constructor straight to the catch, before any command is created.
                maxBlock = trial.Plots.Max(x => x.Block);
                maxColumnNumber = trial.Plots.Max(x => x.ColumnNumber);

                 ValueSampleSize ="";
                 ValueSubSampleSize="";
                 ValueGsFrom="";
                 ValueGsto="";

                ImageFullScreen = "ic_fullscreen.png";
                RowCarrusel = "1";
                RowSpanCarrusel = "1";
                isUploadAnalysis = false;
                // Runs as async void, so it keeps going alongside the rest of the constructor. Its
                // own catch handles its errors.
                TryGetValuesPreviousAsessment();

                // Analysis is enabled for today or any earlier date. For example, yesterday gives
                // true and tomorrow gives false.
                IsEnabledAssessmentAnalisys = assesment.EvDate.Date <= DateTime.Now.Date;

                // The camera icon and the add icon are set only when the evaluation date is today.
                // Any other date gets the fullscreen icon and no add icon.
                if (Assesment.EvDate.Date != DateTime.Now.Date)
                {
                    IconCamara = "ic_fullscreen.png";
                    _iconAddOrgPre = "";
                }
                else
                {
                    IconCamara = "ic_camera";
                    _iconAddOrgPre = "ic_add_circle_outline";

                }

                // Started without awaiting. Its popup handling and rebuild can finish after the
                // constructor returns.
                AddPredAss();
                var userName = Preferences.Get("UserName", "");
                // Overrides the add icon chosen above. It stays only when the current user owns
                // the assessment and the date isn't in the past. Here the owner is compared with
                // the "UserName" preference, not "LastUserName".
                if (assesment.User != userName || Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    _iconAddOrgPre = "";
                }
                else
                {
                    _iconAddOrgPre = "ic_add_circle_outline";
                }

                // False only when the date is more than four days before today. For example, with
                // today the 10th, the 5th gives false (5 < 6) and the 6th gives true.
                bool isLongTime = true;
                if (Assesment.EvDate.Date < DateTime.Now.Date.AddDays(-4))
                {
                    isLongTime = false;
                }

                AddDataOrganims(false, isLongTime, assesment.EvNumber);
                // The async lambdas let the Command delegates run awaited work. Exceptions in
                // those tasks aren't caught by this constructor.
                comHearMap = new Command(() => GoHeadMap());
                comListAss = new Command(() => GoEditAssAnalysis());
                comUpload = new Command(() => goUpload());
                comCombination = new Command(async () => await goCombination());
                goCamera = new Command(async () => await GoToCamera());
                commChangeSampleGeneral = new Command(async () => await GoChangeSampleGeneral() );
                commSetting = new Command(async () => await GoCommSetting());
                commSamplesDetails = new Command(() => GoSamplesDetails());
                commDeleteImages = new Command(async () => await DeleteAllSampleAssessment());
                commUpdateImages = new Command(async () => await UpdateImagesAssessment());
                commUpdateGeneralViewsAssessment = new Command(async () => await UpdateGeneralViewsAssessment());
                butCancelUpload = new Command(async () => await goCancelUpload());
                selectPlotCarrusel = new Command(async () => await GoSelectPlotCarrusel());
                selectSampleCarrusel = new Command(async () => await GoSelectSampleCarrusel());
                selectPRCarrosuel = new Command(async () => await GoSelectPRCarrosuel());
                IconUpload = "ic_upload.png";

                // Async void, so its icon choice can land after the default set just above and
                // replace it.
                UpdateIconUpload(assesment);
                


                // These calls return tasks that aren't awaited, so their failures don't reach this
                // catch.
                UpdateSettingAssessment(true);
                SetPartRates(Assesment.Id);

                UpdateAllPredefinedEvaluations();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Loads the previous assessment's values only for an assessment dated today and only when
        /// the app setting allows it. getValuesAssAnt is started without awaiting.
        /// </summary>
        private async void TryGetValuesPreviousAsessment()
        {
            try
            {
                AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();

                if (assesment.EvDate.Date == DateTime.Now.Date)
                {
                    if (appSettingsDataModel.ShowEvaluationsOfPreviousAssessment)
                    {
                        getValuesAssAnt();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Decides the upload icon. Offline mode always gives the off icon. Otherwise, in
        /// Wi-Fi-only mode a missing Wi-Fi profile gives off. Otherwise, having neither cellular
        /// nor Wi-Fi gives off. A cancelled assessment overrides all of these with the cancel icon.
        /// It never sets the normal icon itself, so when nothing matches the current value stays.
        /// </summary>
        private async void UpdateIconUpload(Models.Assesment assesment)
        {

            AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();


            if (appSettingsDataModel.OfflineModeIsEnabled == true)
            {
                IconUpload = "ic_upload_off.png";
            }
            else
            if (appSettingsDataModel.UploadImagesOnlyWithWifi == true)
            {
                if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    IconUpload = "ic_upload_off.png";
                }
            }
            else
            {

                // For example, with Wi-Fi-only off and only a cellular profile, the icon is left
                // unchanged.
                var profiles = Connectivity.ConnectionProfiles;
                if (!profiles.Contains(ConnectionProfile.Cellular) && !profiles.Contains(ConnectionProfile.WiFi))
                {
                    IconUpload = "ic_upload_off.png";
                }
            }

            if (assesment.CancelAssessment)
            {
                IconUpload = "ic_cancel.png";
            }
        }
        /// <summary>
        /// Refreshes the whole screen. Columns are editable only when the "UserName" preference
        /// matches the owner and the date isn't past. It rebuilds the grid, resets the upload icon
        /// before applying the same rules as UpdateIconUpload, then reloads the settings and part
        /// rates in order.
        /// </summary>
        public async Task UpdateDatasNow()
        {
            var UserName = Preferences.Get("UserName", "");
            var isEnableChangeColumn = Assesment.User == UserName;
            if (Assesment.EvDate.Date < DateTime.Now.Date)
            {
                isEnableChangeColumn = false;
            }
            await AddDataOrganims(false, isEnableChangeColumn, Assesment.EvNumber);
            IconUpload = "ic_upload.png";

            AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();


            if (appSettingsDataModel.OfflineModeIsEnabled == true)
            {
                IconUpload = "ic_upload_off.png";
            }
            else
            if (appSettingsDataModel.UploadImagesOnlyWithWifi == true)
            {
                if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    IconUpload = "ic_upload_off.png";
                }
            }
            else
            {

                var profiles = Connectivity.ConnectionProfiles;
                if (!profiles.Contains(ConnectionProfile.Cellular) && !profiles.Contains(ConnectionProfile.WiFi))
                {
                    IconUpload = "ic_upload_off.png";
                }
            }

            if (assesment.CancelAssessment)
            {
                IconUpload = "ic_cancel.png";
            }

            await UpdateSettingAssessment(true);
            await SetPartRates(Assesment.Id);

        }

      

       

        /// <summary>
        /// Offline, it saves each pending part rate locally. After a successful save it rebuilds
        /// the grid with that value; after a failed one it rebuilds without it. Online, it hands
        /// off to SavePartRatesPen. A null list does nothing. The grid is rebuilt once per pending
        /// entry.
        /// </summary>
        public async Task SetPartRates(long idAss)
        {
            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);
            if (!connection)
            {

                List<PartRatePen> partsRates = await dataService.GetPartRatePen(idAss);

                if (partsRates != null)
                {
                    var UserName = Preferences.Get("LastUserName", "");
                    var isEnableChangeColumn = Assesment.User == UserName;
                    if (Assesment.EvDate.Date < DateTime.Now.Date)
                    {
                        isEnableChangeColumn = false;
                    }
                    var evaluationNumber = Assesment.EvNumber;
                    foreach (PartRatePen partRate in partsRates)
                    {
                        if (await dataService.SavePartRatePen(partRate.IdAssessment, partRate.IdPartRated, partRate.Resul))
                        {
                            await AddDataOrganims(false, isEnableChangeColumn, evaluationNumber, partRate.IdPartRated, partRate.Resul);
                        }
                        else
                        {
                            await AddDataOrganims(false, isEnableChangeColumn, evaluationNumber);
                        }
                    }

                }

            }
            else
            {
                await SavePartRatesPen(Assesment.Id);
            }

        }
        /// <summary>
        /// Runs only when the server is reachable. It posts each pending part rate through
        /// GoSavePartRate and rebuilds the grid, with the value on success and without it on
        /// failure. It then copies the value into every combination, in every crop and organism,
        /// whose rated part has the same id. That copy happens whether or not the post succeeded.
        /// </summary>
        public async Task SavePartRatesPen(long idAss)

        {

            var url = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(url);
            if (connection)
            {
                List<PartRatePen> partsRates = await dataService.GetPartRatePen(idAss);

                if (partsRates != null)
                {
                    var UserName = Preferences.Get("LastUserName", "");
                    // Editability here depends only on ownership. Unlike the other refresh paths,
                    // there is no past-date check.
                    bool isEnableChangeColumn = Assesment.User == UserName;
                    var evaluationNumber = Assesment.EvNumber;
                    foreach (PartRatePen partRate in partsRates)
                    {
                        if (await GoSavePartRate(Assesment.Id, partRate.IdPartRated, partRate.Resul))
                        {
                            await AddDataOrganims(false, isEnableChangeColumn, evaluationNumber, partRate.IdPartRated, partRate.Resul);
                        }
                        else
                        {
                            await AddDataOrganims(false, isEnableChangeColumn, evaluationNumber);
                        }

                        foreach (Crop crop in Assesment.Crops)
                        {
                            foreach (Organism organism in crop.Organisms)
                            {

                                foreach (Combination combination in organism.Combinations)
                                {
                                    // More than one combination can share a rated part, and each
                                    // matching one receives the value.
                                    if (combination.PartRated.Id == partRate.IdPartRated)
                                    {

                                        combination.Subsamples_number = partRate.Resul;
                                    }

                                }

                            }
                        }

                    }

                }

            }
        }

        /// <summary>
        /// Full refresh used after local changes. IsWaiting is true from the start and is reset to
        /// false only when every step succeeds. It passes false to UpdateSettingAssessment, where
        /// the other refresh paths pass true.
        /// </summary>
        public async Task EditAssessmentViewModelNew(Models.Assesment assesment, Models.Trial trial)
        {
            try
            {
                IsWaiting = true;

                isUploadAnalysis = false;
                if (Assesment.EvDate.Date != DateTime.Now.Date)
                {
                    IconCamara = "ic_fullscreen.pn";
                    _iconAddOrgPre = "";
                }
                else
                {
                    IconCamara = "ic_camera";
                    _iconAddOrgPre = "ic_add_circle_outline";
                }

                var UserName = Preferences.Get("LastUserName", "");
                var isEnableChangeColumn = assesment.User == UserName;
                if (Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    isEnableChangeColumn = false;
                }

                // The add icon is shown only to the owner, and only for today or a later date.
                if (assesment.User != UserName || Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    _iconAddOrgPre = "";
                }
                else
                {
                    _iconAddOrgPre = "ic_add_circle_outline";
                }


                await AddDataOrganims(false, isEnableChangeColumn, assesment.EvNumber);
                IconUpload = "ic_upload.png";

                AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();


                if (appSettingsDataModel.OfflineModeIsEnabled == true)
                {
                    IconUpload = "ic_upload_off.png";
                }
                else
                if (appSettingsDataModel.UploadImagesOnlyWithWifi == true)
                {
                    if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    {
                        IconUpload = "ic_upload_off.png";
                    }
                }
                else
                {

                    var profiles = Connectivity.ConnectionProfiles;
                    if (!profiles.Contains(ConnectionProfile.Cellular) && !profiles.Contains(ConnectionProfile.WiFi))
                    {
                        IconUpload = "ic_upload_off.png";
                    }
                }
                if (assesment.CancelAssessment)
                {
                    IconUpload = "ic_cancel.png";
                }
                // The settings are reloaded before the part rates, in the same order the other
                // refresh paths use.
                await UpdateSettingAssessment(false);
                await SetPartRates(assesment.Id);

                IsWaiting = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Same refresh as EditAssessmentViewModelNew, except that IsWaiting is cleared early
        /// instead of at the end, and UpdateSettingAssessment gets true.
        /// </summary>
        public async Task EditAssessmentViewModelCam(Models.Assesment assesment, Models.Trial trial)
        {
            try
            {
                isUploadAnalysis = false;
                if (Assesment.EvDate.Date != DateTime.Now.Date)
                {
                    IconCamara = "ic_fullscreen.pn";
                    _iconAddOrgPre = "";
                }
                else
                {
                    IconCamara = "ic_camera";
                    _iconAddOrgPre = "ic_add_circle_outline";
                }
                IsWaiting = false;
                var UserName = Preferences.Get("LastUserName", "");
                var isEnableChangeColumn = assesment.User == UserName;
                if (Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    isEnableChangeColumn = false;
                }

                if (assesment.User != UserName || Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    _iconAddOrgPre = "";
                }
                else
                {
                    _iconAddOrgPre = "ic_add_circle_outline";
                }

                await AddDataOrganims(false, isEnableChangeColumn, assesment.EvNumber);
                IconUpload = "ic_upload.png";

                AppSettingsDataModel appSettingsDataModel = await _appSettingsService.GetAppSettings();
                if (appSettingsDataModel.OfflineModeIsEnabled == true)
                {
                    IconUpload = "ic_upload_off.png";
                }
                else
                if (appSettingsDataModel.UploadImagesOnlyWithWifi == true)
                {
                    if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    {
                        IconUpload = "ic_upload_off.png";
                    }
                }
                else
                {

                    var profiles = Connectivity.ConnectionProfiles;
                    if (!profiles.Contains(ConnectionProfile.Cellular) && !profiles.Contains(ConnectionProfile.WiFi))
                    {
                        IconUpload = "ic_upload_off.png";
                    }
                }
                if (assesment.CancelAssessment)
                {
                    IconUpload = "ic_cancel.png";
                }
                await UpdateSettingAssessment(true);
                await SetPartRates(assesment.Id);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rebuilds only the organism grid, with the owner and past-date rule. Icons, settings and
        /// part rates are left untouched.
        /// </summary>
        public async Task EditAssessmentViewNew()
        {
            try
            {
                var UserName = Preferences.Get("LastUserName", "");
                var isEnableChangeColumn = Assesment.User == UserName;
                if (Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    isEnableChangeColumn = false;
                }
                await AddDataOrganims(false, isEnableChangeColumn, Assesment.EvNumber);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Toggles the notes panel by passing the opposite of the current VisibleNotas. Owners can
        /// still edit for four days after the date. For example, today the 10th and a date of the
        /// 6th still gives true.
        /// </summary>
        public async Task GoNotesCommand()
        {
            var UserName = Preferences.Get("LastUserName", "");
            var isEnableChangeColumn = Assesment.User == UserName;
            if (Assesment.EvDate.Date < DateTime.Now.Date.AddDays(-4))
            {
                isEnableChangeColumn = false;
            }
            await AddDataOrganims(!DateAssessment.VisibleNotas, isEnableChangeColumn, Assesment.EvNumber);
        }

        /// <summary>
        /// Copies the edited comment to the assessment, rebuilds the grid with notes hidden and
        /// then saves. Editability here checks only the four-day window, not ownership.
        /// </summary>
        public async Task GoSaveNotesCommand()
        {

            var UserName = Preferences.Get("LastUserName", "");
            Assesment.Comment = DateAssessment.Comment;
            var isEnableChangeColumn = true;
            if (Assesment.EvDate.Date < DateTime.Now.Date.AddDays(-4))
            {
                isEnableChangeColumn = false;
            }
            // The camera and add icons follow the same today-only rule as in the constructor.
            if (Assesment.EvDate.Date != DateTime.Now.Date)
            {
                IconCamara = "ic_fullscreen.png";
                _iconAddOrgPre = "";
            }
            else
            {
                IconCamara = "ic_camera";
                _iconAddOrgPre = "ic_add_circle_outline";
            }
            await AddDataOrganims(false, isEnableChangeColumn, Assesment.EvNumber);
            // Saving runs after the rebuild, so the grid shows the new state even if the save
            // fails.
            await GoSaveAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment);
        }



        /// <summary>
        /// Shows a fixed warning that an update is still waiting on the server.
        /// </summary>
        public async Task ShowMessageComm()
        {
            await Application.Current.MainPage.CustomDisplayAlert("Warning", "Updating is pending in the server", "Accept");
        }


        /// <summary>
        /// Lets the owner change the three-character evaluation number, on or after the assessment
        /// date. Past dates and other users return without a message. A cancelled prompt returns
        /// null and does nothing. The new code is uppercased, shown and saved. When the save fails,
        /// the old code is restored and the grid is rebuilt.
        /// </summary>
        public async Task GoSelectCode()
        {


            if (Assesment.EvDate.Date < DateTime.Now.Date)
            {
                return;
            }

            string userN = Preferences.Get("LastUserName", "");
            if (Assesment.User != userN)
            {

                return;
            }

            var oldEvNumber = Assesment.EvNumber;

            // The prompt limits input to 3 characters and starts with the current code.
            string result = await Application.Current.MainPage.DisplayPromptAsync("Eval. number", "", "ACCEPT", "CANCEL", Assesment.EvNumber, 3, null, Assesment.EvNumber);
            if (result != null)
            {
                if (result != null)
                {
                    // Count() counts characters. Shorter input, such as "A1", brings up the length
                    // alert.
                    if (result.Count() == 3)
                    {
                        // The comparison happens before uppercasing. For example, with an old code
                        // of "A01", typing "a01" still counts as a change and saves "A01" again.
                        if (oldEvNumber != result)
                        {

                            Assesment.EvNumber = result.ToUpper();

                            DateAssessment.Code = result.ToUpper();

                            var isEnableChangeColumn = Assesment.User == userN;
                            if (Assesment.EvDate.Date < DateTime.Now.Date)
                            {
                                isEnableChangeColumn = false;
                            }

                            await AddDataOrganims(DateAssessment.VisibleNotas, isEnableChangeColumn, Assesment.EvNumber);

                            // The old value is captured before the edit so that a failed save can
                            // roll back both Assesment and DateAssessment.
                            if (!await GoSaveAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment))
                            {
                                Assesment.EvNumber = oldEvNumber;
                                DateAssessment.Code = oldEvNumber;
                                isEnableChangeColumn = Assesment.User == userN;
                                if (Assesment.EvDate.Date < DateTime.Now.Date)
                                {
                                    isEnableChangeColumn = false;
                                }
                                await AddDataOrganims(DateAssessment.VisibleNotas, isEnableChangeColumn, Assesment.EvNumber);

                            }

                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.CustomDisplayAlert("Incorrect length", "Eval. number must be 3 characters", "ACCEPT");
                    }

                }
                 
              
            }
        }

       
       

        //#####################CARRUSEL###################


        public async Task GoSelectPlotCarrusel()
        {
            

            // Any error is tracked and shown to the user in an alert instead of being thrown.
            try
            {

                // Adds one entry per run of consecutive items with the same plot number, for
                // example "101 (Treat. number: 2)". Only neighbouring duplicates are merged, so a
                // plot that shows up again later in the list appears twice.
                var list = new List<string>();

                string pl = "";
                foreach (CarouselData data in MyDataSource)
                {

                    if (data.NumPlotCar.ToString() != pl)
                    {
                        list.Add(data.NumPlotCar.ToString() + " (Treat. number: " + data.TextTreat.ToString() + ")");
                        pl = data.NumPlotCar.ToString();
                    }
                }

                var Plots = await Application.Current.MainPage.CustomDisplayActionSheet("Select Plot number:", "Cancel", null, list.ToArray());
                // A dismissed sheet returns null, and the cancel button returns "Cancel". Both
                // leave the position unchanged.
                if (Plots == null)
                {
                    return;
                }
                if (Plots == "Cancel")
                {
                    return;
                }

                var i = 0;
                // Finds the first item of the chosen plot. For example, with plots 101, 101, 102,
                // choosing 102 gives i = 2. If nothing matches, i ends equal to the item count.
                foreach (CarouselData data in MyDataSource)
                {
                    // The plot number is the text before the last "(", trimmed. For example, "102
                    // (Treat. number: 3)" gives "102".
                    var n28 = Plots.LastIndexOf("(");
                    var pl28 = Plots.Substring(0, n28).Trim();
                    if (data.NumPlotCar.ToString() == pl28)
                    {
                        break;
                    }
                    i++;
                }

                this.MyPosition = i;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.CustomDisplayAlert("Error changePlotCarrusel", ex.Message, "ACCEPT");
            }

        }
    }
}
