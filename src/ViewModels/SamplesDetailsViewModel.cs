/*
 * Builds a grid of sample cards, grouped by part-rated name, for one assessment. Each card is
 * labelled with how many values are recorded for it against how many combinations its part has.
 * The constructor sorts the cards and the stored CombinationsBD rows, counts combinations per part
 * from Assessment.Crops, sets each card's label and colour from its matching row's JSON, and
 * groups the cards into ListDetailSamples. FilterSamples switches between that grouping and a full
 * plot-by-sample grid built from ListPlot and the largest Subsamples_number per part, where gaps
 * get placeholder cards. LisDetailSampleFilter keeps the grouping so a second toggle can restore
 * it, and IconFilter records which view is showing.
 */
using MiroLix.Common.Services;
using MiroLix.Models;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace MiroLix.ViewModels
{
    public class SamplesDetailsViewModel : INotifyPropertyChanged
    {
        private DataService dataService;
        private ApiService apiService;

        /// <summary>
        /// A DetailsSamples is itself the card list for one part-rated name; DataCarousel returns
        /// the same instance, so adding through either fills one list.
        /// </summary>
        public class DetailsSamples : List<CarouselData>
        {
            public string NamePR { get; set; }
            public List<CarouselData> DataCarousel { get { return this; } }
        }

        private List<DetailsSamples> _listDetailSamples;

        private string _codeTrial;
        private string _evNumber;

        private string _iconFilter;

        private long NumMaxSamples;

        /// <summary>
        /// Plot numbers laid out by the full grid in FilterSamples, in the order given.
        /// </summary>
        private List<long> ListPlot;

        public ICommand FilterCommand { get; }

        /// <summary>
        /// Kept so FilterSamples and GetMaxComb can rescan its crops, organisms and combinations.
        /// </summary>
        public Assesment Assessment;

        public ICommand commBack { get; }

        public List<DetailsSamples> ListDetailSamples
        {
            get { return _listDetailSamples; }
            set
            {
                if (_listDetailSamples != value)
                {
                    _listDetailSamples = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListDetailSamples)));
                }
            }
        }

        public string CodeTrial
        {
            get { return _codeTrial; }
            set
            {
                if (_codeTrial != value)
                {
                    _codeTrial = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CodeTrial)));
                }
            }
        }

        public string EvNumber
        {
            get { return _evNumber; }
            set
            {
                if (_evNumber != value)
                {
                    _evNumber = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EvNumber)));
                }
            }
        }

        public string IconFilter
        {
            get { return _iconFilter; }
            set
            {
                if (_iconFilter != value)
                {
                    _iconFilter = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconFilter)));
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Holds the constructor's grouping while the full grid is showing; it is filled on the
        /// first switch and reused after that.
        /// </summary>
        public List<DetailsSamples> LisDetailSampleFilter = new List<DetailsSamples>();

        public SamplesDetailsViewModel(List<CarouselData> lCarousel, Assesment assesment, List<CombinationsBD> listValueComb, long numMaxSamples, List<long> listPlot)
        {
            // Any exception while building is logged and sent to Crashes.TrackError, leaving
            // ListDetailSamples holding only the groups built before the failure.
            try
            {

                dataService = DataService.Instance;
                FilterCommand = new Command(FilterSamples);
                commBack = new Command(goBack);
                IconFilter = "ic_filter_alt.png";
                CodeTrial = assesment.CodeTrial;
                EvNumber = assesment.EvNumber;
                NumMaxSamples = numMaxSamples;
                ListPlot = listPlot;
                Assessment = assesment;

                // Sorting by part name first keeps cards of one part together, which the grouping
                // below relies on: a new group opens only when TextPR differs from the previous
                // card.
                lCarousel = lCarousel.OrderBy(c => c.TextPR).ThenBy(c => c.NumPlotCar).ThenBy(c => c.NumSampleCar).ToList();
                listValueComb = listValueComb.OrderBy(x => x.PartRated).ThenBy(x => x.NumPlot).ThenBy(x => x.NumSample).ToList();

                string nameOld = "";

                ListDetailSamples = new List<DetailsSamples>();

                foreach (CarouselData item in lCarousel)
                {

                    // Counts every combination in the assessment whose part-rated name matches the
                    // card; two organisms with one 'Leaf' combination each give 2 for a 'Leaf'
                    // card.
                    var numSamplesComb = 0;
                    foreach (Crop crop in assesment.Crops)
                    {
                        foreach (Organism organism in crop.Organisms)
                        {
                            foreach (Combination combination in organism.Combinations)
                            {
                                if (combination.PartRated.Name == item.TextPR)
                                {
                                    numSamplesComb += 1;
                                }
                            }
                        }
                    }

                    // Defaults: '0/N' in red until a stored row says otherwise.
                    item.TextSample = "0" + "/" + numSamplesComb.ToString();
                    item.SampleSize = "Red";
                    item.TextTreat = "Black";

                    if (listValueComb != null && listValueComb.Count > 0)
                    {

                        foreach (CombinationsBD combination in listValueComb)
                        {
                            // A stored row belongs to a card only when sample number, plot number
                            // and part name all match.
                            if (combination.NumSample == item.NumSampleCar && combination.NumPlot == item.NumPlotCar && combination.PartRated == item.TextPR)
                            {
                                // Numbers in the stored JSON are parsed with the device's current
                                // culture.
                                JsonSerializerSettings settings = new JsonSerializerSettings
                                {
                                    Culture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name)
                                };

                                var listValue = JsonConvert.DeserializeObject<CombinationValue[]>(combination.Combination, settings);

                                // If the JSON gives null, the search stops and the card keeps its
                                // '0/N' red label.
                                if (listValue == null)
                                    break;

                                // The label shows stored values against combinations: 3 values for
                                // 4 combinations gives '3/4' in red, and 4 of 4 gives '4/4' in
                                // black.
                                long nSamplesval = listValue.Length;

                                item.TextSample = nSamplesval.ToString() + "/" + numSamplesComb.ToString();
                                if (numSamplesComb == nSamplesval)
                                {
                                    item.SampleSize = "Black";
                                }
                                else
                                {
                                    item.SampleSize = "Red";
                                }
                                // Only the first matching row is used.
                                break;
                            }



                        }
                    }

                    // Because of the sort, a repeated name always belongs to the most recently
                    // opened group, which the else branch finds by name.
                    if (item.TextPR != nameOld)
                    {



                        nameOld = item.TextPR;
                        DetailsSamples detailsSamples = new DetailsSamples();
                        detailsSamples.NamePR = item.TextPR;
                        detailsSamples.DataCarousel.Add(item);
                        ListDetailSamples.Add(detailsSamples);

                    }
                    else
                    {
                        foreach (DetailsSamples item1 in ListDetailSamples)
                        {
                            if (item1.NamePR == item.TextPR)
                            {
                                item1.DataCarousel.Add(item);
                                break;
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async void goBack()
        {
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }

        public async void FilterSamples()
        {
            try
            {

                // IconFilter doubles as the toggle state: the plain icon means the grouped view is
                // showing, so this branch switches to the full grid and swaps the icon.
                if (IconFilter == "ic_filter_alt.png")
                {
                    IconFilter = "ic_filter_alt_off.png";

                    // The grouping is saved only while nothing is stored yet, so later toggles
                    // keep restoring the constructor's grouping and never a grid.
                    if (LisDetailSampleFilter == null || LisDetailSampleFilter.Count == 0) LisDetailSampleFilter = ListDetailSamples;

                    List<DetailsSamples> ListDetailSamplesNew = new List<DetailsSamples>();

                    //Para hacer en funcion del numero de muetras de cada parela, sea la parcela que sea (hasta máximo de muestras);
                    Dictionary<string, long> numSamplesPlot = new Dictionary<string, long>();
                    foreach (Crop c in Assessment.Crops)
                    {
                        foreach (Organism o in c.Organisms)
                        {
                            foreach (Combination combination in o.Combinations)
                            {
                                // Makes one empty group per distinct part name, in the order the
                                // combinations are met, and records the largest Subsamples_number
                                // for each name; 'Leaf' combinations with 3 and 5 subsamples give
                                // 5 sample slots per plot.
                                if (ListDetailSamplesNew.Find((x) => x.NamePR == combination.PartRated.Name) == null)
                                {
                                    DetailsSamples detailsSamples = new DetailsSamples();
                                    detailsSamples.NamePR = combination.PartRated.Name;
                                    ListDetailSamplesNew.Add(detailsSamples);
                                }
                                if (!numSamplesPlot.ContainsKey(combination.PartRated.Name))
                                {
                                    numSamplesPlot.Add(combination.PartRated.Name, (long)combination.Subsamples_number);
                                }
                                else
                                {
                                    if (numSamplesPlot[combination.PartRated.Name] < combination.Subsamples_number)
                                        numSamplesPlot[combination.PartRated.Name] = (long)combination.Subsamples_number;
                                }
                            }
                        }
                    }

                    foreach (DetailsSamples valueDetailSample in ListDetailSamplesNew)
                    {
                        long numSP = 0;
                        if (numSamplesPlot != null)
                        {
                            // Every name in ListDetailSamplesNew was also added to numSamplesPlot
                            // above, so this lookup finds a value.
                            numSP = numSamplesPlot[valueDetailSample.NamePR];
                        }


                        var numSamplesComb = 0;

                        // The same combination count the constructor used, needed here for
                        // placeholder labels.
                        numSamplesComb = await GetMaxComb(valueDetailSample.NamePR);



                        // The grid is plots by samples: for each plot in ListPlot and each sample
                        // from 1 to numSP, a matching card is reused, otherwise a placeholder is
                        // added; 2 plots and 5 samples give 10 cards, ordered plot by plot.
                        foreach (long vPlot in ListPlot)
                        {
                            for (long nSample = 1; nSample <= numSP; nSample++)
                            {

                                // The lookup uses ListDetailSamples, which still holds the grouped
                                // view until the assignment after the loops.
                                DetailsSamples detailSample = ListDetailSamples.Find((h) => h.NamePR == valueDetailSample.NamePR);


                                if (detailSample != null)
                                {

                                    CarouselData carousel = detailSample.Find((j) => j.NumPlotCar == vPlot && j.NumSampleCar == nSample);

                                    if (carousel != null)
                                    {
                                        valueDetailSample.DataCarousel.Add(carousel);
                                    }
                                    else
                                    {
                                        // Placeholder card: no image, a '0/N' label and red size
                                        // and treatment colours.
                                        CarouselData carouselData = new CarouselData(Convert.ToBoolean(true), null, nSample.ToString(), null);

                                        carouselData.NumPlotCar = vPlot;
                                        carouselData.NumSampleCar = nSample;
                                        carouselData.ImageCarr = "noimages.png";
                                        carouselData.TextSample = "0/" + numSamplesComb.ToString();
                                        carouselData.SampleSize = "Red";
                                        carouselData.ImageUpload = "";
                                        carouselData.TextTreat = "Red";

                                        valueDetailSample.DataCarousel.Add(carouselData);
                                    }

                                }
                                else
                                {

                                    // A part with no cards in the grouped view gets placeholders
                                    // for every slot.
                                    CarouselData carouselData = new CarouselData(Convert.ToBoolean(true), null, nSample.ToString(), null);

                                    carouselData.NumPlotCar = vPlot;
                                    carouselData.NumSampleCar = nSample;
                                    carouselData.ImageCarr = "noimages.png";
                                    carouselData.TextSample = "0/" + numSamplesComb.ToString();
                                    carouselData.SampleSize = "Red";
                                    carouselData.ImageUpload = "";
                                    carouselData.TextTreat = "Red";

                                    valueDetailSample.DataCarousel.Add(carouselData);
                                }
                            }
                        }
                    }

                    // Assigning the new list raises one PropertyChanged for the whole grid.
                    ListDetailSamples = ListDetailSamplesNew;
                }
                else
                {
                    // Switches back by restoring the saved grouping and the plain icon.
                    IconFilter = "ic_filter_alt.png";

                    ListDetailSamples = LisDetailSampleFilter;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Counts combinations across all crops and organisms whose part-rated name equals textPR;
        /// nothing is awaited, so the task completes synchronously, and an exception yields 0
        /// rather than a partial count.
        /// </summary>
        public async Task<int> GetMaxComb(string textPR)
        {
            int numSamplesComb = 0;
            try
            {
                foreach (Crop crop in Assessment.Crops)
                {
                    foreach (Organism organism in crop.Organisms)
                    {
                        foreach (Combination combination in organism.Combinations)
                        {
                            if (combination.PartRated.Name == textPR)
                            {
                                numSamplesComb += 1;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                numSamplesComb = 0;
            }
            return numSamplesComb;
        }

    }
}
