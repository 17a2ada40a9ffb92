/*
 * Runs the assessment analysis screen's three-step combination popup (pick parts rated, pick
 * combinations, order them) and the commands that move through it and reorder its list.
 * LoadAssessmentAnalysisWithDefaultValues pushes the page and calls InitPopupAssCombination, which
 * turns listCombinations and the trial's assessments into colored InitialCombinations. It then
 * runs steps 1 to 3 with no user input, copies CombinationsOrderList into
 * FinalCombinationsOrderedList and builds the table. Later, the back and next commands move the
 * popup between steps, and the up, down and drag commands reorder CombinationsOrderList in place.
 * The state shared across these calls is AssCombinationSelectorData and two dictionaries keyed by
 * EvNumber plus DisplayData; the file also merges offline predefined evaluations into an
 * assessment's crops.
 */
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Rest;
using MiroLix.Interfaces.Speech;
using MiroLix.Models;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;
using MiroLix.Models.Order;
using MiroLix.Models.Speech.Settings;
using MiroLix.Services.Rest;
using MiroLix.Views;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Mopups.Services;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Windows.Input;


namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel,INotifyPropertyChanged
    {
        //Calendar
        #region
        private Plugin.Maui.Calendar.Models.EventCollection events;

        /// <summary>
        /// Calendar events bound by the view; change notification is raised only when a different
        /// collection reference is assigned, so mutating the current collection does not notify.
        /// </summary>
        public Plugin.Maui.Calendar.Models.EventCollection Events
        {
            get { return events; }
            set
            {
                if (events != value)
                {
                    events = value; 
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Events)));
                }
            }
        }

        #endregion

        //00. Popup Combination
        #region
        //Popup Combination Step 3 Order
        public ICommand PopupAssCombinationBackStepCommand
        {
            // Created on first access and cached, so every binding shares one Command instance.
            get
            {
                if (_popupAssCombinationBackStepCommand == null)
                    _popupAssCombinationBackStepCommand = new Command(PopupAssCombinationBackStepCommandExecute);
                return _popupAssCombinationBackStepCommand;
            }
        }

        //Popup Combination Step 3 Order
        public ICommand PopupAssCombinationNextStepCommand
        {
            // Cached like the back-step command.
            get
            {
                if (_popupAssCombinationNextStepCommand == null)
                    _popupAssCombinationNextStepCommand = new Command(PopupAssCombinationNextStepCommandExecute);
                return _popupAssCombinationNextStepCommand;
            }
        }

        // The buttons on an item of steps 1 and 2 tick or untick that item.
        private ICommand IconViewSelectorToggle => new Command<NotifyModel>(item =>
        {
            // Only the two selectable model types react; an item of any other NotifyModel type is
            // ignored. Both checks are independent, so one call flips IsSelected once.
            if (item is AssCombinationSelectPartRatedModel pr) pr.IsSelected = !pr.IsSelected;
            if (item is AssCombinationSelectCombinationModel comb) comb.IsSelected = !comb.IsSelected;
        });
        /// <summary>
        /// IconViewSelectorToggle is expression-bodied, so each of these nine properties builds a
        /// new Command on every get; they all run the same toggle logic.
        /// </summary>
        public ICommand IconViewPRSelector_EventS => IconViewSelectorToggle;
        public ICommand IconViewPRSelector_L1 => IconViewSelectorToggle;
        public ICommand IconViewPRSelector_L2 => IconViewSelectorToggle;
        public ICommand IconViewPRSelector_Paths => IconViewSelectorToggle;
        public ICommand IconViewCombinationsSelector_OS => IconViewSelectorToggle;
        public ICommand IconViewCombinationsSelector_CP => IconViewSelectorToggle;
        public ICommand IconViewCombinationsSelector_BS => IconViewSelectorToggle;
        public ICommand IconViewCombinationsSelector_BE => IconViewSelectorToggle;
        public ICommand IconViewCombinationsSelector_PATHS => IconViewSelectorToggle;
        #endregion

        public string typeOrder = "Plot";
        /// <summary>
        /// Created with an initial and maximum count of one, so at most one caller can hold it at a
        /// time.
        /// </summary>
        private readonly SemaphoreSlim _saveDbItemGridValueSemaphore = new SemaphoreSlim(1, 1);
        private SpeechItemsModel _speechItemsModel = new SpeechItemsModel();

        
        /// <summary>
        /// Holds the popup's whole state: current step, initial combinations, the editable order
        /// list and the final ordered list.
        /// </summary>
        private AssCombinationSelectorModel _assCombinationSelectorData = new AssCombinationSelectorModel();

        //6. Order
        private AnalysisOrderModel _analysisOrderData = new AnalysisOrderModel();

        //Caledar
        #region Caledar
        private DateTime _monthYear = DateTime.Now;
        /// <summary>
        /// Month and year are taken from the date when the view model is constructed and do not
        /// change with the clock.
        /// </summary>
        private int _month = DateTime.Today.Month;
        public int _year = DateTime.Today.Year;
        #endregion

        /// <summary>
        /// Both dictionaries are filled together in InitPopupAssCombination under the same key
        /// (EvNumber + DisplayData), mapping to the assessment id and to the combination group id.
        /// They are not cleared there, so keys from earlier runs stay.
        /// </summary>
        private Dictionary<string, long> dictGetIdAss = new Dictionary<string, long>();
        private Dictionary<string, long> dictGetCombAss = new Dictionary<string, long>();


        private List<PredefinedEvaluationBD> listPred = new List<PredefinedEvaluationBD>();
        private List<AssCombinationGridModel> _assCombinationItemsGrid = new List<AssCombinationGridModel>();
        private string OldSumAve = ""; //ajuste para poder validar el resumen y promedio.

        public Models.MyEntry entrySel = new MyEntry();

        public SettingAssessmentViewModel.AlertPage alertPage = new SettingAssessmentViewModel.AlertPage();

        private List<DataCombiAnalysis> listCombinations = new List<DataCombiAnalysis>();
        private bool isEdit = true;

        /// <summary>
        /// Resolves the shared services from ServiceHelper and sets the starting screen state:
        /// table shown, calendar hidden, keyboard hidden. bGetServ is kept in bValueServer.
        /// </summary>
        public AssessmentAnalysisViewModel(Models.Trial trial, bool bGetServ = false)
        {
            _restClientService = ServiceHelper.GetService<IRestClientService>();
            _speechRecognitionManager = ServiceHelper.GetService<ISpeechRecognitionManager>();
            _speechSettingsService = ServiceHelper.GetService<ISpeechSettingsService>();
            _keyboardSettingsService = ServiceHelper.GetService<IKeyboardSettingsService>();
            _preferencesService = ServiceHelper.GetService<IPreferencesService>();
            _trialPositionService = ServiceHelper.GetService<ITrialPositionService>();
            _appSettingsService = ServiceHelper.GetService<IAppSettingsService>();

            IsRunning = true;

            apiService = new ApiService();
            dataService = DataService.Instance;
            
            IsWaiting = false;
            isOrderAssess = true;
            bValueServer = bGetServ;
            VisibleKey = false;

            TextPST = "P-T";
            IconSumAve = "suma.png";
            Trial = trial;
            IconOrdList ="ic_order_list.png";
            IconCamera = "ic_fullscreen.png";
            IconEditVal = "ic_fullscreen.png";

#region Calendar

            VisibleCalendar = false;
            VisibleTable = true;

            MensSavedFalse = true;

            #endregion

            // The commands are created before LoadAssessmentOrderSettings runs, so that call can
            // already rely on them being set.
            CommandOrderForComb = new Command(OrderForComb);
            comEditVal = new Command(async () => await ComGoEditVal());
            comSumAve = new Command(async () => await GoSumAve());
            commOrderList = new Command(async () => await GoOrderList());
            GoCamera = new Command(async () => await GoCameraCommand());
            ViewMens = new Command(async () => await ViewMensAler());
            ComGoInit = new Command(async () => await GoInit());
            LoadAssessmentOrderSettings();         
        }

        /// <summary>
        /// Switches the screen back to table mode and resets the order-list icon before the popup
        /// is shown, so the popup always opens over the table view.
        /// </summary>
        public async Task GoPopupCombintaion()
        {
            IconOrdList = "ic_order_list.png";
            VisibleCalendar = false;
            VisibleTable = true;
            await MopupService.Instance.PushAsync(new PopupAssCombination());            
        }
        #region Ver Tabla Valoraciones

        /// <summary>
        /// Gets the grid containing train plot.
        /// </summary>
        /// <returns>The grid containing train plot.</returns>
        /// <param name="allPlotTrainGrid">All plot train grid.</param>
        public async Task GetAllGridPlotTrain(Grid AllPlotTrainGrid, Grid AllCabeceraGrid, Grid AllRowGrid, VisualElement microphoneEllipses, ScrollView dataScrollView)
        {
            // Only stores the view's grids, microphone ellipse and scroll view in fields; nothing
            // is awaited, so the returned task completes synchronously.
            allPlotTrainGrid = AllPlotTrainGrid;
            allCabeceraGrid = AllCabeceraGrid;
            allRowGrid = AllRowGrid;
            _ellipseSpeech = microphoneEllipses;
            _dataScrollView = dataScrollView;
        }
        #endregion

        #region Predefinidos

        /// <summary>
        /// Predefined evaluations are merged only when the connectivity check against the
        /// configured API URL fails. In that case they are read from local storage for this
        /// assessment and added one by one.
        /// </summary>
        public async Task AddPredAss(Assesment tAssess)
        {
            string URL = Application.Current.Resources["UrlAPI"].ToString();
            //HAY INTERNET????
            var connection = await apiService.CheckConnectionAsync(URL);

            if (!connection)
            {
                // Overwrites listPred on each offline call.
                listPred = await dataService.GetPredefinedEvaluationAss(tAssess.Id);
                foreach (PredefinedEvaluationBD predIns in listPred)
                {
                    await AddPredefiedAssessment(predIns, tAssess);
                }
            }
        }

        /// <summary>
        /// For every crop whose CropType name matches the predefined crop, appends a new organism
        /// holding one combination built from the predefined record. It returns from the whole
        /// method, leaving later crops untouched, as soon as an existing combination already
        /// matches it.
        /// </summary>
        private async Task AddPredefiedAssessment(PredefinedEvaluationBD predIns, Assesment tAssess)
        {
            foreach (Models.Crop c in tAssess.Crops)
            {
                if (c.CropType.Name == predIns.NameCrop)
                {
                    Combination[] combinations = new Combination[0];

                    foreach (Organism op in c.Organisms)
                    {
                        foreach (Combination c3 in op.Combinations)
                        {
                            // A match needs all six fields equal: growth stage from and to,
                            // evaluation method name, rating type code, photo type code and part
                            // rated code.
                            if (op.GsFrom == predIns.GsFrom &&
                                op.GsTo == predIns.GsTo &&
                                c3.EvalMethodType.Name == predIns.Meethod &&
                                c3.RatingType.Code == predIns.RatingType &&
                                c3.PartRated.PhotoType.Code == predIns.PhotoType &&
                                c3.PartRated.PartRatedCode.Code == predIns.Rated)
                            {
                                return;
                            }
                        }

                        // Remembers the combinations of the last organism in this crop with the
                        // same growth stage range.
                        if (op.GsFrom == predIns.GsFrom && op.GsTo == predIns.GsTo)
                        {
                            combinations = op.Combinations;
                        }
                    }                    

                    Organism organism = new Organism();

                    Combination cp = new Combination { Id = predIns.Id, Sample_size=predIns.SampleSize, Subsamples_number=predIns.SubsampleNumber, PartRated = new MiroLix.Models.PartRated() };
                    cp.PartRated.Id = predIns.PartRatedId;
                    cp.PartRated.Name = predIns.Name;

                    cp.PartRated.PhotoType = new MiroLix.Models.PhotoType() { Id = predIns.PhotoTypeId, Code = predIns.PhotoType } ;

                    // When no part rated in the assessment passes the check below, a new PartRated
                    // with the predefined's Name and PartRatedId is appended. The array is rebuilt
                    // through a List because arrays cannot grow.
                    bool existeEn = false;
                    foreach(PartRated pr in tAssess.PartsRated)
                    {
                        if(pr.Name == predIns.PhotoType)
                        {
                            existeEn = true;
                        }
                    }

                    if(!existeEn)
                    {
                        PartRated par = new PartRated();
                        par.Name = predIns.Name;
                        par.Id = predIns.PartRatedId;

                        List<PartRated> PrList = tAssess.PartsRated.ToList();
                        PrList.Add(par); 
                        tAssess.PartsRated = PrList.ToArray() ;
                    }

                    cp.PartRated.PartRatedCode = new MiroLix.Models.PartRatedCode() { Code = predIns.Rated };
                    cp.RatingType = new MiroLix.Models.RatingType() { Code = predIns.RatingType };
                    cp.EvalMethodType = new MiroLix.Models.EvalMethodType() { Name = predIns.Meethod };
                    cp.Class = predIns.Class;

                    List<Combination> comArray = new List<Combination>();

                    if (combinations != null && combinations.Length > 0 && organism != null && organism.Combinations != null)
                    {
                        comArray = organism.Combinations.ToList();
                    }

                    // The new combination is added to a fresh list, and the result is assigned as
                    // the new organism's Combinations array.
                    comArray.Add(cp);
                    organism.Combinations = new Combination[comArray.Count];
                    organism.Combinations = comArray.ToArray();
                    organism.GsTo = predIns.GsTo;
                    organism.GsFrom = predIns.GsFrom;

                    organism.OrganismType = new MiroLix.Models.OrganismType() { Name=predIns.Organism};

                    // The crop's Organisms array is replaced with a longer copy, so references to
                    // the old array do not see the new organism.
                    List<Organism> organismList = c.Organisms.ToList();
                    organismList.Add(organism);
                    c.Organisms = organismList.ToArray();
                }
            }

            return;
        }

        #endregion

        #region 00. Popup Combination

        
        //Step 3 Order, Command for order up
        public ICommand AssCombinationOrderUpCommand
        {
            // Cached on first access; the parameter is the order-list row whose arrow was tapped.
            get
            {
                if (_assCombinationOrderUpCommand == null)
                    _assCombinationOrderUpCommand = new Command<AssCombinationOrderCombinationModel>(AssCombinationOrderUpCommandExecute);
                return _assCombinationOrderUpCommand;
            }
        }

        //Step 3 Order, Command for order down
        public ICommand AssCombinationOrderDownCommand
        {
            get
            {
                if (_assCombinationOrderDownCommand == null)
                    _assCombinationOrderDownCommand = new Command<AssCombinationOrderCombinationModel>(AssCombinationOrderDownCommandExecute);
                return _assCombinationOrderDownCommand;
            }
        }

        //Order, Up
        private void AssCombinationOrderUpCommandExecute(AssCombinationOrderCombinationModel item)
        {
            // Moving up means a lower index in CombinationsOrderList.
            OrderAssCombinationItem(item, moveToUp: true);
        }

        // Order, Down
        private void AssCombinationOrderDownCommandExecute(AssCombinationOrderCombinationModel item)
        {
            OrderAssCombinationItem(item, moveToUp: false);
        }

        // Order Combination Item
        private void OrderAssCombinationItem(AssCombinationOrderCombinationModel model, bool moveToUp)
        {
            try
            {
                int currentPosition = AssCombinationSelectorData.CombinationsOrderList.IndexOf(model);
                int newPosition = currentPosition + 1;
                if (moveToUp)
                    newPosition = currentPosition - 1;

                if (newPosition >= 0 && newPosition < AssCombinationSelectorData.CombinationsOrderList.Count)
                {
                    AssCombinationSelectorData.CombinationsOrderList.Remove(model);
                    AssCombinationSelectorData.CombinationsOrderList.Insert(newPosition, model);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                // After a failure the popup is forced back to the ordering step so the user stays
                // on the list being edited.
                AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.OrderCombinationSelector;
            }
        }
        //Popup Combination Step 3 Order, Command to drag items
        public ICommand PopupAssCombinationItemDraggedCommand
        {
            get
            {
                if (_popupAssCombinationItemDraggedCommand == null)
                    _popupAssCombinationItemDraggedCommand = new Command<AssCombinationOrderCombinationModel>(PopupAssCombinationItemDraggedCommandExecute);
                return _popupAssCombinationItemDraggedCommand;
            }
        }

        //Popup Combination Step 3 Order, Command to execute when move an item over another
        public ICommand PopupAssCombinationItemDraggedOverCommand
        {
            get
            {
                if (_popupAssCombinationItemDraggedOverCommand == null)
                    _popupAssCombinationItemDraggedOverCommand = new Command<AssCombinationOrderCombinationModel>(PopupAssCombinationItemDraggedOverCommandExecute);
                return _popupAssCombinationItemDraggedOverCommand;
            }
        }

        //Popup Combination Step 3 Order, Command to execute when move an item is leaving another item
        public ICommand PopupAssCombinationItemDragLeaveCommand
        {
            get
            {
                if (_popupAssCombinationItemDragLeaveCommand == null)
                    _popupAssCombinationItemDragLeaveCommand = new Command<AssCombinationOrderCombinationModel>(PopupAssCombinationItemDragLeaveCommandExecute);
                return _popupAssCombinationItemDragLeaveCommand;
            }
        }

        //Popup Combination Step 3 Order, Command to drop the item that is being dragged
        public ICommand PopupAssCombinationItemDroppedCommand
        {
            get
            {
                if (_popupAssCombinationItemDroppedCommand == null)
                    _popupAssCombinationItemDroppedCommand = new Command<AssCombinationOrderCombinationModel>(PopupAssCombinationItemDroppedCommandExecute);
                return _popupAssCombinationItemDroppedCommand;
            }
        }
        //Popup Combination Step 3 Order, Move Up
        private void PopupAssCombinationOrderUpCommandExecute(AssCombinationGridModel model)
        {
            SetItemPopupAssCombinationToPosition(_assCombinationItemsGrid, model, moveToUp: true);
        }

        //Popup Combination Step 3 Order, Command to move down an item
        private void PopupAssCombinationOrderDownCommandExecute(AssCombinationGridModel model)
        {
            SetItemPopupAssCombinationToPosition(_assCombinationItemsGrid, model, moveToUp: false);
        }

        //Popup Combination Step 3 Order, Command to drag items
        private void PopupAssCombinationItemDraggedCommandExecute(AssCombinationOrderCombinationModel model)
        {
            // Marks only the row passed in as the one being dragged; every other row is cleared,
            // so at most one row is flagged.
            foreach (AssCombinationOrderCombinationModel combination in AssCombinationSelectorData.CombinationsOrderList)
            {
                combination.IsBeingDragged = combination == model;
            }
        }

        //Popup Combination Step 3 Order, Command to execute when move an item over another
        private void PopupAssCombinationItemDraggedOverCommandExecute(AssCombinationOrderCombinationModel model)
        {
            // The highlight goes only to the hovered row, and never to the dragged row itself.
            AssCombinationOrderCombinationModel draggingItem = AssCombinationSelectorData.CombinationsOrderList.FirstOrDefault(i => i.IsBeingDragged);
            foreach (AssCombinationOrderCombinationModel combination in AssCombinationSelectorData.CombinationsOrderList)
            {
                combination.IsBeingDraggedOver = (combination == model) && (combination != draggingItem);
            }
        }

        //Popup Combination Step 3 Order, Command to execute when move an item is leaving another item
        private void PopupAssCombinationItemDragLeaveCommandExecute(AssCombinationOrderCombinationModel model)
        {
            // Clears the hover highlight on every row, not just on the row being left.
            foreach (AssCombinationOrderCombinationModel combination in AssCombinationSelectorData.CombinationsOrderList)
            {
                combination.IsBeingDraggedOver = false;
            }
        }

        //Popup Combination Step 3 Order, Command to drop the item that is being dragged
        private void PopupAssCombinationItemDroppedCommandExecute(AssCombinationOrderCombinationModel model)
        {
            try
            {
                // First throws when no row is flagged as dragged; the catch below reports it and
                // the list stays as it was.
                var draggedAssCombinationItem = AssCombinationSelectorData.CombinationsOrderList.First(i => i.IsBeingDragged);
                if (draggedAssCombinationItem == null || draggedAssCombinationItem == model)
                    return;

                // The dragged row is removed before the target's index is read, so it is
                // reinserted just before the target. Example: [A,B,C,D] with A dropped on C gives
                // [B,A,C,D], and D dropped on B gives [A,D,B,C].
                AssCombinationSelectorData.CombinationsOrderList.Remove(draggedAssCombinationItem);
                int positionToDrop = AssCombinationSelectorData.CombinationsOrderList.IndexOf(model);
                AssCombinationSelectorData.CombinationsOrderList.Insert(positionToDrop, draggedAssCombinationItem);

                // Clears both drag flags on every row once the drop is done.
                foreach (AssCombinationOrderCombinationModel combination in AssCombinationSelectorData.CombinationsOrderList)
                {
                    combination.IsBeingDraggedOver = false;
                    combination.IsBeingDragged = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets the item popup ass combination to position.
        /// </summary>
        /// <param name="assCombinationItemsGrid">Ass combination items grid.</param>
        /// <param name="model">Model.</param>
        /// <param name="moveToUp">If set to <c>true</c> move to up.</param>
        private void SetItemPopupAssCombinationToPosition(List<AssCombinationGridModel> assCombinationItemsGrid, AssCombinationGridModel model, bool moveToUp)
        {
            // Same one-step move as OrderAssCombinationItem, but on the grid list passed in. After
            // a move, every item's Position is renumbered 0..n-1 to follow the list order, so
            // Position always matches the index.
            try
            {
                int currentPosition = assCombinationItemsGrid.IndexOf(model);
                int newPosition = currentPosition + 1;
                if (moveToUp)
                    newPosition = currentPosition - 1;

                if (newPosition >= 0 && newPosition < assCombinationItemsGrid.Count)
                {
                    assCombinationItemsGrid.Remove(model);
                    assCombinationItemsGrid.Insert(newPosition, model);
                    int i = 0;
                    foreach (AssCombinationGridModel comb in assCombinationItemsGrid)
                    {
                        comb.Position = i;
                        i ++;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }
        #endregion

        //Main History Method
        public async void LoadAssessmentAnalysisWithDefaultValues()
        {           
            try
            {

                IsRunning = true;                
                await Application.Current.MainPage.Navigation.PushAsync(new AssessmentAnalysisPage());           
                await InitPopupAssCombination();

                // =========== call popup assessment combination steps
                //Step 1
                await LoadPopupAssCombinationStep(PopupAssCombinationStepEnum.PartRatedSelector);
                //Step 2
                await LoadPopupAssCombinationStep(PopupAssCombinationStepEnum.CombinationSelector);
                //Step 3
                await LoadPopupAssCombinationStep(PopupAssCombinationStepEnum.OrderCombinationSelector);
                AssCombinationSelectorData.FinalCombinationsOrderedList = AssCombinationSelectorData.CombinationsOrderList.ToList();
                await PrepareTableAnalysisData();              
            }            
            catch (Exception ex)
            {
                Console.Write(ex);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// When listCombinations is empty, it is loaded first; if that load fails, the method
        /// returns before AssCombinationSelectorData is replaced, so the previous popup state is
        /// kept.
        /// </summary>
        public async System.Threading.Tasks.Task InitPopupAssCombination()
        {
            if (listCombinations == null || listCombinations.Count < 1)
            {
                if (!await GetListCombination())
                {                    
                    return;
                }
            }
            
            MainViewModel mainViewModel = MainViewModel.GetInstance();

            AssCombinationSelectorData = new AssCombinationSelectorModel();
            string[] colors = new string[] { "D0CECE","F8CBAD","F2F2F2","FFE699","FFBC8F8F", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFBC8F8F", 
                "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFBC8F8F","FFDAA520","FFF0FFF0","FFF5F5F5",  "D0CECE", "F8CBAD", "F2F2F2", "FFE699", 
                "FFFD700", "FF20B2AA", "FF80000" ,"FFF0FF0", "FF40E0D0", "FF5F5FDC" ,"FFFFFFF0" ,"FFDAA520","FFF0FFF0","FFF5F5F5",  
                "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700", "FF20B2AA", "FF80000" ,"FFF0FF0", "FF40E0D0", "FF5F5FDC" ,"FFFFFFF0" ,
                "FFDAA520","FFF0FFF0","FFF5F5F5",  "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700", "FF20B2AA", "FF80000" ,"FFF0FF0", 
                "FF40E0D0", "FF5F5FDC" ,"FFFFFFF0" ,"FFDAA520","FFF0FFF0","FFF5F5F5",  "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700", "FF20B2AA", 
                "FF80000" ,"FFF0FF0", "FF40E0D0", "FF5F5FDC" ,"FFFFFFF0" ,"FFDAA520","FFF0FFF0","FFF5F5F5",  "D0CECE", "F8CBAD", "F2F2F2", "FFE699", 
                "FFFD700", "FF20B2AA", "FF80000" ,"FFF0FF0", "FF40E0D0", "FF5F5FDC" ,"FFFFFFF0" ,"FFDAA520","FFF0FFF0","FFF5F5F5" };
            List<AssCombinationInitialDataModel> all_initialData = new List<AssCombinationInitialDataModel>();

            // Assessments get a color index that moves forward each time EvNumber changes from the
            // previous assessment. Example: EvNumbers A, A, B give indexes 1, 1, 2, since posCol
            // starts at 0 and the first assessment already counts as a change.
            if (mainViewModel.TrialAssessments.Assesments != null && mainViewModel.TrialAssessments.Assesments.Count > 0)
            {
                int posCol = 0;              

                string gsOld = "";
                foreach (Models.Assesment assesment in mainViewModel.TrialAssessments.Assesments)
                {
                    if(gsOld != assesment.EvNumber)
                    {
                        gsOld = assesment.EvNumber;
                        posCol =posCol +1;
                    }
                    
                    // Once the index reaches the array length it wraps to 0, so it always stays
                    // inside colors.
                    if(colors.Length <= posCol)
                    {
                        posCol = 0;
                    }

                    string colorF = colors[posCol];

                    foreach(DataCombiAnalysis dt in listCombinations)
                    {

                        if (assesment.Id == dt.idAss)
                        {
                            // On a duplicate key the first assessment and combination seen are
                            // kept; both dictionaries are written in the same step, so they always
                            // share their keys.
                            if(!dictGetIdAss.ContainsKey(assesment.EvNumber + dt.DisplayData))
                            {
                                dictGetIdAss.Add(assesment.EvNumber + dt.DisplayData, assesment.Id);
                                dictGetCombAss.Add(assesment.EvNumber + dt.DisplayData, dt.IdCombGr);
                            }

                            // One initial row is built for each combination whose idAss equals
                            // this assessment's Id, and it takes the assessment's group color.
                            AssCombinationInitialDataModel intemModel = new AssCombinationInitialDataModel
                            {
                                Assessment = assesment,
                                Combination = dt,
                                PartRatedId = dt.PartRatedId,
                                PartRatedName = dt.RatedName,
                                PartRatedCode = dt.Rated,
                                BackgroundColor = Color.FromArgb(colorF),
                                SsuCode = dt.PhotoType

                            };

                            all_initialData.Add(intemModel);
                        }
                    }
                }
            }
            AssCombinationSelectorData.InitialCombinations = all_initialData;
        }

        //Step 1, 2 or 3
        private async Task LoadPopupAssCombinationStep(PopupAssCombinationStepEnum popupAssCombinationStep)
        {
            // Steps 1 and 3 run synchronously; only step 2 is awaited. Any other enum value does
            // nothing.
            switch (popupAssCombinationStep)
            {
                //Step 1: Part Rated selector
                case PopupAssCombinationStepEnum.PartRatedSelector:
                    LoadPopupAssCombinationStepPartRatedSelector();
                    break;

                //Step 2: Combination selector
                case PopupAssCombinationStepEnum.CombinationSelector:
                    await LoadPopupAssCombinationStepCombinationSelector();
                    break;

                //Step 3: Order combination selector
                case PopupAssCombinationStepEnum.OrderCombinationSelector:
                    LoadPopupAssCombinationStepOrderCombinationSelector();
                    break;
            }
        }


        //Popup Combination, Command to go back step
        private void PopupAssCombinationBackStepCommandExecute()
        {
            try
            {
                // Step 1 has no case, so going back from the first step does nothing.
                switch (AssCombinationSelectorData.PopupAssCombinationStep)
                {
                    //Step 2: Combination back
                    case PopupAssCombinationStepEnum.CombinationSelector:
                        AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.PartRatedSelector;
                        break;

                    //Step 3: Order combination back
                    case PopupAssCombinationStepEnum.OrderCombinationSelector:
                        AssCombinationSelectorData.PopupAssCombinationStep = PopupAssCombinationStepEnum.CombinationSelector;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }


        //Popup Combination, Command to go to the next step; ACCEPT on step 3 applies the order
        private async void PopupAssCombinationNextStepCommandExecute()
        {
            try
            {
                // Steps 1 and 2 load the next step. Step 3 commits the order, closes the popup and
                // rebuilds the table.
                switch (AssCombinationSelectorData.PopupAssCombinationStep)
                {
                    case PopupAssCombinationStepEnum.PartRatedSelector:
                        await LoadPopupAssCombinationStep(PopupAssCombinationStepEnum.CombinationSelector);
                        break;

                    case PopupAssCombinationStepEnum.CombinationSelector:
                        await LoadPopupAssCombinationStep(PopupAssCombinationStepEnum.OrderCombinationSelector);
                        break;

                    // The table is redrawn in the mode the screen is in, as after a new plot order.
                    case PopupAssCombinationStepEnum.OrderCombinationSelector:
                        AssCombinationSelectorData.FinalCombinationsOrderedList = AssCombinationSelectorData.CombinationsOrderList.ToList();
                        await TryPopAsyncMopupService();
                        // The sample-level table is rebuilt when the edit icon shows save or the
                        // summary icon shows fullscreen; otherwise the standard table is prepared.
                        if (IconEditVal == "ic_save.png" || IconSumAve == "ic_fullscreen.png")
                        {
                            await PutTableAnalysisWithSamples();
                        }
                        else
                        {
                            await PrepareTableAnalysisData();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Explains the row header of the table (TextPST).
        /// </summary>
        public async Task ViewMensAler()
        {
            // Any TextPST other than "P-S-T" is described as plot and treatment rows.
            string rows = TextPST == "P-S-T" ? "Plot - Sample - Treatment" : "Plot - Treatment";
            await Application.Current.MainPage.DisplayAlert(TextPST, "Each row shows " + rows, "Accept");
        }

        //Popup Combination, Step 3, Order , Update internal order
        public bool UpdateInternalOrder(Assesment assessment, long combinationId, long newInternalOrder)
        {
            // Sets InternalOrder on the first combination with this id, searching crops and then
            // organisms in array order. It returns true at once, so any later duplicates are left
            // unchanged, and it returns false when no combination has that id.
            foreach (Crop crop in assessment.Crops)
            {
                foreach (Organism organism in crop.Organisms)
                {
                    Combination combination = organism.Combinations.FirstOrDefault(c => c.Id == combinationId);
                    if (combination != null)
                    {
                        combination.InternalOrder = newInternalOrder;
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
