/*
 * A camera page that receives an assessment's context, shares it with its camera preview control,
 * and starts the first detected camera once the preview reports its cameras. Back navigation from
 * the toolbar or the hardware button runs through GoInit. Each press closes at most one open
 * popup, in a fixed order of video, watch-video, then combination. Only when none of those is open
 * does it leave the page and refresh the assessment editor.
 */
using MiroLix.CustomViews;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Models.Enum;
using MiroLix.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Services;

namespace MiroLix.Views;



[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CameraPage : ContentPage
{
    /// <summary>
    /// These values are set once by the constructor and copied onto CameraPreview; the lists are
    /// the same instances, so changes made through either side are seen by both.
    /// </summary>
    public Assesment _assessment { get; set; }
    public List<Sample> _samples { get; private set; }
    public Trial _trial { get; private set; }
    public int _numPlot { get; private set; }
    public List<string> _listNumPlots { get; private set; }
    public string _PR { get; private set; }
    public bool _isSampleImages { get; private set; }

    public List<EditCombination> _DataCombination { get; set; }
    /// <summary>
    /// Resolved in the constructor and read by GoInit to decide whether the combination popup
    /// reopens after the watch-video popup closes.
    /// </summary>
    readonly IAppSettingsService _appSettingsService;

    public CameraPage(Assesment assessment, List<Sample> samples, Trial trial, List<string> listNumPlots, int numPlot, string _PR, bool isSampleImages, List<EditCombination> dataCombination)
    {
        try
        {
            // Everything runs inside one try block, so a failure here or later leaves the page
            // partly initialised and only writes the message to the console.
            _appSettingsService = ServiceHelper.GetService<IAppSettingsService>();

            InitializeComponent();

            _assessment = assessment;
            _samples = samples;
            _trial = trial;
            _listNumPlots = listNumPlots;
            _numPlot = numPlot;
            this._PR = _PR;
            _isSampleImages = isSampleImages;
            _DataCombination = dataCombination;

            CameraPreview._assessment = assessment;
            CameraPreview._samples = samples; 
            CameraPreview._listNumPlots = listNumPlots;
            CameraPreview._trial = trial;
            CameraPreview._numPlot = numPlot;
            CameraPreview._PR = _PR;
            CameraPreview._isSampleImages = isSampleImages;
            CameraPreview._DataCombination = dataCombination;

            // Starting the camera waits for this event, because the preview has no camera list
            // before it fires.
            CameraPreview.CamerasLoaded += CameraView_CamerasLoaded;
            // The shutter hands the photo to the camera's view model, which saves it.
            CameraPreview.CameraClick = new Command(async () => await MainViewModel.GetInstance().Camera.GoTakePhoto(await CameraPreview.TakePhotoAsync()));

            StackLayout stackLayout = new()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            stackLayout.Children.Add(new Label
            {
                Text = assessment.CodeTrial,
                BackgroundColor = Color.FromArgb("#65AC1E"),
                FontSize = 15,
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });

            // The title bar shows the trial code on a green background in place of a plain title.
            NavigationPage.SetTitleView(this, stackLayout);
        }
        catch (Exception ex)
        {
            Console.WriteLine("\t\t\tERROR open camera: {0}", ex.Message);
        }
    }

    private void CameraView_CamerasLoaded(object sender, EventArgs e)
    {
        // With no camera detected nothing starts, and the preview stays empty.
        if (CameraPreview.NumCamerasDetected > 0)
        {
            CameraPreview.Camera = CameraPreview.Cameras.First();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The start call is marshalled to the main thread and given a default-constructed
                // Size.
                await CameraPreview.StartCameraAsync(new Microsoft.Maui.Graphics.Size());
            });
        }
    }

    private void HomeCamCommand(object sender, EventArgs e)
    {
        // GoInit is not awaited here, so its own try/catch is what handles any errors.
        GoInit();
    }

    protected override bool OnBackButtonPressed()
    {
        GoInit();
        // Returning true consumes the hardware back press, and GoInit decides what closing means.
        return true;
    }

    /// <summary>
    /// Returns to the assessment, this function is used to carry out the back button
    /// </summary>
    public async Task GoInit()
    {
        try
        {
            // While a plot-comment popup is open, back does nothing.
            if (MopupService.Instance.PopupStack.Any(p => p.GetType() == typeof(Views.PlotComment.AddSinglePlotComment) || p.GetType() == typeof(Views.PlotComment.AddMultiplePlotComment)))
            {
                return;
            }

            MainViewModel main = MainViewModel.GetInstance();

            // Clearing the flag before popping means the next press moves on to the following
            // check.
            if (main.Camera.isPopupVideo)
            {
                main.Camera.isPopupVideo = false;

                await TryPopAsyncMopupService();
            }
            else if (main.Camera.isPopupWatchVideo)
            {
                main.Camera.isPopupWatchVideo = false;

                await TryPopAsyncMopupService();

                var appSettings = await _appSettingsService.GetAppSettings();
                // With BeforeTakingPictures set, closing the watch-video popup opens the
                // combination popup and sets its flag, so the next back press closes that popup
                // instead of the page.
                if (appSettings.CameraEnterEvaluationsType == CameraEnterEvaluationsEnum.BeforeTakingPictures)
                {
                    main.Camera.isPopupCombination = true;
                    await MopupService.Instance.PushAsync(new PopupCombinationPage(), true);
                }
            }
            else if (main.Camera.isPopupCombination)
            {
                main.Camera.isPopupCombination = false;

                await TryPopAsyncMopupService();
            }
            else
            {
                // The page is popped without animation before the gyroscope and speech recognition
                // are stopped and the assessment is reloaded for _assessment and _trial.
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopAsync(false);

                //Turn off Gyroscope
                main.Camera.ToggleGyroscopeOFF();

                main.Camera.DisableSpeechRecognition();

                await MainViewModel.GetInstance().EditAssessment.EditAssessmentViewModelCam(_assessment, _trial);

                await MainViewModel.GetInstance().EditAssessment.AddDataCarosuel();

                // The analysis view model is optional, so its follow-up call runs only when it
                // exists.
                if (main.AssessmentAnalysis != null)
                {
                    main.AssessmentAnalysis.GoButOrderAccept();
                }


            }

        }
        catch (Exception ex)
        {
            Console.WriteLine("\t\t\tERROR open camera: {0}", ex.Message);
        }
    }

    private async Task TryPopAsyncMopupService()
    {
        // Checking the stack first avoids calling PopAsync when no popup is open.
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync(true);
        }
    }

    private void OnPictureFinished()
    {
        DisplayAlert("Confirm", "Picture Taken", "", "Ok");
    }

    private void CameraPreview_OnSizeChanged(object sender, EventArgs e)
    {
        CameraPreview cameraView = sender as CameraPreview;

        // Size changes with a zero height or width during layout are ignored.
        if (cameraView is not null && cameraView.Height > 0 && cameraView.Width > 0)
        {
            cameraView.CameraSizeChanged();
        }
    }
}
