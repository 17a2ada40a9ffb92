/*
 * Drives the in-app camera for an assessment. It picks the plot, sample and part rated to
 * photograph, writes each photo with its Sample row, and runs the popups where rating values are
 * typed before or after a photo. The constructor with parameters stores the assessment context and
 * calls GoViewCamera, which pushes CameraPage, moves to the first sample without a photo and, by
 * app settings, opens the tutorial video or the values popup. After GoTakePhoto saves a shot,
 * ShowCombination, GoButCommand, GoButCancelCommand and GoNextSample move the
 * NumPlotCam/NumPlotSam cursor forward. GoButCommand and GoEditAssessment read the popup flag and
 * isBefore on the MainViewModel singleton's Camera, so that instance must be the one driving the
 * popups. GetGridDataCombination must hand over the values grid before GoButCommand reads it.
 */
using MiroLix.Models;
using Microsoft.Maui.LifecycleEvents;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using MiroLix.Common.Services;
using MiroLix.ViewModels.PlotComment;
using Microsoft.AppCenter.Crashes;
using Mopups.Pages;
using Mopups.Services;
using System.Windows.Input;
using MiroLix.Models.AppSettings;
using MiroLix.Models.Enum;
using MiroLix.Models.PlotComment;
using MiroLix.Views.PlotComment;
using CommunityToolkit.Maui.Views;

using Microsoft.Maui.Layouts;
using Microsoft.Maui.ApplicationModel;
using MiroLix.Common;
using Microsoft.Maui.Devices.Sensors;
using MiroLix.Views;
using MiroLix.Interfaces;
using Microsoft.Maui.Devices;
using MiroLix.Interfaces.Managers;
using MiroLix.Helpers;
namespace MiroLix.ViewModels;

