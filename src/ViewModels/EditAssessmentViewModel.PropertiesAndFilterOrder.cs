/*
 * Holds the bindable state and commands for an assessment editing screen. Most string and bool
 * properties raise PropertyChanged on every assignment, so bound views refresh even when a value
 * is set again unchanged. The MyPosition setter turns the selected carousel entry into label text
 * and then starts a background organism load without waiting for it. OrganismCommand builds the
 * organism picker list, either from the API or from cached preferences, then filters it by code
 * prefix and opens a popup. The filter-order commands reorder
 * EditCombinationsData.FilterData.CombinationsOrderList in place, by one step up or down, and flag
 * the dragged row. ShowPlotCommentCommand builds one comment entry per part rated to show, then
 * opens a popup bound to the prepared view model.
 */
using System.ComponentModel;
using MiroLix.Common;
using MiroLix.Helpers;
using MiroLix.Models;
using MiroLix.Models.EditCombinations;
using MiroLix.Models.EditCombinations.Filter;
using MiroLix.Models.PlotComment;
using MiroLix.Views;
using MiroLix.Views.PlotComment;
using Java.Util.Concurrent;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Mopups.Services;
using Newtonsoft.Json;
using System.Dynamic;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using SkiaSharp;
using Image = Microsoft.Maui.Controls.Image;
using Microsoft.AppCenter.Crashes;
using MiroLix.ViewModels.PlotComment;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The setter notifies outside the change check, so every assignment raises PropertyChanged,
    /// even an assignment of the current value. The string properties that follow use the same
    /// pattern unless noted.
    /// </summary>
    public string EnabledOrgPred
    {
        get => _enabledOrgPred;
        set
        {
            if (_enabledOrgPred != value)
            {
                _enabledOrgPred = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledOrgPred)));
        }
    }

    public string NameOrganismoPred
    {
        get => _nameOrganismoPred;
        set
        {
            if (_nameOrganismoPred != value)
            {
                _nameOrganismoPred = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameOrganismoPred)));
        }
    }

    public string NameCalc
    {
        get => _nameCalc;
        set
        {
            if (_nameCalc != value)
            {
                _nameCalc = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameCalc)));
        }
    }
    
    public string EnabledCalc
    {
        get => _enabledCalc;
        set
        {
            if (_enabledCalc != value)
            {
                _enabledCalc = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledCalc)));
        }
    }
    
    public string EnabledBut
    {
        get => _enabledBut;
        set
        {
            if (_enabledBut != value)
            {
                _enabledBut = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledBut)));
        }
    }
    
    public string EnabledInd
    {
        get => _enabledInd;
        set
        {
            if (_enabledInd != value)
            {
                _enabledInd = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledInd)));
        }
    }

    public string NamePart
    {
        get => _namePart;
        set
        {
            if (_namePart != value)
            {
                _namePart = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NamePart)));
        }
    }

    public string EnabledPart
    {
        get => _enabledPart;
        set
        {
            if (_enabledPart != value)
            {
                _enabledPart = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledPart)));
        }
    }
    
    public string SampleSizeUnit
    {
        get => _sampleSizeUnit;
        set
        {
            if (_sampleSizeUnit != value)
            {
                _sampleSizeUnit = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleSizeUnit)));
        }
    }
    
    public string EnableSampleSizeUnit
    {
        get => _EnableSampleSizeUnit;
        set
        {
            if (_EnableSampleSizeUnit != value)
            {
                _EnableSampleSizeUnit = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableSampleSizeUnit)));
        }
    }    
    
    public string DescriptionEvalution
    {
        get => _descriptionEvalution;
        set
        {
            if (_descriptionEvalution != value)
            {
                _descriptionEvalution = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DescriptionEvalution)));
        }
    }



    public string NameIndication
    {
        get => _nameIndication;
        set
        {
            if (_nameIndication != value)
            {
                _nameIndication = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameIndication)));
        }
    }

    public string NameCrop
    {
        get => _nameCrop;
        set
        {
            if (_nameCrop != value)
            {
                _nameCrop = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameCrop)));
        }
    }

    public string NameOrganismo
    {
        get => _nameOrganismo;
        set
        {
            if (_nameOrganismo != value)
            {
                _nameOrganismo = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameOrganismo)));
        }
    }

    public string EvalName
    {
        get => _evalName;
        set
        {
            if (_evalName != value)
            {
                _evalName = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EvalName)));
        }
    }

    public string NameOrganismoType
    {
        get => _nameOrganismoType;
        set
        {
            if (_nameOrganismoType != value)
            {
                _nameOrganismoType = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NameOrganismoType)));
        }
    }

    public string EnabledCrop
    {
        get => _enabledCrop;
        set
        {
            if (_enabledCrop != value)
            {
                _enabledCrop = value; 
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledCrop)));
        }
    }
    
    /// <summary>
    /// OrganismCommand compares this value with buttonOFF and returns at once when they match.
    /// Setting it to that value therefore turns off the organism picker.
    /// </summary>
    public string EnabledOrg
    {
        get => _enabledOrg;
        set
        {
            if (_enabledOrg != value)
            {
                _enabledOrg = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnabledOrg)));
        }
    }

    /// <summary>
    /// Like most bool flags here, it notifies on every set, changed or not.
    /// </summary>
    public bool VisibleAddOrganism
    {
        get => _visibleAddOrganism;
        set
        {
            if (_visibleAddOrganism != value)
            {
                _visibleAddOrganism = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleAddOrganism)));
        }
    }

    /// <summary>
    /// VisibleButtons is set to the opposite value before the change check, on every assignment, so
    /// the two flags stay inverse even when VisibleKey already held the value. VisibleKey itself
    /// only notifies when its value actually changes.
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
        
    /// <summary>
    /// Unlike most properties in this file, this one notifies only when the value changes.
    /// </summary>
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
    
    public bool VisibleGsAddOrganism
    {
        get => _visibleGsAddOrganism;
        set
        {
            if (_visibleGsAddOrganism != value)
            {
                _visibleGsAddOrganism = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleGsAddOrganism)));
        }
    }
    
    public bool IsVisibleVariety
    {
        get => _isVisibleVariety;
        set
        {
            if (_isVisibleVariety != value)
            {
                _isVisibleVariety = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisibleVariety)));
        }
    }

    public string Variety
    {
        get => _Variety;
        set
        {
            if (_Variety != value)
            {
                _Variety = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Variety)));
        }
    }
    
    public bool VisibleAddValueSample
    {
        get => _visibleAddValueSample;
        set
        {
            if (_visibleAddValueSample != value)
            {
                _visibleAddValueSample = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleAddValueSample)));
        }
    }
    
    
    public bool VisibleOrganismType
    {
        get => _visibleOrganismType;
        set
        {
            if (_visibleOrganismType != value)
            {
                _visibleOrganismType = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleOrganismType)));
        }
    }

    public string TreatCarrusel
    {
        get => _treatCarrusel;
        set
        {
            if (_treatCarrusel != value)
            {
                _treatCarrusel = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TreatCarrusel)));
        }
    }
    public string PRCarrusel
    {
        get => _PRCarrusel;
        set
        {
            if (_PRCarrusel != value)
            {
                _PRCarrusel = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PRCarrusel)));
        }
    }
    public string NumImageGen
    {
        get => _stNumImageGen;
        set
        {
            if (_stNumImageGen != value)
            {
                _stNumImageGen = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumImageGen)));
        }
    }
    public string PlotCarrusel
    {
        get => _plotCarrusel;
        set
        {
            if (_plotCarrusel != value)
            {
                _plotCarrusel = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlotCarrusel)));
        }
    }
    public string ImageUpload
    {
        get => _imageUpload;
        set
        {
            if (_imageUpload != value)
            {
                _imageUpload = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageUpload)));
        }
    }
    public string ImageFullScreen
    {
        get => _imageFullScreen;
        set
        {
            if (_imageFullScreen != value)
            {
                _imageFullScreen = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageFullScreen)));
        }
    }

   
    public string RowCarrusel
    {
        get => _rowCarrusel;
        set
        {
            if (_rowCarrusel != value)
            {
                _rowCarrusel = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RowCarrusel)));
        }
    }
    
    public string RowSpanCarrusel
    {
        get => _rowSpanCarrusel;
        set
        {
            if (_rowSpanCarrusel != value)
            {
                _rowSpanCarrusel = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RowSpanCarrusel)));
        }
    }

    public int SizePhoto
    {
        get => _sizePhoto;
        set
        {
            if (_sizePhoto != value)
            {
                _sizePhoto = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SizePhoto)));
        }
    }    
    
    public int SizeData
    {
        get => _sizeData;
        set
        {
            if (_sizeData != value)
            {
                _sizeData = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SizeData)));
        }
    }    
    
    public string ValueSampleSize
    {
        get => _valueSampleSize;
        set
        {
            if (_valueSampleSize != value)
            {
                _valueSampleSize = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueSampleSize)));
        }
    }
    
    public string ValueSubSampleSize
    {
        get => _valueSubSampleSize;
        set
        {
            if (_valueSubSampleSize != value)
            {
                _valueSubSampleSize = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueSubSampleSize)));
        }
    }

    public string ValueGsFrom
    {
        get => _valueGsFrom;
        set
        {
            if (_valueGsFrom != value)
            {
                _valueGsFrom = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueGsFrom)));
        }
    }
    
    public string ValueGsto
    {
        get => _valueGsto;
        set
        {
            if (_valueGsto != value)
            {
                _valueGsto = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueGsto)));
        }
    }

    public string SampleCarrusel
    {
        get => _sampleCarrusel;
        set
        {
            if (_sampleCarrusel != value)
            {
                _sampleCarrusel = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleCarrusel)));
        }
    }
    
    public string FilterCombination
    {
        get => _filterCombination;
        set
        {
            if (_filterCombination != value)
            {
                _filterCombination = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterCombination)));
        }
    }

    /// <summary>
    /// The position is stored first and always notified. The carousel labels are refreshed only
    /// when MyDataSource is non-null and non-empty and the position is not negative. Callers must
    /// keep the position below MyDataSource.Count, because the entry is read by index with no upper
    /// bound check.
    /// </summary>
    public int MyPosition
    {
        get => _myPosition;
        set
        {
            _myPosition = value;
            if ((MyDataSource != null) && (MyDataSource.Count > 0) && (_myPosition >= 0))
            {
                // IsSampleImages selects between two display modes. In sample mode, plot, sample,
                // treatment and part-rated text are filled. Otherwise only the general image label
                // and the image are set.
                if (IsSampleImages == true)
                {
                    
                    PlotCarrusel = MyDataSource[_myPosition].NumPlotCar.ToString();
                    
                    // A sample number of 99999 or 0 shows an empty sample label. Any other value
                    // is shown as is, so NumSampleCar 3 gives "3".
                    if (MyDataSource[_myPosition].NumSampleCar == 99999 || MyDataSource[_myPosition].NumSampleCar == 0)
                    {
                        SampleCarrusel = "";
                    }
                    else
                    {
                        SampleCarrusel = MyDataSource[_myPosition].NumSampleCar.ToString();
                    }
                    TreatCarrusel = MyDataSource[_myPosition].TextTreat;
                    
                    PRCarrusel = MyDataSource[_myPosition].TextPR;
                    
                    ImageUpload = MyDataSource[_myPosition].ImageUpload;
                }
                else
                {
                    // The label prefix depends on ImageSor. If ImageSor contains "AF_V_" the
                    // prefix becomes "General Video: ", so sample 2 shows "General Video: 2".
                    // Otherwise it shows "General Image: 2".
                    string descripcion = "General Image: ";
                    if (MyDataSource[_myPosition].ImageSor.Contains("AF_V_"))
                    {
                        descripcion = "General Video: ";
                    }
                    
                    NumImageGen = descripcion + MyDataSource[_myPosition].NumSampleCar.ToString();
                    ImageUpload = MyDataSource[_myPosition].ImageUpload;
                }
                
                
            }

            var lastUserName = Preferences.Get("LastUserName", "");
            // eDate stays true when the assessment date is no more than four days before today.
            // With today on the 10th, an EvDate of the 6th is not earlier than the 6th and keeps
            // true, while the 5th gives false.
            var evNum = Assesment.EvNumber;
            var eDate = true;
            if (Assesment.EvDate.Date < DateTime.Now.Date.AddDays(-4))
            {
                eDate = false;
            }

            // The position is notified before the organism load starts. AddDO is discarded rather
            // than awaited, so the setter returns while AddDataOrganims may still be running.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MyPosition)));
            _ = AddDO(eDate, evNum);
        }
    }
    
    /// <summary>
    /// Runs AddDataOrganims on a thread-pool thread with a first argument of false, plus the date
    /// flag and evaluation number worked out in MyPosition. This keeps that work off the thread
    /// that set the position.
    /// </summary>
    private async Task AddDO(bool eDate, string evNum)
    {
        await Task.Run(() =>
        {
            AddDataOrganims(false, eDate, evNum);
        });
    }
    
    /// <summary>
    /// Only a different list reference is stored. In that case value.ToString() is also written
    /// under the "MyDataSource" preference key and the property is notified. Assigning the same
    /// list again does nothing.
    /// </summary>
    public List<CarouselData> MyDataSource
    {
        get => _myDataSource;
        set
        {
            if (_myDataSource != value)
            {
                _myDataSource = value;
                Preferences.Set("MyDataSource", value.ToString());
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MyDataSource)));
            }
        }
    }

    // Method to delete a record from the database
    public async Task<bool> DeleteSampleId(string idSample, string NumSampleCar, string PartRateId)
    {
        // Passes the three identifiers to dataService and returns its result unchanged.
        return await dataService.DeleteSampleId(idSample, NumSampleCar, PartRateId);
    }

    /// <summary>
    /// The getter builds a new Command each time it is read, unlike the lazily cached commands
    /// further down.
    /// </summary>
    public ICommand NameOrganismCommand
    {
        get { return new Command(async () => await OrganismCommand()); }
    }
    /// <summary>
    /// Builds the organism choice list. The source is the API when it is reachable and the cached
    /// preference JSON otherwise. The list is then filtered by FilterCombination and shown in
    /// PopupListOrganisms.
    /// </summary>
    public async Task OrganismCommand()
    {
        try
        {
            if (EnabledOrg == buttonOFF)
            {
                return;
            }
            
            
            var lOrganism= new List<OrganismValue>();
            
            // The UrlAPI application resource is used only to test connectivity. The choice of
            // data source depends on that check.
            var urlAPI = Microsoft.Maui.Controls.Application.Current.Resources["UrlAPI"].ToString();

            if (!await apiService.CheckConnectionAsync(urlAPI))
            {
                // Offline, the cache is read only if the insecticides key exists. Each indication
                // then reads its own key. A missing herbicide or fungicide key returns the empty
                // default string, which Newtonsoft deserializes to null, so the list stays empty.
                if (Preferences.ContainsKey("InsecticidesOrganismCode"))
                {
                    // An indication other than INSECTICIDES, HERBICIDES or FUNGICIDES matches no
                    // branch and leaves the list empty. The popup is still shown.
                    if (NameIndication == "INSECTICIDES")
                    {
                        var organisms = JsonConvert.DeserializeObject<OrganismResponse>(
                            Preferences.Get("InsecticidesOrganismCode", ""));
                        if (organisms != null)
                        {
                            lOrganism = organisms.Organism_Codes;
                        }
                    } else if (NameIndication == "HERBICIDES")
                    {
                        var organisms = JsonConvert.DeserializeObject<OrganismResponse>(
                            Preferences.Get("HevicidesOrganismCode", ""));
                        if (organisms != null)
                        {
                            lOrganism = organisms.Organism_Codes;
                        }
                    }
                    else if (NameIndication == "FUNGICIDES")
                    {
                        var organisms = JsonConvert.DeserializeObject<OrganismResponse>(
                            Preferences.Get("FungicidesOrganismCode", ""));
                        if (organisms != null)
                        {
                            lOrganism = organisms.Organism_Codes;
                        }
                    }
                    
                }
                else
                {
                    // When there is no cached insecticides entry, the user is warned and the
                    // method returns before any popup is pushed.
                    await Microsoft.Maui.Controls.Application.Current.MainPage.CustomDisplayAlert("There is no Predefined Evaluations",
                        "You do not have the Prefined evaluation downloaded. You must download them when you have connection",
                        "Accept");

                    return;
                }
            }
            else
            {
                // Online, the list comes from LoadOrganismFromAPI. A null result is caught by the
                // check below and ends the method without showing a popup.
                lOrganism = await LoadOrganismFromAPI();
            }
            
            if(lOrganism is null) return;
            
            var listElement = new List<string>();
            foreach (var organism in lOrganism)
            {
                // The prefix filter ignores case. FilterCombination "ab" keeps code "ABC1" and
                // drops "XAB". A null or empty filter keeps every organism.
                if (FilterCombination is not null 
                    && _filterCombination.Length > 0 
                    && !organism.code.ToUpper().StartsWith(FilterCombination.ToUpper())) continue;
                
                // Each entry is formatted as code, " - ", then scientific name, for example "ABC1
                // - " followed by the name.
                listElement.Add(organism.code + " - " + organism.Scientific_name);
            }
            
            // The list, the title and an empty Search are all set before the popup is pushed, so
            // it opens bound to fresh values. AllListElment receives whatever the ListElements
            // getter returns.
            ListElements = listElement;
            AllListElment = ListElements;
            TitleSelect = "Select Organism:";
            Search = string.Empty;

            // The popup is resolved from the service container. If it resolves to null, nothing is
            // shown and no error is raised.
            var popup = ServiceHelper.GetService<PopupListOrganisms>();
            if (popup is not null)
                await MopupService.Instance.PushAsync(popup);
        }
        catch (Exception ex)
        {
            // Failures here are only written to the console and are not reported through Crashes,
            // unlike the reorder and plot comment handlers.
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
        
    }

    /// <summary>
    /// Like NameOrganismCommand, these getters return a new Command on each read.
    /// </summary>
    public ICommand EvalNameCommand
    {
        get { return new Command(async () => await GoEvalNameCommand()); }
    }

    public ICommand NameOrganismCommandPred
    {
        get { return new Command(async () => await GoNameOrganismCommandPred()); }
    }

    public ICommand NameOrganismTypeCommand
    {
        get { return new Command(async () => await OrganismTypeCommand()); }
    }

    #region Filter Combination Order Methods

    /// <summary>
    /// Gets the show filters edit combination command.
    /// </summary>
    /// <value>
    /// The show filters edit combination command.
    /// </value>
    public ICommand ShowFiltersEditCombinationCommand
    {
        get
        {
            // The ??= creates the command on first read and returns that same instance afterwards.
            // All the filter-order command getters below follow this pattern.
            _showFiltersEditCombinationCommand ??= new Command(ShowFiltersEditCombinationCommandExecute);
            return _showFiltersEditCombinationCommand;
        }
    }
    
    /// <summary>
    /// Gets the edit combination filter cancel command.
    /// </summary>
    /// <value>
    /// The edit combination filter cancel command.
    /// </value>
    public ICommand EditCombinationFilterCancelCommand
    {
        get
        {
            _editCombinationFilterCancelCommand ??= new Command(EditCombinationFilterCancelCommandExecute);
            return _editCombinationFilterCancelCommand;
        }
    }
    
    /// <summary>
    /// Gets the go edit combination filter next step command.
    /// </summary>
    /// <value>
    /// The go edit combination filter next step command.
    /// </value>
    public ICommand EditCombinationFilterNextStepCommand
    {
        get
        {
            _editCombinationFilterNextStepCommand ??= new Command(EditCombinationFilterNextStepCommandExecute);
            return _editCombinationFilterNextStepCommand;
        }
    }

    /// <summary>
    /// Gets the go edit combination filter back step command.
    /// </summary>
    /// <value>
    /// The go edit combination filter back step command.
    /// </value>
    public ICommand EditCombinationBackStepCommand
    {
        get
        {
            _editCombinationBackStepCommand ??= new Command(EditCombinationBackStepCommandExecute);
            return _editCombinationBackStepCommand;
        }
    }

    /// <summary>
    /// Gets the edit combination order up command.
    /// </summary>
    /// <value>
    /// The edit combination order up command.
    /// </value>
    public ICommand EditCombinationOrderUpCommand
    {
        get
        {
            // The generic Command passes the bound row model as the parameter. Up and down both go
            // to OrderEditCombinationItem.
            _editCombinationOrderUpCommand ??= new Command<FilterCombinationOrderCombinationModel>(EditCombinationOrderUpCommandExecute);
            return _editCombinationOrderUpCommand;
        }
    }
    
    /// <summary>
    /// Gets the edit combination order down command.
    /// </summary>
    /// <value>
    /// The edit combination order down command.
    /// </value>
    public ICommand EditCombinationOrderDownCommand
    {
        get
        {
            _editCombinationOrderDownCommand ??= new Command<FilterCombinationOrderCombinationModel>(EditCombinationOrderDownCommandExecute);
            return _editCombinationOrderDownCommand;
        }
    }

    /// <summary>
    /// Gets the edit combination item dragged command.
    /// </summary>
    /// <value>
    /// The edit combination item dragged command.
    /// </value>
    public ICommand EditCombinationItemDraggedCommand
    {
        get
        {
            _editCombinationItemDraggedCommand ??= new Command<FilterCombinationOrderCombinationModel>(EditCombinationItemDraggedCommandExecute);
            return _editCombinationItemDraggedCommand;
        }
    }

    /// <summary>
    /// Gets the edit combination item dragged over command.
    /// </summary>
    /// <value>
    /// The edit combination item dragged over command.
    /// </value>
    public ICommand EditCombinationItemDraggedOverCommand
    {
        get
        {
            _editCombinationItemDraggedOverCommand ??= new Command<FilterCombinationOrderCombinationModel>(EditCombinationItemDraggedOverCommandExecute);
            return _editCombinationItemDraggedOverCommand;
        }
    }

    /// <summary>
    /// Gets the edit combination item drag leave command.
    /// </summary>
    /// <value>
    /// The edit combination item drag leave command.
    /// </value>
    public ICommand EditCombinationItemDragLeaveCommand
    {
        get
        {
            _editCombinationItemDragLeaveCommand ??= new Command<FilterCombinationOrderCombinationModel>(EditCombinationItemDragLeaveCommandExecute);
            return _editCombinationItemDragLeaveCommand;
        }
    }

    /// <summary>
    /// Gets the edit combination item dropped command.
    /// </summary>
    /// <value>
    /// The edit combination item dropped command.
    /// </value>
    public ICommand EditCombinationItemDroppedCommand
    {
        get
        {
            _editCombinationItemDroppedCommand ??= new Command<FilterCombinationOrderCombinationModel>(EditCombinationItemDroppedCommandExecute);
            return _editCombinationItemDroppedCommand;
        }
    }
    
    /// <summary>
    /// Executes the edit combination order up command command.
    /// </summary>
    /// <param name="model">The model.</param>
    private void EditCombinationOrderUpCommandExecute(FilterCombinationOrderCombinationModel model)
    {
        OrderEditCombinationItem(model, true);
    }
    
    /// <summary>
    /// Executes the edit combination order down command command.
    /// </summary>
    /// <param name="model">The model.</param>
    private void EditCombinationOrderDownCommandExecute(FilterCombinationOrderCombinationModel model)
    {
        OrderEditCombinationItem(model, false);
    }
    
    /// <summary>
    /// Order edit combination item.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="moveToUp">if set to <c>true</c> [move to up].</param>
    private void OrderEditCombinationItem(FilterCombinationOrderCombinationModel model, bool moveToUp)
    {
        // Moves the model one step within CombinationsOrderList. With [A, B, C], moving B up gives
        // index 1 to 0 and the list [B, A, C]. Moving A up gives -1, which fails the range check,
        // so nothing changes. The model is expected to already be in the list.
        try
        {
            var currIndex = EditCombinationsData.FilterData.CombinationsOrderList.IndexOf(model);
            var newIndex = currIndex + 1;
            if (moveToUp)
            {
                newIndex = currIndex - 1;
            }

            // The bound is checked against the count before removal. For a downward move, newIndex
            // is then at most Count minus 1 after the removal, which is still a valid insert
            // position.
            if (newIndex >= 0 && newIndex < EditCombinationsData.FilterData.CombinationsOrderList.Count)
            {
                // Remove followed by Insert produces a one-step swap in both directions. Moving B
                // down in [A, B, C] gives [A, C] after removal, and inserting at index 2 gives [A,
                // C, B].
                EditCombinationsData.FilterData.CombinationsOrderList.Remove(model);
                EditCombinationsData.FilterData.CombinationsOrderList.Insert(newIndex, model);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            // Errors are logged to the console and also reported through Crashes, so a failed
            // reorder leaves the list as it was up to the failing call.
            Crashes.TrackError(ex);
        }
    }
    
    /// <summary>
    /// Executes the edit combination item dragged command.
    /// </summary>
    /// <param name="model">The model.</param>
    private void EditCombinationItemDraggedCommandExecute(FilterCombinationOrderCombinationModel model)
    {
        try
        {
            // Only the row that is the same object as model gets IsBeingDragged set to true, and
            // every other row is reset to false. ReferenceEquals is used, so an equal but
            // different instance does not count as dragged.
            foreach (var itemModel in EditCombinationsData.FilterData.CombinationsOrderList)
            {
                itemModel.IsBeingDragged = ReferenceEquals(itemModel, model);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Crashes.TrackError(ex);
        }
    }
    #endregion
    
    #region Plot Comment Methods
    public ICommand ShowPlotCommentCommand
    {
        get
        {
            // Cached on first read, like the filter-order commands.
            _showPlotCommentCommand ??= new Command(ShowPlotCommentCommandExecute);
            return _showPlotCommentCommand;
        }
    }
    
    /// <summary>
    /// Executes the show plot comment command command
    /// </summary>
    private async void ShowPlotCommentCommandExecute()
    {
        try
        {            
            // Builds one PlotCommentInitialDataModel per part rated listed in
            // PartRatedImageIsUploadInfoItemsToShow. Each entry pairs that item with the current
            // plot, sample and treatment of the combination being edited.
            var initialPlotCommentData = new List<PlotCommentInitialDataModel>();
            foreach (var item in EditCombinationsData.CurrentCombinations.PartRatedImageIsUploadInfoItemsToShow)
            {
                // The group is matched by comparing its PartRates with the item's PartRatedName,
                // and the first match is used. Items with no matching group are skipped, so the
                // popup can receive fewer entries than there are items.
                var groupSamplePlot = EditCombinationsData
                    .GroupsSamplesPlot.FirstOrDefault(i => i.PartRates == item.PartRatedName);
                if (groupSamplePlot is null) continue;
                // CanEdit is true only when the assessment date is today and the item is not
                // uploaded. An assessment dated yesterday, or an uploaded item dated today, opens
                // as read-only.
                initialPlotCommentData.Add(new PlotCommentInitialDataModel
                {
                    AssessmentId = EditCombinationsData.Assesment.Id,
                    PartRatedId = groupSamplePlot.IdPartRated,
                    NumPlot = EditCombinationsData.CurrentCombinations.CurrentNumPlotCom,
                    NumSample = EditCombinationsData.CurrentCombinations.CurrentNumSampCom,
                    SuuPR = item.PartRatedName,
                    PartRated = groupSamplePlot.PartRates,
                    CanEdit = EditCombinationsData.Assesment.EvDate.Date == DateTime.Now.Date && item.IsUpload == false,
                    PlotId = EditCombinationsData.CurrentCombinations.CurrentPlotId,
                    NumTreatment = EditCombinationsData.CurrentCombinations.CurrentTreatmentCom,
                });
            }
           
      
           
            
            // Parameters are set and Init is called only if the resolved view model is a
            // BaseViewModel. Init runs after NavigationParameter is assigned, so it can read the
            // prepared list.
            var viewModel = ServiceHelper.GetService<AddMultiplePlotCommentViewModel>();
            var commentsViewModel = viewModel as BaseViewModel;
            if (commentsViewModel is not null)
            {
                commentsViewModel.NavigationParameter = initialPlotCommentData;
                commentsViewModel.Init();
            }

            var popup = ServiceHelper.GetService<AddMultiplePlotComment>();
            // The binding context is set before the push, so the popup shows the view model
            // already prepared above.
            popup.BindingContext = viewModel;
            await MopupService.Instance.PushAsync(popup);
        }
        catch (Exception ex)
        {
            // The method is async void, so this catch is the only place its failures are handled.
            // Any error is reported through Crashes.TrackError, and the popup is not shown if the
            // error happens before the push.
            Crashes.TrackError(ex);
        }
    }
    #endregion
}

}
