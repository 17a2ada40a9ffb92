/*
 * Builds the image carousel for the current trial and assessment, as one of two strips chosen by
 * IsGeneralImage. In sample mode it loads the stored samples, and if there are none it first
 * stores one placeholder per plot. It sorts them by plot or by treatment, fills the header fields
 * from the sample at MyPosition, and makes one card per imaged sample. It then adds a
 * "noimages.png" card for each non-image combination that has no card yet. In general mode it
 * makes cards from the general images and videos and resolves the header text for MyPosition. Both
 * modes publish the sorted strip through MyDataSource, and any exception is logged rather than
 * rethrown.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Models;
using MiroLix.Models.Enum;
using Microsoft.AppCenter.Crashes;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Needs both trial and Assesment; the private loaders below dereference them without their own
    /// checks, so this early return guards them.
    /// </summary>
    public async Task AddDataCarosuel()
    {
        try
        {
            if (trial == null || Assesment == null)
            {
                return;
            }
            else
            {
                if (!IsGeneralImage)
                {
                    // Stored samples for this trial and assessment, read through dataService.
                    List<Sample> samples = await LoadSamplesFromBD();
                    // When nothing is stored yet, each plot gets one placeholder sample and the
                    // batch is inserted, so later calls load these rows instead of creating them
                    // again.
                    if (samples == null || samples.Count <= 0)
                    {
                        foreach (var plot in trial.Plots)
                        {
                            // The placeholder is marked by SampleNumber 99999 and PartRatedId
                            // int.MaxValue, which sorts it after any real part rated in the same
                            // plot, and it points at "noimages.png".
                            Sample sample = new()
                            {
                                TrialId = trial.Id,
                                AssessmentId = assesment.Id,
                                PlotNumber = plot.Number,
                                PlotId = plot.Id,
                                SampleNumber = 99999,
                                TreatNumber = plot.TreatNumber,
                                PartRatedId = int.MaxValue,
                                Combinations = "",
                                forUpload = true,
                                PartRated = "",
                                ImageLocal = "noimages.png",
                                ImageLocalLow = "noimages.png",
                                ImageUpload = "",
                            };
                            samples.Add(sample);
                        }
                        await dataService.Insert(samples);
                    }
                    // Default order is plot, then part rated, then sample, using tuple comparison
                    // field by field.
                    samples = samples.OrderBy(p => (p.PlotNumber, p.PartRatedId, p.SampleNumber)).ToList();

                    // The app setting can replace that order: GrowingTreatmentNumber sorts by
                    // treatment first, so plot 5 in treatment 1 comes before plot 2 in treatment
                    // 3.
                    if (((await _appSettingsService.GetAppSettings())).OrderDataEntry == OrderDataEntryEnum.GrowingTreatmentNumber)
                    {
                        samples = samples.OrderBy(p => (p.TreatNumber, p.PlotNumber, p.PartRatedId, p.SampleNumber)).ToList();
                    }
                    // The sorted list is kept in _samples, so its order matches the index used for
                    // the header fields below.
                    _samples = samples;
                    if (samples != null)
                    {
                        // The header reads samples[MyPosition], so MyPosition must index the
                        // sorted sample list; a value outside its range throws into the catch
                        // block.
                        PlotCarrusel = samples[MyPosition].PlotNumber.ToString();
                        // Sample numbers 99999 (plot placeholder) and 0 show an empty sample
                        // label.
                        if (samples[MyPosition].SampleNumber == 99999 || samples[MyPosition].SampleNumber == 0)
                        {
                            SampleCarrusel = "";
                        }
                        else
                        {
                            SampleCarrusel = samples[MyPosition].SampleNumber.ToString();
                        }
                        TreatCarrusel = samples[MyPosition].TreatNumber.ToString();
                        PRCarrusel = samples[MyPosition].PartRated;
                        // The upload icon appears when forUpload is false and is hidden when it is
                        // true.
                        ImageUpload = samples[MyPosition].forUpload ? "" : "ic_upload_car.png";
                    }
                    else
                    {
                        PlotCarrusel = "__";
                        SampleCarrusel = "__";
                        TreatCarrusel = "__";
                        PRCarrusel = "__";
                    }
                    List<CarouselData> carusel = new();
                    if (samples != null)
                    {
                        List<CombinationsBD> cob = new();
                        // Non-image and image combinations defined for the assessment, ordered by
                        // plot and sample so they are visited in that order for each sample.
                        cob = await dataService.GetCombinationBD(Assesment.Id);
                        cob = cob.OrderBy(x => (x.NumPlot, x.NumSample)).ToList();
                        foreach (var sam in samples)
                        {
                            if (sam != null)
                            {
                                // Card built from a stored sample, carrying its Id, sample number
                                // and part rated id.
                                var newCarousel = new CarouselData(sam.forUpload, sam.Id, sam.SampleNumber.ToString(), sam.PartRatedId.ToString())
                                {
                                    ImageSor = sam.ImageLocalLow,
                                    ImageCarr = sam.ImageLocalLow,
                                    ImageUpload = sam.forUpload ? "" : "ic_upload_car.png",
                                    index = 0,
                                    NumPlotCar = sam.PlotNumber,
                                    NumSampleCar = sam.SampleNumber,
                                    TextSample = sam.SampleNumber.ToString(),
                                    TextPR = sam.PartRated,
                                    DegreesImage = sam.DegreesImage,
                                    TextTreat = sam.TreatNumber.ToString()
                                };
                                // A placeholder card gets sample number 0 and no label, so it
                                // sorts first within its plot in the strip.
                                if (sam.SampleNumber == 99999)
                                {
                                    newCarousel.NumSampleCar = 0;
                                    newCarousel.TextSample = "";
                                }

                                // Only real samples with a local image path become image cards;
                                // placeholders never enter the strip themselves.
                                if (sam.SampleNumber != 99999 && sam.ImageLocal != null && sam.ImageLocal.Length > 0)
                                {
                                    // Rotation is asked of the platform service for the card's
                                    // image path.
                                    newCarousel.Rotation = _platformService.GetSampleImagePhotoRotationToApply(newCarousel.ImageCarr);
                                    carusel.Add(newCarousel);
                                }

                                // Keys of combinations already added while handling this sample;
                                // it starts empty for each sample.
                                List<string> carrusela = new();
                                foreach (var c in cob)
                                {
                                    // Only non-image combinations of the sample's own plot are
                                    // considered.
                                    if (c.NumPlot == sam.PlotNumber && (!c.IsImage))
                                    {
                                        Boolean NoEsta = false;
                                        // NoEsta becomes true when any card already in the strip
                                        // has the same plot, sample number and part rated text,
                                        // including cards added for earlier samples.
                                        foreach (var p in carusel)
                                        {
                                            if (p.NumPlotCar == c.NumPlot && p.NumSampleCar == c.NumSample && p.TextPR == c.PartRated)
                                            {
                                                NoEsta = true;
                                            }
                                        }
                                        if (!NoEsta)
                                        {
                                            Boolean Repetido = false;
                                            foreach (string car in carrusela)
                                            {
                                                // Key is plot, sample number and part rated
                                                // concatenated as text, e.g. plot 3, sample 2,
                                                // "Leaf" gives "32Leaf".
                                                string rem = c.NumPlot.ToString() + c.NumSample.ToString() + c.PartRated;
                                                if (car == rem)
                                                {
                                                    Repetido = true;
                                                }
                                            }
                                            // For a placeholder sample (99999) the repeat check is
                                            // bypassed.
                                            if (!Repetido || sam.SampleNumber == 99999)
                                            {
                                                string ca = c.NumPlot.ToString() + c.NumSample.ToString() + c.PartRated;
                                                carrusela.Add(ca);

                                                // Placeholder card for a combination without an
                                                // image: it takes the current sample's Id and treats
                                                // IsUpload the opposite way to forUpload, showing
                                                // the upload icon when IsUpload is true.
                                                var newCarousel2 = new CarouselData(!c.IsUpload, sam.Id, c.NumSample.ToString(), c.PartRateId.ToString())
                                                {
                                                    ImageSor = "noimages.png",
                                                    ImageCarr = "noimages.png",
                                                    Rotation = 90,
                                                    ImageUpload = c.IsUpload ? "ic_upload_car.png" : "",
                                                    index = 0,
                                                    NumPlotCar = c.NumPlot,
                                                    NumSampleCar = c.NumSample,
                                                    TextSample = c.NumSample.ToString(),
                                                    TextPR = c.PartRated,
                                                    TextTreat = c.NumTreatment.ToString()
                                                };
                                                carusel.Add(newCarousel2);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // The strip is always ordered by plot and then sample number, whatever order
                    // the setting gave to _samples.
                    MyDataSource = carusel.OrderBy(x => x.NumPlotCar).ThenBy(y => y.NumSampleCar).ToList();
                    if (MyDataSource != null)
                    {
                        MyPosition = MyPosition;
                    }
                    // The carousel shows only when at least one card was built.
                    IsVisibleCarrusel = carusel.Count > 0;
                }
                else
                {
                    // General mode hides the sample carousel and sets the toggle label that offers
                    // switching back to sample images.
                    IsVisibleCarrusel = false;
                    IsSampleImages = false;
                    TxtChangeSamGen = "Change to Sample images";
                    List<CarouselData> carusel = new();
                    List<GeneralImage> generalImage;
                    generalImage = await LoadGeneralImageFromBD();

                    // General videos come directly from dataService, unlike images, which go
                    // through the null-checking loader.
                    var generalVideos = await dataService.GetGeneralVideoBD(trial.Id, Assesment.Id);
                    // When the image list is null, no video cards are added either, so the strip
                    // stays empty.
                    if (generalImage != null)
                    {
                        foreach (var gen in generalImage)
                        {
                            if (gen != null)
                            {
                                // General cards have no sample Id, sample number or part rated id.
                                var newCarousel2 = new CarouselData(gen.forUpload, null, null, null)
                                {
                                    ImageSor = gen.ImageLocalLow,
                                    ImageCarr = gen.ImageLocalLow,
                                    IsFromGallery = gen.IsFromGallery
                                };
                                newCarousel2.Rotation = _platformService.GetSampleImagePhotoRotationToApply(newCarousel2.ImageCarr);
                                if (!gen.forUpload)
                                {
                                    newCarousel2.ImageUpload = "ic_upload_car.png";
                                }
                                else
                                {
                                    newCarousel2.ImageUpload = "";
                                }
                                newCarousel2.index = 0;
                                // Plot 0 for every general card, so the strip sorts by image or
                                // video number alone and images and videos interleave by number.
                                newCarousel2.NumPlotCar = 0;
                                newCarousel2.NumSampleCar = gen.ImageNumber;
                                newCarousel2.TextSample = "";
                                newCarousel2.TextPR = "";
                                newCarousel2.TextTreat = "";
                                newCarousel2.DegreesImage = gen.DegreesImage;
                                carusel.Add(newCarousel2);
                            }
                        }
                        foreach (var genVid in generalVideos)
                        {
                            if (genVid != null)
                            {
                                var newCarousel2 = new CarouselData(genVid.forUpload, null, null, null)
                                {
                                    ImageSor = genVid.ImageLocal,
                                    Rotation= 0
                                };
                                // On iOS a video card shows a fixed play icon rotated 90 degrees;
                                // elsewhere it shows the low-resolution thumbnail, or a play
                                // circle when none is stored.
                                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                                {
                                    newCarousel2.Rotation = 90;
                                    newCarousel2.ImageCarr = "ic_play_icon.png";
                                }
                                else
                                {
                                    if (genVid.ImageLocalLow == null)
                                    {
                                        newCarousel2.ImageCarr = "ic_play_circle.png";
                                    }
                                    else
                                    {
                                        newCarousel2.ImageCarr = genVid.ImageLocalLow;
                                    }
                                }
                                
                                if (!genVid.forUpload)
                                {
                                    newCarousel2.ImageUpload = "ic_upload_car.png";
                                }
                                else
                                {
                                    newCarousel2.ImageUpload = "";
                                }
                                newCarousel2.index = 0;
                                newCarousel2.NumPlotCar = 0;
                                newCarousel2.NumSampleCar = genVid.VideoNumber;
                                newCarousel2.TextSample = "";
                                newCarousel2.TextPR = "";
                                newCarousel2.TextTreat = "";
                                carusel.Add(newCarousel2);
                            }
                        }
                    }
                    var ordered = carusel.OrderBy(x => x.NumPlotCar).ThenBy(y => y.NumSampleCar).ToList();
                    if (generalImage != null)
                    {
                        // MyPosition indexes the sorted strip; pos is that item's place in the
                        // unsorted list, which holds general images first, then videos.
                        int pos = MyPosition >= 0 && MyPosition < ordered.Count ? carusel.IndexOf(ordered[MyPosition]) : carusel.Count;
                        // A pos below the image count means the selected card is a general image.
                        if (generalImage.Count > pos)
                        {
                            NumImageGen = "General Image: " + generalImage[pos].ImageNumber;
                            if (!generalImage[pos].forUpload)
                            {
                                ImageUpload = "ic_upload_car.png";
                            }
                            else
                            {
                                ImageUpload = generalImage[pos].ImageUpload;
                            }
                        }
                        else
                        {
                            // Otherwise the offset past the images indexes the videos: with 3
                            // images and 2 videos, pos 4 gives po 1, the second video.
                            int po = pos;
                            if (generalImage != null)
                            {
                                po = po - generalImage.Count;
                            }
                            if (generalVideos.Count>po)
                            {
                                NumImageGen = "General Video: " + generalVideos[po].VideoNumber;
                                if (!generalVideos[po].forUpload)
                                {
                                    ImageUpload = "ic_upload_car.png";
                                }
                                else
                                {
                                    ImageUpload = generalVideos[po].ImageUpload;
                                }
                            }
                            else
                            {
                                // When pos matches no image or video, e.g. an out-of-range
                                // MyPosition giving pos equal to the card count, the position
                                // resets to 0 and the header is cleared.
                                MyPosition = 0;
                                NumImageGen = "";
                                ImageUpload = "";
                            }
                        }
                    }

                    // The strip is published only after the header fields have been set.
                    MyDataSource = ordered;
                }
            }
        }
        catch (Exception e)
        {
            // Errors are written to the console and reported to App Center; the method returns
            // normally, so properties set before the failure keep their new values.
            Console.WriteLine(e.ToString());
            Console.Write(e.StackTrace);
            Crashes.TrackError(e);
        }
    }

    /// <summary>
    /// Overload that takes the trial and assessment ids explicitly instead of reading trial and
    /// Assesment.
    /// </summary>
    private async Task<List<GeneralImage>> LoadGeneralImageFromBD(long Idtrial, long IdAssessemnt)
    {
        return await dataService.GetGeneralImageBD(Idtrial, IdAssessemnt);
    }
    private async Task<List<GeneralImage>> LoadGeneralImageFromBD()
    {
        // Returns null when either trial or Assesment is missing; AddDataCarosuel checks for null
        // before using the list.
        if (Assesment == null || trial == null)
        {
            return null;
        }
        return await dataService.GetGeneralImageBD(trial.Id, Assesment.Id);
    }

    private async Task<List<Sample>> LoadSamplesFromBD()
    {
        // No null guard here; it relies on AddDataCarosuel having already checked trial and
        // Assesment.
        return await dataService.GetSamplesBD(trial.Id, Assesment.Id);
    }
}
