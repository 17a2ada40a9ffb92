/*
 * Holds the app-wide view model that keeps references to the page view models and reacts to
 * network changes by sending data stored locally while offline. The constructor registers the
 * object as the shared instance returned by GetInstance and subscribes to connectivity changes. On
 * a change, the handler refreshes login cookies if needed, starts trial position upload, sets the
 * edit page's upload icon and shows a five-second InfoPage banner unless certain pages are open.
 * It then syncs pending work in a fixed order: assessment copies, assessment uploads, part rates,
 * then GS changes. UpdateChagesOffline runs the same ordered sync on demand, and UpdatingData
 * makes sure only one AlertUpdatePopup is pushed per run and popped at its end or on failure.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.ViewModels.FixImages;
using MiroLix.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Networking;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;


namespace MiroLix.ViewModels;
/// <summary>
/// Shared through the static instance field. Child view models are assigned from outside, and the
/// sync code relies on TrialAssessments to reach the server and on EditAssessment to refresh the
/// open edit page.
/// </summary>
public class MainViewModel
{
    #region Attributes
    /// <summary>
    /// Last constructed MainViewModel. Every construction overwrites it in the constructor.
    /// </summary>
    private static MainViewModel? instance;
    private readonly IPreferencesService _preferencesService;
    /// <summary>
    /// Used to start uploading stored trial positions each time internet access is reported.
    /// </summary>
    private readonly ITrialPositionService _trialPositionService;
    /// <summary>
    /// Read on every banner request to check whether offline mode is enabled.
    /// </summary>
    private readonly IAppSettingsService _appSettingsService;
    #endregion

    #region Propeties
    public string? Usarname { get; set; }
    public LoginViewModel Login { get; set; }
    public TokenResponse? Token { get; set; }
    /// <summary>
    /// Login session cookies. When they are null as internet access returns, the handler calls
    /// Login.GetCookiesAsync with the stored credentials and then reads the cookies for the login
    /// address.
    /// </summary>
    public CookieContainer? cookies { get; set; }
    /// <summary>
    /// Stays null until the trials view model is assigned, and while it is null the connectivity
    /// handler does nothing at all.
    /// </summary>
    public TrialsViewModel? Trials { get; set; }
    /// <summary>
    /// Every sync step goes through this view model to send data and reload the trial's
    /// assessments, so no sync runs while it is null.
    /// </summary>
    public TrialAssessmentsViewModel? TrialAssessments { get; set; }
    public AssessmentAnalysisViewModel? AssessmentAnalysis { get; set; }
    public EditAssessmentAnalysisViewModel? EditAssessmentAnalysis { get; set; }
    /// <summary>
    /// When set, sync results such as new ids, cancel flags and crops are written into its
    /// Assesment, and the view model is rebuilt so the open edit page reflects them.
    /// </summary>
    public EditAssessmentViewModel? EditAssessment { get; set; }
    public SettingViewModel? Setting { get; set; }
    public RemoteFilterViewModel? RemoteFilter { get; set; }
    public SettingAssessmentViewModel? SettingAssessment { get; set; }
    public CameraViewModel? Camera { get; set; }
    public SeeImageViewModel? SeeImage { get; set; }
    public SamplesDetailsViewModel? SamplesDetails { get; set; }
    public SeeVideoViewModel? SeeVideo { get; set; }
    public RememberViewModel? Remember { get; set; }
    public FixImagesViewModel? FixImages { get; set; }
    /// <summary>
    /// True once the current sync run has pushed an AlertUpdatePopup. Each step checks it so the
    /// popup is pushed at most once, and the end of the run pops it and clears the flag.
    /// </summary>
    public bool UpdatingData { get; set; }

    /// <summary>
    /// Services come from the service helper rather than constructor parameters. Each construction
    /// subscribes another handler to Connectivity.ConnectivityChanged, and no unsubscribe appears
    /// in this class.
    /// </summary>
    public MainViewModel()
    {
        _preferencesService = Helpers.ServiceHelper.GetService<IPreferencesService>();
        _trialPositionService = Helpers.ServiceHelper.GetService<ITrialPositionService>();
        _appSettingsService = Helpers.ServiceHelper.GetService<IAppSettingsService>();
        UpdatingData = false;
        // Set before Login is created, so any call to GetInstance made while LoginViewModel is
        // being constructed returns this object instead of building another.
        instance = this;
        Login = new LoginViewModel();
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    /// <summary>
    /// This is async void, so callers can't await it and an exception inside it does not reach the
    /// connectivity handler's catch block.
    /// </summary>
    private async void TryShowPopupConnectionChangedInfo(string statusCon)
    {
        //if device is in offline mode and status is : offline and no connected
        var offlineModeConfig = await _appSettingsService.GetAppSettings();
        // With offline mode enabled in app settings, the banner is suppressed for every status.
        if (offlineModeConfig.OfflineModeIsEnabled)
            return;

        ShowInfo(statusCon);
    }

    /// <summary>
    /// Shows the banner for five seconds by pushing InfoPage animated, waiting 5000 ms and then
    /// popping. The pop removes whichever popup is on top at that moment and does nothing if the
    /// stack is empty.
    /// </summary>
    private async void ShowInfo(string statusCon)
    {
        await MopupService.Instance.PushAsync(new InfoPage(statusCon), true);
        // Delay for five second
        await Task.Delay(5000);
        await TryPopAsyncMopupService();
    }

    /// <summary>
    /// Runs on every connectivity change. Both branches set the upload icon and may show a banner,
    /// and both then fall through to the shared sync further down. Any exception ends the run, is
    /// written to the console, and closes the top popup.
    /// </summary>
    private async void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        try
        {
            // Without Trials nothing has been loaded yet, so there is nothing to refresh or sync.
            if (Trials == null)
                return;
            // The last page on the main navigation stack is the visible one, and its type name
            // decides below whether the banner and the sync are skipped.
            var anyCurrent = Application.Current.MainPage.Navigation.NavigationStack;
            var currentPage = anyCurrent.LastOrDefault();
            // With internet access the handler refreshes cookies if they are missing and starts
            // trial position upload without awaiting it, so that upload runs alongside the sync.
            // It then marks the edit page online and shows the "connect" banner.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                if (cookies == null)
                {
                    // The login address is built from two application resources plus a path, i.e.
                    // UrlAPI + PrefAPI + "/auth/login/". The username comes from Preferences and
                    // the password from SecureStorage, each defaulting to an empty string.
                    string url = Application.Current.Resources["UrlAPI"].ToString();
                    string pref = Application.Current.Resources["PrefAPI"].ToString();
                    var lastUserName = Preferences.Get("LastUserName", "").ToString();
                    var lastPassword = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                    // make cookies...
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", lastUserName, lastPassword);

                    //update cookies
                    Uri resUri = new Uri(url + pref + "/auth/login/");
                    var cookie = cookies.GetCookies(resUri).Cast<Cookie>();
                }

                //Update for online Position trial or Assessment
                _trialPositionService.UploadAllTrialPositionAsync();
                if (EditAssessment != null)
                {
                    // Online icon, set before EditAssessmentViewModelNew is called with the
                    // current assessment and trial. This call reads TrialAssessments.Trial, so
                    // TrialAssessments must be set whenever EditAssessment is.
                    EditAssessment.IconUpload = "ic_upload.png";
                    EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                }
                // On a camera page, on the edit page while its combination popup is open, or on
                // the analysis page, the handler returns here. That return skips both the banner
                // and the whole sync below, not only the banner.
                if(currentPage.ToString().Contains("Camera") || (currentPage.ToString().Contains("EditAssessmentPage") && EditAssessment.isPopupEditCombination) || currentPage.ToString().Contains("AssessmentAnalysisPage"))
                    return;
                TryShowPopupConnectionChangedInfo("connect");
            }
            else
            {
                if (EditAssessment != null)
                {
                    // Offline icon, applied the same way as in the online branch.
                    EditAssessment.IconUpload = "ic_upload_off.png";
                    EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                }
                // Same page check as in the online branch. Otherwise the warning banner is shown
                // and execution carries on into the sync even without internet access.
                if(currentPage.ToString().Contains("Camera") || (currentPage.ToString().Contains("EditAssessmentPage") && EditAssessment.isPopupEditCombination) || currentPage.ToString().Contains("AssessmentAnalysisPage"))
                    return;
                TryShowPopupConnectionChangedInfo("No_Conect");
            }

            // Without the assessments view model the handler ends right after the banner.
            if (TrialAssessments == null) 
                return;

            // Reset so that the first step finding pending work pushes the progress popup.
            UpdatingData = false;

            //Order to sync: confim copy, confirm insert assessment, confirm partrates, confirm gsChanges

            DataService dataService = DataService.Instance;
            // A null result skips every sync step and only refreshes predefined evaluations in the
            // final else. An empty list still lets the upload, part rate and GS change steps run.
            var copyPending = await dataService.GetAssessmentPendingCopy();

            if (copyPending != null)
            {
                if (copyPending.Count > 0)
                {
                    // The popup push is not awaited, so the loop below starts while the popup is
                    // still appearing.
                    UpdatingData = true;
                    //show popup
                    MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);

                    // Each pending copy is first matched by ExitEvalNumber. If no match is found
                    // the copy is skipped; otherwise it adopts the match's EvNumber, and cancelled
                    // copies are skipped too.
                    foreach (Assesment assessPC in copyPending)
                    {
                        //check if assessment exist in bd
                        Assesment existAssessment = await TrialAssessments.ExitEvalNumber(assessPC);
                        if (existAssessment != null)
                        {
                            assessPC.EvNumber = existAssessment.EvNumber;
                            if (!assessPC.CancelAssessment)
                            {
                                //update assessment in editpage and close before
                                if (await TrialAssessments.GoCopyAssessment(assessPC.CopyId, assessPC.EvNumber, assessPC.EvDate, true))
                                {
                                    //Get assessNew                                
                                    Assesment? assessNew = await TrialAssessments.GetAssessNew(assessPC.TrialId, assessPC.EvNumber);
                                    // A missing new assessment or a failed local save closes the
                                    // popup and returns from the whole handler. The remaining
                                    // copies and every later step then wait for the next
                                    // connectivity change or for UpdateChagesOffline.
                                    if (assessNew == null) 
                                    { 
                                        await TryPopAsyncMopupService(); 
                                        return; 
                                    }
                                    //Update changes in bd. (Assessment in methods, DataSamples)
                                    if (!await dataService.SaveAssessChangeIdSample(assessPC.Id, assessNew.Id, assessPC, assessNew))
                                    {
                                        await TryPopAsyncMopupService();
                                        return;
                                    }
                                    //Update changes in edit assessment
                                    if (EditAssessment != null)
                                    {
                                        // Only the assessment open in the edit page takes the
                                        // server's values. For example, if the page shows local Id
                                        // 5 and the server copy has Id 120, Assesment.Id becomes
                                        // 120 before the view model is rebuilt and the carousel
                                        // data reloaded.
                                        if(EditAssessment.Assesment.Id == assessPC.Id)
                                        {
                                            EditAssessment.Assesment.Id = assessNew.Id;
                                            EditAssessment.Assesment.CopyId = assessNew.CopyId;
                                            EditAssessment.Assesment.CancelAssessment = assessNew.CancelAssessment;
                                            EditAssessment.Assesment.EvNumber = assessNew.EvNumber;
                                            EditAssessment.Assesment.EvDate = assessNew.EvDate;
                                            EditAssessment.Assesment.PartRatesPen = assessNew.PartRatesPen;
                                            EditAssessment.Assesment.PartsRated = assessNew.PartsRated;
                                            EditAssessment.Assesment.SaveSer = assessNew.SaveSer;                                            
                                            EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                                            EditAssessment.AddDataCarosuel();
                                        }
                                        // Runs after every successful copy while an edit page
                                        // exists, whether or not that page shows this assessment.
                                        await EditAssessment.UpdateAllPredefinedEvaluations();
                                    }

                                }
                                else
                                {
                                    if(EditAssessment != null)
                                    {
                                        if (EditAssessment.Assesment.Id == assessPC.Id)
                                        {
                                            // The server refused the copy, so the open assessment,
                                            // if it is this one, is marked cancelled and rebuilt.
                                            // The pending copy entry itself is not changed here.
                                            EditAssessment.Assesment.CancelAssessment = true;                                            
                                            EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                    // Reloads the trial's assessments once after all copies, so the later steps
                    // work against the new server ids.
                    await TrialAssessments.LoadAssessmentsFromAPI(TrialAssessments.Trial.Id);
                }
                else
                {
                    // With no copies pending, the only work in this step is refreshing predefined
                    // evaluations on the open edit page.
                    if(EditAssessment != null)
                    {
                        await EditAssessment.UpdateAllPredefinedEvaluations();
                    }
                }

                // Pending uploads are sent one at a time with goSaveAssessment, and its result is
                // not checked here.
                List<Assesment>? uploadAssesment = await dataService.UpdateAssessmentPendingUpload();

                if (uploadAssesment != null)
                {
                    if (uploadAssesment.Count > 0)
                    {
                        // Pushes the popup only if the copy step has not already done so.
                        if (!UpdatingData)
                        {
                            UpdatingData = true;
                            //show popup
                            MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);
                        }
                        foreach (Assesment assessU in uploadAssesment)
                        {
                            await TrialAssessments.goSaveAssessment(assessU.Id, assessU.EvNumber, assessU.EvDate, assessU.Comment, assessU.TrialId, assessU.CodeTrial);
                        }
                    }
                }

                List<PartRatePen>? partsRatePend = await dataService.GetAllPartRatePen();
                if (partsRatePend != null)
                {
                    // Each pending part rate is sent in turn. On success, the pending rows for its
                    // assessment are deleted by assessment id, so a failed one stays stored for
                    // the next run.
                    foreach (PartRatePen partRate in partsRatePend)
                    {
                        if (!UpdatingData)
                        {
                            UpdatingData = true;
                            //show popup
                            MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);
                        }
                        if (await TrialAssessments.goSavePartRate(partRate.IdAssessment, partRate.IdPartRated, partRate.Resul))
                        {
                            await dataService.DeletePartRatesPen(partRate.IdAssessment);
                            if (EditAssessment != null)
                            {
                                // With an edit page open, the list is reloaded from the API after
                                // every successful part rate. The reloaded assessment whose Id
                                // equals the part rate's assessment id has its fields written into
                                // the edit page's Assesment, which is then rebuilt. UpdateDatasNow
                                // runs after the loop even if nothing matched.
                                await TrialAssessments.LoadAssessmentsFromAPI(TrialAssessments.Trial.Id);

                                foreach (Assesment assessUP in TrialAssessments.Assesments)
                                {
                                    if (assessUP.Id == partRate.IdAssessment)
                                    {
                                        EditAssessment.Assesment.Id = assessUP.Id;
                                        EditAssessment.Assesment.CopyId = assessUP.CopyId;
                                        EditAssessment.Assesment.CancelAssessment = assessUP.CancelAssessment;
                                        EditAssessment.Assesment.EvNumber = assessUP.EvNumber;
                                        EditAssessment.Assesment.EvDate = assessUP.EvDate;
                                        EditAssessment.Assesment.PartRatesPen = assessUP.PartRatesPen;
                                        EditAssessment.Assesment.PartsRated = assessUP.PartsRated;
                                        EditAssessment.Assesment.SaveSer = assessUP.SaveSer;
                                        EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                                    }
                                }
                                EditAssessment.UpdateDatasNow();
                            }
                        }                        
                    }
                }

                //Update all GsChanges pending                
                List<GSChangesBD>? gsChanges = await dataService.GetAllGSChange();
                if (gsChanges != null)
                {
                    foreach (GSChangesBD gsChange in gsChanges)
                    {
                        if (!UpdatingData)
                        {
                            UpdatingData = true;
                            //show popup
                            MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);
                        }

                        // Type selects the endpoint, and success means the exact string "true". A
                        // crop change is deleted with organism id 0, and an organism change with
                        // crop id 0. Entries of any other type are neither sent nor deleted.
                        if (gsChange.Type == "Crop")
                        {
                            if (await TrialAssessments.goSaveChangeGSCrop(gsChange.AssessmentId, gsChange.CropId, gsChange.Gs_from, gsChange.Gs_to) == "true")
                            {
                                await dataService.DeleteGSChange(gsChange.AssessmentId, gsChange.CropId, 0);
                            }
                                
                        }
                        if (gsChange.Type == "Organism")
                        {                            
                            if (await TrialAssessments.goSaveChangeGSOrganism(gsChange.AssessmentId, gsChange.OrganismId, gsChange.Gs_from, gsChange.Gs_to) == "true")
                            {
                                await dataService.DeleteGSChange(gsChange.AssessmentId, 0, gsChange.OrganismId);
                            }
                        }

                    }

                    // Runs whenever the GS change list is non-null, even if it was empty.
                    if (EditAssessment != null)
                    {
                        
                        //Alert missing Assessment
                        List<Assesment>? oldListAss = TrialAssessments.Assesments;
                        
                        //New Save Ser
                        EditAssessment.Assesment.SaveSer = false;
                        // oldListAss holds the list from before this reload. The check below finds
                        // vanished assessments only if the reload assigns a new list to Assesments
                        // rather than changing the old one in place. SaveSer on the open
                        // assessment is cleared before the reload.
                        await TrialAssessments.LoadAssessmentsFromAPI(TrialAssessments.Trial.Id);
                        
                        foreach (Assesment assessUp in TrialAssessments.Assesments)
                        {
                            if (assessUp.Id == EditAssessment.Assesment.Id)
                            {
                                // Only Crops is taken from the reloaded copy of the open
                                // assessment; the edit view model is not rebuilt here.
                                EditAssessment.Assesment.Crops = assessUp.Crops;                                
                            }
                        }
                        EditAssessment.UpdateDatasNow();

                        // An assessment present before the reload but absent after it, with CopyId
                        // below 1, is reported to the user and deleted from the local database.
                        // Assessments with a CopyId of 1 or more are left alone.
                        foreach (Assesment ass in oldListAss)
                        {
                            // Check if element Assesment Not exist in the selection made automatically in the app
                            if (!TrialAssessments.Assesments.Exists(x => x.Id == ass.Id))
                            {
                                // Checks whether the assessment was taken from the local assessment.
                                // this assessment dont exist in the copy pending and this assessment has crops changed
                                if (ass.CopyId < 1)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Assessment doesn't exist in the server databases", "Trial " + ass.CodeTrial + " Assessment " + ass.EvNumber + ":" +
                                    Environment.NewLine + "This Assessment can not be updated because it doesn't exist in the server." + Environment.NewLine + " It will be removed from the app!", "Accept");
                                    // remove assessment in local BD
                                    await dataService.DeleteAssessmentNotUpload(ass.Id, " " + ass.CodeTrial + " " + ass.EvNumber + " ");
                                }
                            }
                        }

                    }

                }

                // Closes the progress popup only if one was pushed during this run.
                if (UpdatingData)
                {
                    UpdatingData = false;
                    //close popup
                    await TryPopAsyncMopupService();
                }
                UpdatingData = false;
                // Clears only the local reference; DataService.Instance is not affected.
                dataService = null;
            }
            else
            {
                // copyPending was null, so the only action is refreshing predefined evaluations.
                if (EditAssessment != null)
                {
                    await EditAssessment.UpdateAllPredefinedEvaluations();
                }
            }            
        }
        catch (Exception ex)
        {
            // Any error ends the run, which leaves pending data from later steps unsent until the
            // next run. The message goes to the console and the top popup, if any, is closed.
            Console.WriteLine(ex.Message);
            //close popup
            await TryPopAsyncMopupService();
        }
    }

    /// <summary>
    /// Runs the same ordered sync as the connectivity handler without checking network state, the
    /// current page or cookies, and without showing a banner. It returns a Task, so callers can
    /// await completion, and it returns at once while TrialAssessments is null.
    /// </summary>
    public async Task UpdateChagesOffline()
    {
        try
        {
            if (TrialAssessments == null)
                return;

            UpdatingData = false;

            //Order to sync: confim copy, confirm insert assessment, confirm partrates, confirm gsChanges

            DataService dataService = DataService.Instance;
            // The same null-versus-empty rule applies as in the handler: null skips to the final
            // else.
            var copyPending = await dataService.GetAssessmentPendingCopy();

            if (copyPending != null)
            {
                if (copyPending.Count > 0)
                {
                    UpdatingData = true;
                    //show popup
                    MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);

                    foreach (Assesment assessPC in copyPending)
                    {
                        //check if assessment exist in bd
                        Assesment existAssessment = await TrialAssessments.ExitEvalNumber(assessPC);
                        if (existAssessment != null)
                        {
                            assessPC.EvNumber = existAssessment.EvNumber;
                            if (!assessPC.CancelAssessment)
                            {
                                //update assessment in editpage and close before
                                if (await TrialAssessments.GoCopyAssessment(assessPC.CopyId, assessPC.EvNumber, assessPC.EvDate, true))
                                {
                                    //Get assessNew                                
                                    Assesment? assessNew = await TrialAssessments.GetAssessNew(assessPC.TrialId, assessPC.EvNumber);
                                    // Here too, returning on a missing assessment or a failed save
                                    // ends this whole method, and the later steps are skipped.
                                    if (assessNew == null) 
                                    { 
                                        await TryPopAsyncMopupService(); 
                                        return; 
                                    }
                                    //Update changes in bd. (Assessment in methods, DataSamples)
                                    if (!await dataService.SaveAssessChangeIdSample(assessPC.Id, assessNew.Id, assessPC, assessNew))
                                    {
                                        await TryPopAsyncMopupService();
                                        return;
                                    }
                                    //Update changes in edit assessment
                                    if (EditAssessment != null)
                                    {
                                        if(EditAssessment.Assesment.Id == assessPC.Id)
                                        {
                                            EditAssessment.Assesment.Id = assessNew.Id;
                                            EditAssessment.Assesment.CopyId = assessNew.CopyId;
                                            EditAssessment.Assesment.CancelAssessment = assessNew.CancelAssessment;
                                            EditAssessment.Assesment.EvNumber = assessNew.EvNumber;
                                            EditAssessment.Assesment.EvDate = assessNew.EvDate;
                                            EditAssessment.Assesment.PartRatesPen = assessNew.PartRatesPen;
                                            EditAssessment.Assesment.PartsRated = assessNew.PartsRated;
                                            EditAssessment.Assesment.SaveSer = assessNew.SaveSer;                                            
                                            EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                                            EditAssessment.AddDataCarosuel();
                                        }
                                        await EditAssessment.UpdateAllPredefinedEvaluations();
                                    }

                                }
                                else
                                {
                                    if(EditAssessment != null)
                                    {
                                        if (EditAssessment.Assesment.Id == assessPC.Id)
                                        {
                                            EditAssessment.Assesment.CancelAssessment = true;                                            
                                            EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                    await TrialAssessments.LoadAssessmentsFromAPI(TrialAssessments.Trial.Id);
                }
                else
                {
                    if(EditAssessment != null)
                    {
                        await EditAssessment.UpdateAllPredefinedEvaluations();
                    }
                }

                List<Assesment>? uploadAssesment = await dataService.UpdateAssessmentPendingUpload();

                if (uploadAssesment != null)
                {
                    if (uploadAssesment.Count > 0)
                    {
                        if (!UpdatingData)
                        {
                            UpdatingData = true;
                            //show popup
                            MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);
                        }
                        foreach (Assesment assessU in uploadAssesment)
                        {
                            await TrialAssessments.goSaveAssessment(assessU.Id, assessU.EvNumber, assessU.EvDate, assessU.Comment, assessU.TrialId, assessU.CodeTrial);
                        }
                    }
                }

                List<PartRatePen>? partsRatePend = await dataService.GetAllPartRatePen();
                if (partsRatePend != null)
                {
                    foreach (PartRatePen partRate in partsRatePend)
                    {
                        if (!UpdatingData)
                        {
                            UpdatingData = true;
                            //show popup
                            MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);
                        }
                        // A failed send keeps the part rate stored, and a success deletes the
                        // pending rows for that assessment id.
                        if (await TrialAssessments.goSavePartRate(partRate.IdAssessment, partRate.IdPartRated, partRate.Resul))
                        {
                            await dataService.DeletePartRatesPen(partRate.IdAssessment);
                            if (EditAssessment != null)
                            {
                                await TrialAssessments.LoadAssessmentsFromAPI(TrialAssessments.Trial.Id);

                                foreach (Assesment assessUP in TrialAssessments.Assesments)
                                {
                                    if (assessUP.Id == partRate.IdAssessment)
                                    {
                                        EditAssessment.Assesment.Id = assessUP.Id;
                                        EditAssessment.Assesment.CopyId = assessUP.CopyId;
                                        EditAssessment.Assesment.CancelAssessment = assessUP.CancelAssessment;
                                        EditAssessment.Assesment.EvNumber = assessUP.EvNumber;
                                        EditAssessment.Assesment.EvDate = assessUP.EvDate;
                                        EditAssessment.Assesment.PartRatesPen = assessUP.PartRatesPen;
                                        EditAssessment.Assesment.PartsRated = assessUP.PartsRated;
                                        EditAssessment.Assesment.SaveSer = assessUP.SaveSer;
                                        EditAssessment.EditAssessmentViewModelNew(EditAssessment.Assesment, TrialAssessments.Trial);
                                    }
                                }
                                EditAssessment.UpdateDatasNow();
                            }
                        }
                    }
                }

                //Update all GsChanges pending                
                List<GSChangesBD>? gsChanges = await dataService.GetAllGSChange();
                if (gsChanges != null)
                {
                    foreach (GSChangesBD gsChange in gsChanges)
                    {
                        if (!UpdatingData)
                        {
                            UpdatingData = true;
                            //show popup
                            MopupService.Instance.PushAsync(new AlertUpdatePopup(), true);
                        }

                        // Only the "Crop" and "Organism" types are sent, and a change is removed
                        // locally only when the server answers exactly "true".
                        if (gsChange.Type == "Crop")
                        {
                            if (await TrialAssessments.goSaveChangeGSCrop(gsChange.AssessmentId, gsChange.CropId, gsChange.Gs_from, gsChange.Gs_to) == "true")
                            {
                                await dataService.DeleteGSChange(gsChange.AssessmentId, gsChange.CropId, 0);
                            }

                        }
                        if (gsChange.Type == "Organism")
                        {
                            if (await TrialAssessments.goSaveChangeGSOrganism(gsChange.AssessmentId, gsChange.OrganismId, gsChange.Gs_from, gsChange.Gs_to) == "true")
                            {
                                await dataService.DeleteGSChange(gsChange.AssessmentId, 0, gsChange.OrganismId);
                            }
                        }

                    }

                    if (EditAssessment != null)
                    {

                        //Alert missing Assessment
                        List<Assesment>? oldListAss = TrialAssessments.Assesments;

                        //New Save Ser
                        EditAssessment.Assesment.SaveSer = false;
                        await TrialAssessments.LoadAssessmentsFromAPI(TrialAssessments.Trial.Id);

                        foreach (Assesment assessUp in TrialAssessments.Assesments)
                        {
                            if (assessUp.Id == EditAssessment.Assesment.Id)
                            {
                                EditAssessment.Assesment.Crops = assessUp.Crops;
                            }
                        }
                        EditAssessment.UpdateDatasNow();

                        // Assessments that disappeared after the reload and have a CopyId below 1
                        // are announced and then deleted locally, one alert per assessment.
                        foreach (Assesment ass in oldListAss)
                        {
                            // Check if element Assesment Not exist in the selection made automatically in the app
                            if (!TrialAssessments.Assesments.Exists(x => x.Id == ass.Id))
                            {
                                // Checks whether the assessment was taken from the local assessment.
                                // this assessment dont exist in the copy pending and this assessment has crops changed
                                if (ass.CopyId < 1)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Assessment doesn't exist in the server databases", "Trial " + ass.CodeTrial + " Assessment " + ass.EvNumber + ":" +
                                    Environment.NewLine + "This Assessment can not be updated because it doesn't exist in the server." + Environment.NewLine + " It will be removed from the app!", "Accept");
                                    // remove assessment in local BD
                                    await dataService.DeleteAssessmentNotUpload(ass.Id, " " + ass.CodeTrial + " " + ass.EvNumber + " ");
                                }
                            }
                        }

                    }

                }

                // Pops the progress popup only if a step pushed it, then clears the flag.
                if (UpdatingData)
                {
                    UpdatingData = false;
                    //close popup
                    await TryPopAsyncMopupService();
                }
                UpdatingData = false;
                dataService = null;
            }
            else
            {
                if (EditAssessment != null)
                {
                    await EditAssessment.UpdateAllPredefinedEvaluations();
                }
            }            
        }
        catch (Exception e)
        {
            // Logs the error and closes whatever popup is on top.
            Console.WriteLine(e.Message);
            //close popup
            await TryPopAsyncMopupService();
        }
    }

    /// <summary>
    /// Popping only when the stack has entries lets every exit path call this, even when no popup
    /// was pushed or the banner has already closed.
    /// </summary>
    private async Task TryPopAsyncMopupService()
    {
        if (MopupService.Instance.PopupStack.Any())        
            await MopupService.Instance.PopAsync(true);        
    }

    #endregion

    #region methods
    /// <summary>
    /// Returns the last constructed instance. If none exists, it builds one whose constructor
    /// stores itself, so later calls return that same object.
    /// </summary>
    public static MainViewModel GetInstance()
    {
        if (instance == null)
        {
            return new MainViewModel();
        }
        return instance;
    }

    public void GoTrialAssessmentsViewModel()
    {
        // Forwards to the assessments view model and throws NullReferenceException if it has not
        // been assigned.
        TrialAssessments.GoTrialAssessmentsViewModel();
    }

    public void GoTrialViewModel()
    {
        // Forwards to the trials view model and throws NullReferenceException if it has not been
        // assigned.
        Trials.GoTrialViewModel();
    }
    #endregion
}
