/*
 * Holds one carousel item's texts, counters and image paths, and turns a tap on it into navigation
 * or deletion. The constructor builds TapCommand around OnImageClicked, which works through the
 * shared MainViewModel instance. A video path opens SeeVideoView, and any other real path opens
 * SeeImageView. The "noimages.png" placeholder offers, only in upload mode, to delete the sample
 * and then reload the carousel through EditAssessment.
 */
using MiroLix.Common;
using MiroLix.Views;

namespace MiroLix.ViewModels;

public class CarouselData
{
    public EventHandler TapClickEventHandler;

    public string TextPlot { get; set; }
    public string TextTreat { get; set; }
    public string? TextPR { get; set; }
    public string TextSample { get; set; }

    public long NumPlotCar { get; set; }


    public long NumSampleCar { get; set; }

    public string Crop { get; set; }
    public string SampleSize { get; set; }
    public string ImageSor { get; set; }

    public string ImageCarr { get; set; }

    public long Rotation { get; set; }

    public string ImageUpload { get; set; }
    public int index { get; set; }

    public Command TapCommand { get; set; }

    public string? DegreesImage { get; set; }

    public bool IsFromGallery { get; set; }

    public CarouselData(bool ForUpload, string SampleId,string NumSampleCar, string PartRateId)
    {
        // ImageSor, DegreesImage and IsFromGallery are read when the command runs, so values set
        // after construction are used. The other arguments are fixed here, and the string
        // NumSampleCar argument is passed on, not the long property of that name.
        TapCommand = new Command(async () => await OnImageClicked(ImageSor, ForUpload, SampleId, NumSampleCar, PartRateId,DegreesImage, IsFromGallery));
    }

    public async Task OnImageClicked(string imageSor, bool forUpload, string SampleId, string NumSampleCar,string PartRateId, string? DegreesImage = null, bool isFromGallery = false)
    {
        var MainView = MainViewModel.GetInstance();
        if (imageSor != "noimages.png")
        {

            // Paths containing "AF_V_" are handled as videos, and a missing file shows an alert
            // instead of navigating.
            if (imageSor.Contains("AF_V_"))
            {

                if (File.Exists(imageSor))
                {
                    MainView.SeeVideo = new SeeVideoViewModel(imageSor, forUpload);
                    await Application.Current.MainPage.Navigation.PushAsync(new SeeVideoView());
                }
                else
                {
                    await Application.Current.MainPage.CustomDisplayAlert("Video not available", "The video was uploaded and deleted from this device", "Accept");
                    return;
                }
                
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        if (forUpload)
                        {
                            // In Android upload mode "low/AF_" is replaced by "AF_", so for
                            // example "x/low/AF_1.jpg" becomes "x/AF_1.jpg".
                            MainView.SeeImage = new SeeImageViewModel(imageSor.Replace("low/AF_", "AF_"), forUpload, DegreesImage, isFromGallery);
                        }
                        else
                        {
                            MainView.SeeImage = new SeeImageViewModel(imageSor, forUpload, DegreesImage, isFromGallery);
                        }
                    }
                    else
                    {
                        MainView.SeeImage = new SeeImageViewModel(imageSor, forUpload, DegreesImage, isFromGallery);
                    }
                
                });
                
                await Application.Current.MainPage.Navigation.PushAsync(new SeeImageView());
            }

        
        }else
        {
          // Tapping the placeholder outside upload mode does nothing.
          if(forUpload)
            {

                var answer = await Application.Current.MainPage.CustomDisplayAlert("Delete Sample", $"Do you want to delete this Sample?", "Yes", "No");

                if(answer)
                {
                    // The carousel is rebuilt only after DeleteSampleId reports success; a false
                    // result shows an error alert and leaves the items as they are.
                    if(await MainView.EditAssessment.DeleteSampleId(SampleId,NumSampleCar.ToString(),PartRateId))
                    {
                        await MainView.EditAssessment.AddDataCarosuel();
                    }
                    else
                    {
                        await Application.Current.MainPage.CustomDisplayAlert("Delete Sample", "Error removing sample, please try again", "Accept");
                    }
                }


            }
        }
    }

  
}