public class CameraViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Entries of the values popup for the current part rated, sorted by Id; AddDataOrganims
    /// rebuilds them and GetCombinationsGrid matches grid rows against them.
    /// </summary>
    private List<EditCombination> dataCombination;

    public List<EditCombination> DataCombination
    {
        get => dataCombination;
        // Raises PropertyChanged on every set, even when the value is the same, so bound views
        // refresh when the same list is assigned again; SuuPR, NumPlotCam, NumPlotSam,
        // NumTreatment, PlotId, UrlVideo and AssessmentCam behave the same way.
        set
        {
            if (dataCombination != value)
            {
                dataCombination = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataCombination)));
        }
    }

    /// <summary>
    /// Which popup is open. GoEditAssessment checks isPopupCombination on the singleton's Camera;
    /// GoButCommand clears it there, while GoButCancelCommand clears it on this instance.
    /// </summary>
    public bool isPopupCombination;
    public bool isPopupVideo;
    public bool isPopupWatchVideo;

    /// <summary>
    /// Tilt of the device as text such as "75º", written by the orientation handler and stored on
    /// each Sample in GoTakePhoto; it stays null until a reading arrives.
    /// </summary>
    public string DegreesImage;

    public string GetDegressImages()
    {
        return DegreesImage;
    }

    /// <summary>
    /// Part rated name shown with the current sample; GoNextSample copies _PR here whenever it
    /// moves the cursor.
    /// </summary>
    string ssuPR = "";
    public string SuuPR
    {
        get => ssuPR;
        set
        {
            if (ssuPR != value)
            {
                ssuPR = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SuuPR)));
        }
    }

    /// <summary>
    /// Current plot number, 1 until GoViewCamera or GoNextSample sets it; with NumPlotSam it forms
    /// the cursor that names photos and keys saved values and comments.
    /// </summary>
    int numPlotCam = 1;
    public int NumPlotCam
    {
        get => numPlotCam;
        set
        {
            if (numPlotCam != value)
            {
                numPlotCam = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumPlotCam)));
        }
    }

    private readonly ISpeechRecognitionManager _speechRecognitionManager;
    private readonly IAppSettingsService _appSettingsService;

    int numPlotSam = 1;
    public int NumPlotSam
    {
        get => numPlotSam;
        set
        {
            if (numPlotSam != value)
            {
                numPlotSam = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumPlotSam)));
        }
    }

    long numTreatment;
    public long NumTreatment
    {
        get => numTreatment;
        set
        {
            if (numTreatment != value)
            {
                numTreatment = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumTreatment)));
        }
    }

    /// <summary>
    /// Id of the plot at NumPlotCam, set by GoNextSample together with NumTreatment and copied into
    /// saved values and plot comments.
    /// </summary>
    long plotId;
    public long PlotId
    {
        get => plotId;
        set
        {
            if (plotId != value)
            {
                plotId = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlotId)));
        }
    }

    /// <summary>
    /// Rate passed to OrientationSensor.Start in ToggleGyroscopeON.
    /// </summary>
    Microsoft.Maui.Devices.Sensors.SensorSpeed speed = SensorSpeed.UI;
    /// <summary>
    /// Parameterless form: it only resolves services and sets the view flags, leaving dataService
    /// and the assessment fields unset; it starts no sensor and pushes no page.
    /// </summary>
    public CameraViewModel()
    {
        _speechRecognitionManager = ServiceHelper.GetService<ISpeechRecognitionManager>();
        _appSettingsService = ServiceHelper.GetService<IAppSettingsService>();
        this.IsVisibleVid = false;
        this.IsVisibleCam = true;
        VisibleKey = false;
    }

    DataService dataService;

    public List<MyEntry> listEntry = new List<MyEntry>();
    public bool isBefore = false;

    /// <summary>
    /// Subscribes the orientation handler before starting the sensor, stores the context, resolves
    /// the part rated when photographing samples, then calls GoViewCamera, which carries on after
    /// the constructor returns from its first await.
    /// </summary>
    public CameraViewModel(Assesment assesssment, List<Sample> _samples, Trial trial, List<String> listNumPlots, int numPlot, string pr, bool isSampleImages)
    {
        _speechRecognitionManager = ServiceHelper.GetService<ISpeechRecognitionManager>();
        _appSettingsService = ServiceHelper.GetService<IAppSettingsService>();
        OrientationSensor.ReadingChanged += OrientationSensor_ReadingChanged;
        VisibleKey = false;
        ToggleGyroscopeON();
        dataService = DataService.Instance;
        this._assessment = assesssment;
        this._samples = _samples;
        this._trial = trial;
        this._listNumPlots = listNumPlots;
        this._numPlot = numPlot;
        this._isSampleImages = isSampleImages;
        this.IsVisibleVid = false;
        this.IsVisibleCam = true;
        if (isSampleImages)
        {
            // With no part rated passed in ("__": none selected in the carousel), the first
            // organism of the first crop whose first combination has a named part rated supplies
            // both the name and _idPR; a part rated passed in gets its _idPR the same way. If none
            // qualifies, pr stays as it is.
            bool anyPR = pr == null || pr.Length < 1 || pr == "__";
            {
                if (this._assessment.Crops != null && this._assessment.Crops[0].Organisms != null)
                {
                    foreach (var item in _assessment.Crops[0].Organisms.Select(org => org.Combinations))
                    {
                        if (item != null && item.Length > 0 && item[0].PartRated.Name != null && (anyPR || item[0].PartRated.Name == pr))
                        {
                            pr = item[0].PartRated.Name;
                            _idPR = item[0].PartRated.Id;
                            break;
                        }
                    }
                }
            }
            _PR = pr;
            AddDataOrganims(_PR);
        }
        GoViewCamera(assesssment, _samples, trial, listNumPlots, numPlot, isSampleImages);
    }

    /// <summary>
    /// True when photos belong to plot samples; false for general views, which skip the plot, part
    /// rated and values steps.
    /// </summary>
    public bool _isSampleImages;
    Grid gridDataCombination;



    /// <summary>
    /// Id of the part rated being photographed. It is part of each photo name, a key for saved
    /// values, and the filter in GoNextSample and SamplesPerPlot.
    /// </summary>
    public long _idPR;
    public List<Sample> _samples;
    /// <summary>
    /// Plot numbers as strings in data-entry order; GoNextSample parses them with long.Parse and
    /// GoViewCamera with int.Parse, so each must be numeric.
    /// </summary>
    public List<string> _listNumPlots;
    public Trial _trial;
    public Assesment _assessment;
    private int _numPlot;
    public string _PR;

    public CommunityToolkit.Maui.Views.MediaSource _urlVideo;
    public CommunityToolkit.Maui.Views.MediaSource UrlVideo
    {
        get => _urlVideo;
        set
        {
            if (_urlVideo != value)
            {
                _urlVideo = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UrlVideo)));
        }
    }

    public Assesment AssessmentCam
    {
        get => _assessment;
        set
        {
            if (_assessment != value)
            {
                _assessment = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AssessmentCam)));
        }
    }


    public bool _isNotShowVideo;
    /// <summary>
    /// Tutorial's do-not-show-again choice; a change also sets IsVisibleVid to its opposite, and
    /// GotAcceptVideo writes a true value into the app settings.
    /// </summary>
    public bool IsNotShowVideo
    {
        get => _isNotShowVideo;
        set
        {
            if (_isNotShowVideo != value)
            {
                _isNotShowVideo = value;
                this.IsVisibleVid = !value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotShowVideo)));
            }
        }
    }

    public string _txtType;
    public string TxtType
    {
        get => _txtType;
        set
        {
            if (_txtType != value)
            {
                _txtType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TxtType)));
            }
        }
    }

    public bool _isVisibleCam;
    /// <summary>
    /// Camera and video views are exclusive: a change here sets IsVisibleVid to the opposite, and
    /// events fire only on real changes.
    /// </summary>
    public bool IsVisibleCam
    {
        get => _isVisibleCam;
        set
        {
            if (_isVisibleCam != value)
            {
                _isVisibleCam = value;
                this.IsVisibleVid = !value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleCam)));
            }
        }
    }

    public bool _isVisibleVid;
    public bool IsVisibleVid
    {
        get => _isVisibleVid;
        set
        {
            if (_isVisibleVid != value)
            {
                _isVisibleVid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleVid)));
            }
        }
    }

    bool _visibleKey;
    /// <summary>
    /// Shows the number keyboard. VisibleButtons is always set to the opposite first, even when
    /// VisibleKey itself does not change, so the buttons hide while the keyboard shows.
    /// </summary>
    public bool VisibleKey
    {
        get => _visibleKey;
        set
        {
            VisibleButtons = !value;
            if (_visibleKey != value)
            {
                _visibleKey = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleKey)));
            }
        }
    }

    bool _visibleButtons;
    public bool VisibleButtons
    {
        get => _visibleButtons;
        set
        {
            if (_visibleButtons != value)
            {
                _visibleButtons = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleButtons)));
            }
        }
    }

    Command? _showPlotCommentCommand;

    /// <summary>
    /// Created once and cached; ButCommand and the other command properties below return a new
    /// Command on each read instead.
    /// </summary>
    public ICommand ShowPlotCommentCommand
    {
        get
        {
            if (_showPlotCommentCommand is null)
            {
                _showPlotCommentCommand = new Command(ShowPlotCommentCommandExecute);
            }

            return _showPlotCommentCommand;
        }
    }

    /// <summary>
    /// Opens the single plot comment popup for the current plot and sample. Comments are editable
    /// only when the assessment's evaluation date is today. Failures go to Crashes rather than
    /// being thrown, since an async void method has no caller to catch them.
    /// </summary>
    private async void ShowPlotCommentCommandExecute()
    {
        try
        {
            var vm = ServiceHelper.GetService<AddSinglePlotCommentViewModel>();
            if (vm != null)
            {
                vm.NavigationParameter = new PlotCommentInitialDataModel()
                {
                    AssessmentId = _assessment.Id,
                    PartRatedId = _idPR,
                    NumPlot = NumPlotCam,
                    NumSample = NumPlotSam,
                    CanEdit = _assessment.EvDate.Date == DateTime.Now.Date,
                    PlotId = this.PlotId,
                    NumTreatment = this.NumTreatment,
                    SuuPR = this.SuuPR,
                    PartRated = this._PR
                };

                vm.Init();
            }

            var popup = ServiceHelper.GetService<AddSinglePlotComment>();
            popup.BindingContext = vm;
            await MopupService.Instance.PushAsync(popup, true);
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }
    }

    public ICommand ButCommand
    {
        get
        {
            return new Command(GoButCommand);
        }
    }

    /// <summary>
    /// Accept button of the values popup: closes it, saves the grid's values for the current plot
    /// and sample, and moves on when the values were entered after a photo.
    /// </summary>
    public async void GoButCommand()
    {
        try
        {
            MainViewModel instance = MainViewModel.GetInstance();
            // This flag and isBefore below are read on the singleton's Camera, not on this object,
            // so the popup must be bound to that instance for the right mode to apply.
            instance.Camera.isPopupCombination = false;
            await TryPopAsyncMopupService();
            if (dataCombination != null && this.dataCombination.Count > 0)
            {
                CombinationsBD combinationsBD = new CombinationsBD
                {
                    AssessmentId = this._assessment.Id,
                    NumSample = this.NumPlotSam,
                    NumPlot = this.NumPlotCam,
                    PartRateId = this._idPR,
                    PartRated = this._PR,
                    NumTreatment = this.NumTreatment,
                    PlotId = this.PlotId
                };
                if (instance.Camera.isBefore)
                {
                    combinationsBD.IsImage = true;
                }
                else
                {
                    combinationsBD.IsImage = false;
                }
                // IsImage follows the singleton's isBefore, recording whether these values came
                // before the photo.
                combinationsBD.IsUpload = false;
                CombinationsBD combinationsBD2 = combinationsBD;
                string combination = await this.GetCombinationsGrid();
                combinationsBD2.Combination = combination;
                // A grid with no filled entries yields "[]", and then nothing is stored, leaving
                // any earlier row for this sample as it was.
                if (combinationsBD.Combination != "[]")
                {
                    await this.dataService.InserOrReplaceCombination(combinationsBD);
                    if (instance.Camera.isBefore)
                    {
                        // Values entered before a photo are also passed, with the sample's keys,
                        // to SaveCombintationSampleBD.
                        await dataService.SaveCombintationSampleBD(combinationsBD.AssessmentId, combinationsBD.NumPlot, combinationsBD.NumSample, combinationsBD.PartRateId, combinationsBD.Combination);
                    }
                }
            }
            // Values entered after a photo close that sample: the camera goes on to the next.
            if (!isBefore)
            {
                await GoNextSample();
            }
            new CameraPage(this._assessment, this._samples, this._trial, this._listNumPlots, this._numPlot, this._PR, this._isSampleImages, this.dataCombination);
        }
        catch (Exception E)
        {
            Console.WriteLine(E.ToString());
            Console.Write(E.StackTrace);
            Crashes.TrackError(E);
        }
    }


    /// <summary>
    /// Turns the orientation quaternion into a tilt in degrees. X and Y are each scaled by 90 to
    /// give roll and pitch. A small angle on one axis is raised to 30 when the other is strongly
    /// tilted (above 40 or below -55), and the two are summed once either exceeds 4. Example: X 0.1
    /// and Y 0.5 give roll 9 and pitch 45; since pitch is above 40, roll becomes 30 and
    /// DegreesImage is "75º".
    /// </summary>
    void OrientationSensor_ReadingChanged(object sender, OrientationSensorChangedEventArgs e)
    {
        var d = e.Reading;
        var rotationQuaternion = d.Orientation;
        var pitch = (rotationQuaternion.Y * 90);
        var roll = (rotationQuaternion.X * 90f);
        var pit = pitch;
        var ro = roll;
        roll = Math.Abs(roll);
        if (roll < 30)
        {
            if (pit > 40f || pit < -55f)
            {
                roll = 30f;
            }
        }
        pitch = Math.Abs(pitch);
        if (pitch < 30)
        {
            if (ro > 40f || ro < -55f)
            {
                pitch = 30f;
            }
        }
        // When both axes are at 4 or below, only pitch counts: X 0.02 and Y 0.03 give pitch 2.7,
        // shown as "3º" because "0º" rounds to a whole number.
        var degrees = pitch;
        if (pitch > 4 || roll > 4)
        {
            degrees = pitch + roll;
        }
        DegreesImage = degrees.ToString("0º");
    }


    /// <summary>
    /// Keeps the popup's values grid for GetCombinationsGrid; without this call, saving always
    /// yields "[]".
    /// </summary>
    public async Task GetGridDataCombination(Grid GridDataCombination)
    {
        gridDataCombination = GridDataCombination;
    }

    /// <summary>
    /// Leaves the camera for the assessment editor. If the values popup is still open, it first
    /// passes the current assessment, part rated, plot and sample to CombinationNoImage.
    /// </summary>
    public async Task GoEditAssessment()
    {
        MainViewModel instance = MainViewModel.GetInstance();
        if (instance.Camera.isPopupCombination)
        {
            await instance.EditAssessment.dataService.CombinationNoImage(instance.Camera._assessment.Id, instance.Camera._idPR, instance.Camera.NumPlotCam, instance.Camera.NumPlotSam);
        }
        await App.Current.MainPage.Navigation.PopAsync(false);
        instance.EditAssessment.EditAssessmentViewModelCam(_assessment, _trial);
    }

    /// <summary>
    /// Builds the JSON array of values from DataCombination's Entrytext. Empty entries are skipped,
    /// "." becomes value 0 with missing true, and decimal commas become points. A comma goes before
    /// each object after the first, since "[" alone has length 1. Example: Ids 3 and 7 holding
    /// "2,5" and "." give [{"id":3, "value":2.5},{"id":7, "value":0,"missing":true}].
    /// </summary>
    private async Task<string> GetCombinations()
    {
        string resut = "[";
        foreach (EditCombination item in this.DataCombination)
        {
            if (item.Entrytext != null && item.Entrytext.Length > 0)
            {
                if (item.Entrytext == ".")
                {
                    if (resut.Length > 2)
                    {
                        resut += ",";
                    }
                    resut = resut + "{\"id\":" + item.Id.ToString() + ", \"value\":0,\"missing\":true}";
                }
                else
                {
                    if (resut.Length > 2)
                    {
                        resut += ",";
                    }
                    resut = resut + "{\"id\":" + item.Id.ToString() + ", \"value\":" + item.Entrytext.Replace(',', '.') + "}";
                }
            }
        }
        resut += "]";
        return resut;
    }

    private async Task<string> GetCombinationsGrid()
    {
        string resut = "[";
        if (gridDataCombination != null)
        {
            // Each grid row holds four children: the Label at index i names the combination by its
            // DisplayDataCrop, and the Entry at i + 3 holds the value. The loop steps by 4, so the
            // layout must keep that order.
            for (int i = 0; i < ((Layout)gridDataCombination).Children.ToList().Count; i += 4)
            {
                Microsoft.Maui.Controls.Label lbl1 = (Microsoft.Maui.Controls.Label)((Layout)(gridDataCombination)).Children[i];
                // Each entry whose DisplayDataCrop matches the label gets that row's value, so two
                // combinations with the same text both take it.
                foreach (EditCombination item in DataCombination)
                {
                    if (item.DisplayDataCrop == lbl1.Text)
                    {
                        Microsoft.Maui.Controls.Entry numberCombination = (Microsoft.Maui.Controls.Entry)((Layout)(gridDataCombination)).Children[i + 3];
                        if (numberCombination.Text != null && numberCombination.Text.Length > 0)
                        {
                            string txt = numberCombination.Text.Replace(',', '.');
                            if (txt == ".")
                            {
                                if (resut.Length > 2)
                                {
                                    resut += ",";
                                }
                                resut = resut + "{\"id\":" + item.Id.ToString() + ", \"value\":0,\"missing\":true}";
                            }
                            else
                            {
                                // Replace keeps the length, so this tests txt's last character:
                                // "5." becomes "5".
                                if (txt.Substring(numberCombination.Text.Length - 1, 1) == "."){
                                    txt = txt.Substring(0, txt.Length - 1);
                                }
                                if (resut.Length > 2)
                                {
                                    resut += ",";
                                }
                                // Keeps at most two decimals and drops a trailing ".0": "12,345"
                                // gives "12.34" and "7,0" gives "7". A value starting with the
                                // point, such as ".567", is left as typed because pIn must be
                                // above 0.
                                int pIn = txt.IndexOf(".");
                                if(pIn > 0 && (txt.Length - pIn) > 3)
                                {
                                    txt = txt.Substring(0, pIn + 3);
                                }
                                if (pIn > 0 && txt.Length > 2 && txt.Substring(txt.Length - 2, 2) == ".0")
                                {
                                    txt = txt.Substring(0, txt.Length - 2);
                                }
                                resut = resut + "{\"id\":" + item.Id.ToString() + ", \"value\":" + txt + "}";
                            }
                        }

                    }
                }
            }
        }
        resut += "]";
        return resut;
    }

    /// <summary>
    /// Hides the number keyboard, which also brings the buttons back through VisibleKey's setter.
    /// </summary>
    public ICommand AddCommand => new Command(() => VisibleKey = false);

    public ICommand ButCommandCancel
    {
        get
        {
            return new Command(GoButCancelCommand);
        }
    }

    /// <summary>
    /// Closes the values popup without saving; after a photo it still moves to the next sample, as
    /// GoButCommand does.
    /// </summary>
    public async void GoButCancelCommand()
    {
        this.isPopupCombination = false;
        await TryPopAsyncMopupService();
        if (!isBefore)
        {
            await GoNextSample();
        }
    }

    public ICommand ButCommandCloseVideo
    {
        get
        {
            return new Command(GoCloseVideoCommand);
        }
    }

    /// <summary>
    /// Closing the how-to video leads to the values popup when values go before photos, the step
    /// GoViewCamera skips while the tutorial is shown; DataCombination is reused, not rebuilt.
    /// </summary>
    public async void GoCloseVideoCommand()
    {
        this.isPopupVideo = false;
        await TryPopAsyncMopupService();
        if ((await this._appSettingsService.GetAppSettings()).CameraEnterEvaluationsType == CameraEnterEvaluationsEnum.BeforeTakingPictures)
        {
            this.isPopupCombination = true;
            await MopupService.Instance.PushAsync(new PopupCombinationPage(), true);
        }
    }

    public ICommand ButAcceptVideo
    {
        get
        {
            return new Command(GotAcceptVideo);
        }
    }

    /// <summary>
    /// When do-not-show-again is ticked, turns the tutorial off in the saved settings, then swaps
    /// the prompt popup for the video popup.
    /// </summary>
    public async void GotAcceptVideo()
    {
        this.isPopupWatchVideo = false;
        if (this.IsNotShowVideo)
        {
            AppSettingsDataModel _settings = await this._appSettingsService.GetAppSettings();
            _settings.CameraVisualizeHowToTakePicturesTutorial = false;
            await this._appSettingsService.SaveAppSettings(_settings);
        }
        await TryPopAsyncMopupService();
        await MopupService.Instance.PushAsync(new PopupVideo(), true);
        this.isPopupVideo = true;
    }

    /// <summary>
    /// Starts orientation readings only if they are not already running; errors are swallowed, so
    /// on devices without the sensor DegreesImage keeps its last value.
    /// </summary>
    public void ToggleGyroscopeON()
    {
        try
        {
            if (!OrientationSensor.IsMonitoring)
                OrientationSensor.Start(speed);
        }
        catch (FeatureNotSupportedException)
        {
            // Feature not supported on device
        }
        catch (Exception)
        {
            // Other error has occurred.
        }
    }

    /// <summary>
    /// Stops readings only if running, swallowing errors as ToggleGyroscopeON does.
    /// </summary>
    public void ToggleGyroscopeOFF()
    {
        try
        {
            if (OrientationSensor.IsMonitoring)
                OrientationSensor.Stop();
        }
        catch (FeatureNotSupportedException)
        {
            // Feature not supported on device
        }
        catch (Exception)
        {
            // Other error has occurred.
        }
    }

    /// <summary>
    /// Records the context and pushes CameraPage; for sample photos it also places the cursor and
    /// opens the first popup.
    /// </summary>
    public async Task GoViewCamera(Assesment assesssment, List<Sample> _samples, Trial trial, List<string> listNumPlots,int numPlot,
        bool isSampleImages)
    {
        this._assessment = assesssment;
        this._samples = _samples;
        this._trial = trial;
        this._listNumPlots = listNumPlots;
        this._numPlot = numPlot;
        this._isSampleImages = isSampleImages;
        await App.Current.MainPage.Navigation.PushAsync(new CameraPage(assesssment, _samples, trial, listNumPlots, numPlot, 
            this._PR, this._isSampleImages,this.DataCombination));
        if (!isSampleImages)
        {
            return;
        }
        // Photos start at the chosen plot (the first in data-entry order when none is chosen), on
        // its first sample without a photo. Then the tutorial, or the values to enter before the
        // first photo, open as the settings say.
        NumPlotCam = numPlot > 0 ? numPlot : int.Parse(listNumPlots[0]);
        await GoNextSample();
        AppSettingsDataModel settings = await _appSettingsService.GetAppSettings();
        // isBefore is set from settings read after GoNextSample. When the tutorial shows, the
        // values popup waits until GoCloseVideoCommand.
        isBefore = settings.CameraEnterEvaluationsType == CameraEnterEvaluationsEnum.BeforeTakingPictures;
        if (settings.CameraVisualizeHowToTakePicturesTutorial)
        {
            await ShowVideo();
        }
        else if (settings.CameraEnterEvaluationsType == CameraEnterEvaluationsEnum.BeforeTakingPictures)
        {
            await ShowCombination(true);
        }
    }

    /// <summary>
    /// The camera's shutter: saves the photo as AF_trial_assessment_plot_sample_partRated.jpg
    /// (and its small copy in low/) with its Sample row for the current plot and sample, holding
    /// the values and comment entered before it, then opens the values popup or steps to the next
    /// sample. A general view is saved as AF_trial_assessment_number.jpg with its GeneralImage row.
    /// </summary>
    public async Task GoTakePhoto(Stream photo)
    {
        if (photo == null)
        {
            return;
        }
        // The stream is read once into memory, so the same bytes feed both the full file and the
        // resized copy.
        byte[] bytes;
        using (var memory = new MemoryStream())
        {
            await photo.CopyToAsync(memory);
            bytes = memory.ToArray();
        }
        // A general view is numbered and saved as one picked from the gallery is.
        EditAssessmentViewModel edit = MainViewModel.GetInstance().EditAssessment;
        // Sample photos use 0 here; their name comes from plot, sample and part rated instead.
        int number = _isSampleImages ? 0 : await edit.GetNextNumGeneralImage();
        // Example: trial 12, assessment 34, plot 101, sample 2, part rated 5 give
        // AF_12_34_101_2_5.jpg. Any '/' becomes '_', so Path.Combine sees a single file name.
        string file = ("AF_" + _trial.Id + "_" + _assessment.Id + "_" + (_isSampleImages ? NumPlotCam + "_" + NumPlotSam + "_" + _idPR : number)).Replace('/', '_') + ".jpg";
        string folder = FileSystem.Current.AppDataDirectory;
        // CreateDirectory does nothing when low/ already exists. WriteAllBytesAsync overwrites, so
        // retaking a sample replaces both files.
        Directory.CreateDirectory(Path.Combine(folder, "low"));
        string imageLocal = Path.Combine(folder, file), imageLocalLow = Path.Combine(folder, "low", file);
        await File.WriteAllBytesAsync(imageLocal, bytes);
        await File.WriteAllBytesAsync(imageLocalLow, ServiceHelper.GetService<ICustomPlatformService>().GetResizedImageBytes(bytes));
        if (!_isSampleImages)
        {
            await edit.SaveGeneralImage(imageLocal, imageLocalLow, number, false);
            return;
        }
        // The current plot number must exist in _trial.Plots; First throws otherwise.
        Plot plot = _trial.Plots.First(p => p.Number == NumPlotCam);
        // Values saved before the photo are copied onto the sample; with none stored it gets "[]"
        // and no comment.
        CombinationsBD values = await dataService.GetCombinationFromParams(_assessment.Id, _idPR, NumPlotCam, NumPlotSam);
        Sample sample = new Sample
        {
            TrialId = _trial.Id,
            AssessmentId = _assessment.Id,
            PlotId = plot.Id,
            PlotNumber = NumPlotCam,
            SampleNumber = NumPlotSam,
            TreatNumber = plot.TreatNumber,
            Block = plot.Block,
            ColumnNumber = plot.ColumnNumber,
            PartRated = _PR,
            PartRatedId = (int)_idPR,
            NumSamplePr = SamplesPerPlot(),
            Combinations = values?.Combination ?? "[]",
            Comment = values?.Comment,
            forUpload = true,
            ImageLocal = imageLocal,
            ImageLocalLow = imageLocalLow,
            ImageUpload = "",
            DegreesImage = DegreesImage
        };
        // Uses the last known fix, which may be absent; coordinates are rounded to seven decimals.
        Location location = await Geolocation.GetLastKnownLocationAsync();
        if (location != null)
        {
            sample.Longitude = Math.Round(location.Longitude, 7);
            sample.Latitud = Math.Round(location.Latitude, 7);
            sample.Altitude = location.Altitude;
        }
        await dataService.InserOrReplaceSample(sample);
        // After photos: the popup opens on the same sample, and GoButCommand or GoButCancelCommand
        // advance. Before photos: the cursor moves first, so the popup is for the next sample. Any
        // other setting just advances.
        CameraEnterEvaluationsEnum enterType = (await _appSettingsService.GetAppSettings()).CameraEnterEvaluationsType;
        if (enterType == CameraEnterEvaluationsEnum.AfterTakingPictures)
        {
            await ShowCombination(false);
            return;
        }
        await GoNextSample();
        if (enterType == CameraEnterEvaluationsEnum.BeforeTakingPictures)
        {
            await ShowCombination(true);
        }
    }

    /// <summary>
    /// Opens the values popup, with empty entries, for the current plot and sample.
    /// </summary>
    async Task ShowCombination(bool before)
    {
        // isBefore is set before the popup opens, so the accept and cancel handlers know whether
        // to advance.
        isBefore = before;
        AddDataOrganims(_PR);
        isPopupCombination = true;
        await MopupService.Instance.PushAsync(new PopupCombinationPage(), true);
    }

    /// <summary>
    /// Samples per plot for the current part rated, from the editor's assessment groups; 1 when the
    /// editor, its data or a matching group is missing.
    /// </summary>
    long SamplesPerPlot() =>
        MainViewModel.GetInstance().EditAssessment?.DateAssessment?.GroupsSamplesPLot?.FirstOrDefault(g => g.IdPartRated == _idPR)?.SamplesPlot ?? 1;

    /// <summary>
    /// Moves to the first sample without a photo of this part rated, from the current plot on in
    /// data-entry order; with none left it stays where it is.
    /// </summary>
    async Task GoNextSample()
    {
        // Taken samples are those of this part rated with a real image path; "noimages.png" counts
        // as no photo.
        var taken = (await dataService.GetSamplesBD(_trial.Id, _assessment.Id))
            .Where(s => s.PartRatedId == _idPR && !string.IsNullOrEmpty(s.ImageLocal) && s.ImageLocal != "noimages.png")
            .Select(s => (s.PlotNumber, s.SampleNumber)).ToHashSet();
        // Scans from the current plot onward; earlier plots are not revisited, and if NumPlotCam
        // is not in the list nothing changes. Example: plots 101, 102, 103, current 102, two
        // samples per plot, both of 102 taken: the cursor moves to 103, sample 1.
        foreach (long number in _listNumPlots.Select(long.Parse).SkipWhile(n => n != NumPlotCam))
        {
            for (long numSample = 1; numSample <= SamplesPerPlot(); numSample++)
            {
                if (!taken.Contains((number, numSample)))
                {
                    Plot plot = _trial.Plots.First(p => p.Number == number);
                    NumPlotCam = (int)number;
                    NumPlotSam = (int)numSample;
                    PlotId = plot.Id;
                    NumTreatment = plot.TreatNumber;
                    SuuPR = _PR;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds DataCombination with empty entries for the part rated named namePR: one per
    /// matching combination across every crop and organism, sorted by Id.
    /// </summary>
    public void AddDataOrganims(string namePR)
    {
        this._PR = namePR;
        List<EditCombination> dataOrg = new List<EditCombination>();
        bool isVariety = false;
        string variety = "";
        // Varieties are shown only when the crops carry at least two different non-empty
        // varieties.
        foreach (string crop in this._assessment.Crops.Select(crop => crop.Variety))
        {
            if (crop != "")
            {
                if(variety == "")
                {
                    variety = crop;
                }
                else if (variety != crop)
                {
                    isVariety = true;
                }
            }
        }
        foreach (Crop item in this._assessment.Crops)
        {
            foreach (Organism item2 in item.Organisms)
            {
                foreach (Combination item3 in item2.Combinations)
                {
                    EditCombination editCombination = new EditCombination();
                    editCombination.Id = (long)item3.Id;
                    // Organism types whose name contains "NNNNN" are labelled with the crop type;
                    // others with the organism name plus the growth-stage range.
                    if (item2.OrganismType.Name.Contains("NNNNN"))
                    {
                        editCombination.Crop = item.CropType.Name;
                        editCombination.Size = "";
                    }
                    else
                    {
                        editCombination.Crop = item2.OrganismType.Name;
                        // The range is added when either bound is set and neither is "None":
                        // GsFrom "12" with GsTo "30" adds " 12-30", and GsFrom "12" with an empty
                        // GsTo adds " 12-".
                        if ((item2.GsFrom != null && item2.GsFrom != "") || (item2.GsTo != null && item2.GsTo != ""))
                        {
                            if (item2.GsFrom != "None" && item2.GsTo != "None")
                            {
                                editCombination.Crop += " " + item2.GsFrom + "-" + item2.GsTo;
                            }
                        }
                    }
                    if (isVariety)
                    {
                        editCombination.Variety = item.Variety;
                    }
                    else
                    {
                        editCombination.Variety = "";
                    }
                    editCombination.Organism = item2.OrganismType.Name;
                    editCombination.RatingType = item3.RatingType.Code;
                    editCombination.Meethod = item3.EvalMethodType.Name;
                    editCombination.Class = ((item3.Class == null) ? "1" : item3.Class);
                    editCombination.Rated = item3.PartRated.PartRatedCode.Code;
                    editCombination.PhotoType = item3.PartRated.PhotoType.Code;
                    // Size is set here by the same rule for every organism, "NNNNN" types
                    // included.
                    if ((item2.GsFrom != null && item2.GsFrom != "") || (item2.GsTo != null && item2.GsTo != ""))
                    {
                        if (item2.GsFrom != "None" && item2.GsTo != "None")
                        {
                            editCombination.Size = " " + item2.GsFrom + "-" + item2.GsTo;
                        }
                        else
                        {
                            editCombination.Size = "";
                        }
                    }
                    else
                    {
                        editCombination.Size = "";
                    }
                    editCombination.Name = item3.PartRated.Name;
                    editCombination.Use = "";
                    editCombination.Entrytext = "";
                    // Use keeps only its first character, or "?" when null.
                    if (item3.Use != null)
                    {
                        editCombination.Use = item3.Use.Substring(0, 1);
                    }
                    else
                    {
                        editCombination.Use = "?";
                    }
                    // Only combinations of the requested part rated are kept; the others are built
                    // and dropped.
                    if (item3.PartRated.Name == namePR)
                    {
                        dataOrg.Add(editCombination);
                    }
                }
            }
        }
        DataCombination = (from c in dataOrg orderby c.Id ascending select c).ToList();
    }

    /// <summary>
    /// Shows the how-to prompt; GotAcceptVideo then replaces it with the video.
    /// </summary>
    public async Task ShowVideo()
    {
        await MopupService.Instance.PushAsync(new PopupWatchVideo(), true);
    }

    /// <summary>
    /// Pops only when the popup stack holds at least one popup.
    /// </summary>
    private async Task TryPopAsyncMopupService()
    {
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync(true);
        }
    }

    /// <summary>
    /// Variant that also sets _idPR. It fills no Crop, Use or Entrytext, always copies the crop's
    /// variety, and appends the growth-stage range even when a bound is "None".
    /// </summary>
    public void addDataOrganims(string namePR, long idPR)
    {
        this._PR = namePR;
        this._idPR = idPR;
        List<EditCombination> dataOrg = new List<EditCombination>();
        foreach (Crop item in this._assessment.Crops)
        {
            foreach (Organism item2 in item.Organisms)
            {
                foreach (Combination item3 in item2.Combinations)
                {
                    EditCombination editCombination = new EditCombination();
                    editCombination.Id = (long)item3.Id;
                    editCombination.Organism = item2.OrganismType.Name;
                    editCombination.Variety = item.Variety;
                    editCombination.RatingType = item3.RatingType.Code;
                    editCombination.Meethod = item3.EvalMethodType.Name;
                    editCombination.Class = ((item3.Class == null) ? "1" : item3.Class);
                    editCombination.Rated = item3.PartRated.PartRatedCode.Code;
                    editCombination.PhotoType = item3.PartRated.PhotoType.Code;
                    if ((item2.GsFrom != null && item2.GsFrom != "") || (item2.GsTo != null && item2.GsTo != ""))
                    {
                        editCombination.Size = " " + item2.GsFrom + "-" + item2.GsTo;
                    }
                    else
                    {
                        editCombination.Size = "";
                    }
                    editCombination.Name = item3.PartRated.Name;
                    if (item3.PartRated.Name == namePR)
                    {
                        dataOrg.Add(editCombination);
                    }
                }
            }
        }
        DataCombination = (from c in dataOrg orderby c.Id ascending select c).ToList();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Stops speech recognition if a manager was resolved; failures are tracked and logged, not
    /// thrown.
    /// </summary>
    internal void DisableSpeechRecognition()
    {
        try
        {
            _speechRecognitionManager?.StopSpeechRecognition();
        }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
    }
}
