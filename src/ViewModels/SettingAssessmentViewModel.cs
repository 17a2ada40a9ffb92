/*
 * Holds the assessment settings screen's state. The constructor reads each option from
 * Preferences, where a value counts as true when its uppercased text is "TRUE" and a fixed default
 * applies when the key is absent. The bound properties raise PropertyChanged for the UI, and the
 * save command writes the options back as text before leaving the page. Six plot-order flags act
 * as one exclusive choice, mirrored in the string valueOrderPlots, and three visual-assessment
 * flags act as another; IsKeyNumeric and IsKeyDefault are kept as opposites. Save and cancel both
 * pop the page, call UpdateSettingAssessment(true) on the shared MainViewModel's EditAssessment
 * and reset its MyPosition to 0.
 */
using Mopups.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;
using Mopups.Pages;
using Microsoft.Maui.Graphics;

namespace MiroLix.ViewModels
{
    /// <summary>
    /// Clase que gestiona la configuracion de las variables para la evaluacion
    /// 
    /// </summary>
    /// 
    public class SettingAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, all false until the constructor runs. Writing one directly skips the
        /// setter, so none of the exclusivity cascades or PropertyChanged notifications happen.
        /// </summary>
        public bool _isControlSubsamples, _isAudioEnabledSamplesOfPlotAreCompleted, _isPopupImag, _isOrderPlotNumber, _isOrderGrowingTreatmentNumber, _isOrderSerpentineAcross, _isOrderSerpentineReplicates, _isOrderReplicates, _isOrderAcrossBlocks,
            _isVisualAssessmentCamera, _isVisualAssessmentInactiveCamera, _isVisualAssessmentBeforeCamera, _isKeyDefault, _isNotificationsAssessment,
            _isPicuturesTutorial, _isPreviusAssessment;
        /// <summary>
        /// Starts false like _isKeyDefault. While both are false, setting either property to false
        /// changes nothing and so does not update its partner.
        /// </summary>
        private bool _isKeyNumeric;

        /// <summary>
        /// Raised by every setter below, and also by the explicit Invoke calls that follow each
        /// cascaded assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each read builds a new Command wrapping the async save.
        /// </summary>
        public ICommand ButCommand => new Command(async () => await GoButCommand());


        /// <summary>
        /// Stores every persisted option, leaves the page, then has EditAssessment reload its
        /// settings. The Preferences writes come first, so the stored values are already in place
        /// when UpdateSettingAssessment is called.
        /// </summary>
        public async Task GoButCommand()
        {
            // bool.ToString() writes "True" or "False". The constructor reads these back by
            // uppercasing them and comparing with "TRUE".
            Preferences.Set("ControlSubsamples", IsControlSubsamples.ToString());
            Preferences.Set("AudioEnabledSamplesOfPlotAreCompleted", IsAudioEnabledSamplesOfPlotAreCompleted.ToString());

            Preferences.Set("VisualAssessmentCamera", IsVisualAssessmentCamera.ToString());
            Preferences.Set("VisualAssessmentBeforeCamera", IsVisualAssessmentBeforeCamera.ToString());
            Preferences.Set("VisualAssessmentInactiveCamera", IsVisualAssessmentInactiveCamera.ToString());
            // Only the numeric flag is stored. On load, IsKeyDefault is set as its opposite.
            Preferences.Set("KeyNumeric", IsKeyNumeric.ToString());

            // Stores one of the six order names. A stored name the constructor's switch does not
            // recognise loads as plot-number order.
            Preferences.Set("OrderPlots", valueOrderPlots);
            Preferences.Set("NotificationsAssessment", IsNotificationsAssessment.ToString());

            Preferences.Set("PicuturesTutorial", IsPicuturesTutorial.ToString());
            // IsPopupImag and IsIOS are never written. The constructor sets them fresh each time.
            Preferences.Set("PreviusAssessment", IsPreviusAssessment.ToString());

       
            // Pops the settings page without animation before the assessment is updated.
            await Application.Current.MainPage.Navigation.PopAsync(false);

            // GetInstance returns the shared MainViewModel. Its EditAssessment is what the new
            // settings are applied to.
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            await mainViewModel.EditAssessment.UpdateSettingAssessment(true);
            if (IsPreviusAssessment && Preferences.ContainsKey("PreviusAssessment") && Preferences.Get("PreviusAssessment", "").ToUpper() == "TRUE")
            {
                mainViewModel.EditAssessment.getValuesAssAnt();

            }

            // Runs after the update in both save and cancel, so the assessment always restarts at
            // position 0 after leaving this page.
            mainViewModel.EditAssessment.MyPosition = 0;

        }

        /// <summary>
        /// Each read builds a new Command wrapping the async cancel.
        /// </summary>
        public ICommand ButCommandCancel => new Command(async () => await GoButCommandCancel());


        /// <summary>
        /// Leaves Preferences untouched. Edits made on this screen stay only in this instance, and
        /// a new instance loads the previously stored values.
        /// </summary>
        public async Task GoButCommandCancel()
        {
            await Application.Current.MainPage.Navigation.PopAsync(false);

            MainViewModel mainViewModel = MainViewModel.GetInstance();
            await mainViewModel.EditAssessment.UpdateSettingAssessment(true);

            mainViewModel.EditAssessment.MyPosition = 0;

        }
        //Control key asistant
        public bool IsControlSubsamples
        {
            // Standard bound-property pattern: the event fires only when the value actually
            // changes, which is also what stops the mutual setters below from recursing forever.
            get => _isControlSubsamples;
            set
            {
                if (_isControlSubsamples != value)
                {
                    _isControlSubsamples = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsControlSubsamples)));
                }
            }
        }
        //Enabled audio is first set of plot is completed
        public bool IsAudioEnabledSamplesOfPlotAreCompleted
        {
            get => _isAudioEnabledSamplesOfPlotAreCompleted;
            set
            {
                if (_isAudioEnabledSamplesOfPlotAreCompleted != value)
                {
                    _isAudioEnabledSamplesOfPlotAreCompleted = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAudioEnabledSamplesOfPlotAreCompleted)));
                }
            }
        }
        
        public bool IsPopupImag
        {
            // Not stored. The constructor sets it to false, which equals the field's initial
            // value, so no event fires then.
            get => _isPopupImag;
            set
            {
                if (_isPopupImag != value)
                {
                    _isPopupImag = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPopupImag)));
                }
            }
        }

        /// <summary>
        /// Mirrors whichever order flag is on, using one of "Plot_number", "Treatment_number",
        /// "Serpentine_Across", "Serpentine_Replicates", "Order_Replicates" or "Across_Blocks". The
        /// order setters keep it in step, and it is the value saved under "OrderPlots".
        /// </summary>
        public string valueOrderPlots = "";

        //Se ordenan los plots por el numero de plot
        public bool IsOrderPlotNumber
        {
            // Plot-number order is also the fallback the other five setters switch back on when
            // they are turned off and nothing else is selected.
            get => _isOrderPlotNumber;
            set
            {
                if (_isOrderPlotNumber != value)
                {
                    _isOrderPlotNumber = value;
                    // Turning this flag off has no fallback branch here; it just clears the flag
                    // and notifies.
                    if (_isOrderPlotNumber)
                    {
                        IsOrderGrowingTreatmentNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderGrowingTreatmentNumber)));
                        IsOrderSerpentineAcross = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineAcross)));
                        IsOrderSerpentineReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineReplicates)));
                        IsOrderReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderReplicates)));
                        IsOrderAcrossBlocks = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderAcrossBlocks)));

                        // The first order flag switched on clears isInit, and the constructor
                        // always switches one on. Every later selection counts as a user choice.
                        if (isInit)
                            isInit = false;

                        valueOrderPlots = "Plot_number";

                      
                    }                   
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                }
            }
        }
        //Ordenados crecientemente solo por grupo de tratamiento
        public bool IsOrderGrowingTreatmentNumber
        {
            // This setter raises PropertyChanged for itself only through the explicit Invoke calls
            // that follow each assignment in the sibling setters. Its own body notifies only
            // IsOrderPlotNumber, in the fallback.
            get => _isOrderGrowingTreatmentNumber;
            set
            {
                if (_isOrderGrowingTreatmentNumber != value)
                {
                    // The field is set before the siblings are cleared. When a cleared sibling
                    // checks whether any option is still on, it sees this one and does not
                    // re-enable plot-number order.
                    _isOrderGrowingTreatmentNumber = value;
                    if (_isOrderGrowingTreatmentNumber)
                    {
                        IsOrderPlotNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        IsOrderSerpentineAcross = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineAcross)));
                        IsOrderSerpentineReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineReplicates)));
                        IsOrderReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderReplicates)));
                        IsOrderAcrossBlocks = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderAcrossBlocks)));

                        if (isInit)
                            isInit = false;

                        valueOrderPlots = "Treatment_number";

                    }
                    else
                    {
                        // This list includes the flag itself, which is already false here. The
                        // check therefore asks whether no non-plot order remains selected.
                        if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                        {
                            // Writes the field rather than the property, so neither the cascade
                            // nor the isInit handling runs.
                            _isOrderPlotNumber = true;
                            valueOrderPlots = "Plot_number";
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        }
                    }
                    
                }
            }
        }
        //Serpentine across blocks or columns
        public bool IsOrderSerpentineAcross
        {
            // Works like the other exclusive order setters. In addition, selecting it after
            // construction pops up a sample image of the order.
            get => _isOrderSerpentineAcross;
            set
            {
                if (_isOrderSerpentineAcross != value)
                {
                    // The assignment comes before the cascade. For example, if IsOrderReplicates
                    // was on, clearing it runs its fallback check, which sees this flag true and
                    // leaves plot-number order off.
                    _isOrderSerpentineAcross = value;
                    if (_isOrderSerpentineAcross)
                    {
                        IsOrderPlotNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        IsOrderGrowingTreatmentNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderGrowingTreatmentNumber)));
                        IsOrderSerpentineReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineReplicates)));
                        IsOrderReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderReplicates)));
                        IsOrderAcrossBlocks = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderAcrossBlocks)));

                        valueOrderPlots = "Serpentine_Across";

                      
                        // During construction, restoring a saved order only clears isInit. A
                        // user's selection afterwards shows the image.
                        if (isInit)
                            isInit = false;
                        else
                            ShowAlertWithImage("sepertentineacross.jpg");

                    }else
                    {
                        // Example: with only Serpentine_Across on, turning it off finds all five
                        // non-plot flags false. Plot-number order comes back on, and
                        // valueOrderPlots becomes "Plot_number".
                        if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                        {
                            _isOrderPlotNumber = true;
                            valueOrderPlots = "Plot_number";
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        }
                    }                    
                    // Raised after the cascade, so the bound view sees the siblings' changes
                    // first.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineAcross)));
                }
            }
        }

        //Serpentine across replicates or blocks
        public bool IsOrderSerpentineReplicates
        {
            get => _isOrderSerpentineReplicates;
            set
            {
                if (_isOrderSerpentineReplicates != value)
                {
                    _isOrderSerpentineReplicates = value;
                    if (_isOrderSerpentineReplicates)
                    {
                        IsOrderPlotNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        IsOrderGrowingTreatmentNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderGrowingTreatmentNumber)));
                        IsOrderSerpentineAcross = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineAcross)));
                        IsOrderReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderReplicates)));
                        IsOrderAcrossBlocks = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderAcrossBlocks)));

                        // Assigned after the cascade has cleared the siblings, so this name is the
                        // final value.
                        valueOrderPlots = "Serpentine_Replicates";

                        // Shows an image only when the user picks this order, not when the
                        // constructor restores it.
                        if (isInit)
                            isInit = false;
                        else
                            ShowAlertWithImage("sepertineblocks.jpg");

                    }
                    else
                    {
                        if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                        {
                            _isOrderPlotNumber = true;
                            valueOrderPlots = "Plot_number";
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        }
                    }                    
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineReplicates)));
                }
            }
        }

        //order within blocks
        public bool IsOrderReplicates
        {
            get => _isOrderReplicates;
            set
            {
                if (_isOrderReplicates != value)
                {
                    _isOrderReplicates = value;
                    if (_isOrderReplicates)
                    {
                        IsOrderPlotNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        IsOrderGrowingTreatmentNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderGrowingTreatmentNumber)));
                        IsOrderSerpentineAcross = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineAcross)));
                        IsOrderSerpentineReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineReplicates)));
                        IsOrderAcrossBlocks = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderAcrossBlocks)));

                        // Assigned after the cascade has cleared the siblings, so this name is the
                        // final value.
                        valueOrderPlots = "Order_Replicates";

                        if (isInit)
                            isInit = false;
                        else
                            ShowAlertWithImage("withinblocks.jpg");

                    }
                    else
                    {
                        // Restores plot-number order when turning this option off leaves no other
                        // order selected.
                        if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                        {
                            _isOrderPlotNumber = true;
                            valueOrderPlots = "Plot_number";
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        }
                    }                    
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderReplicates)));
                }
            }
        }
        //order within blocks but across blocks
        public bool IsOrderAcrossBlocks
        {
            get => _isOrderAcrossBlocks;
            set
            {
                if (_isOrderAcrossBlocks != value)
                {
                    _isOrderAcrossBlocks = value;
                    if (_isOrderAcrossBlocks)
                    {
                        IsOrderPlotNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        IsOrderGrowingTreatmentNumber = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderGrowingTreatmentNumber)));
                        IsOrderSerpentineAcross = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineAcross)));
                        IsOrderSerpentineReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderSerpentineReplicates)));
                        IsOrderReplicates = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderReplicates)));

                        // Assigned after the cascade has cleared the siblings, so this name is the
                        // final value.
                        valueOrderPlots = "Across_Blocks";

                        // A restored "Across_Blocks" setting clears isInit silently. Later picks
                        // show the sample image.
                        if (isInit)
                            isInit = false;
                        else
                            ShowAlertWithImage("accrossblocks.jpg");

                    }
                    else
                    {
                        if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                        {
                            _isOrderPlotNumber = true;
                            valueOrderPlots = "Plot_number";
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderPlotNumber)));
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOrderAcrossBlocks)));
                }
            }
        }

        

        /// <summary>
        /// True only until the first order flag is switched on, which happens inside the
        /// constructor. It keeps the sample-image popup from appearing while saved settings are
        /// loaded.
        /// </summary>
        public bool isInit = true;
  
        /// <summary>
        /// One popup page per view model, reused for every sample image. Its content is rebuilt
        /// each time it is shown.
        /// </summary>
        public AlertPage alertPage = new AlertPage();

        //Muestra una pop up con la imagen que demuestra el plot o como se ordenan
        private void ShowAlertWithImage(string imag)
        {            
            // Replaces the page content before it is pushed, so only the requested image is
            // displayed.
            alertPage.NewImag(imag);

            // The push is started without awaiting, because this is called from synchronous
            // property setters. The setter returns before the popup appears.
            MopupService.Instance.PushAsync(alertPage);
        }

        /// <summary>
        /// A Mopups page with no content until NewImag is called.
        /// </summary>
        public class AlertPage : PopupPage
        {
            

            public AlertPage()
            {

            }

            /// <summary>
            /// Builds a fresh layout each time: a fixed-size image loaded from the given file name,
            /// above a button that closes the popup. It then assigns the layout as Content,
            /// discarding the previous one.
            /// </summary>
            public void NewImag(string imag)
            {
                var image = new Image
                {
                    Source = imag,
                    WidthRequest = 280,
                    HeightRequest = 480,
                    Aspect = Aspect.AspectFit                    
                };

                var closeButton = new Button
                {
                    Text = "Close",
                    CornerRadius = 15,
                    TextColor = Color.FromArgb("#65AC1E"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromArgb("#CCCCCC")

                };
                // Goes through TryPopAsyncMopupService, so a tap after the popup has already
                // closed does nothing.
                closeButton.Clicked += async (sender, args) =>
                {
                    await TryPopAsyncMopupService();
                };

                var stackLayout = new StackLayout();
                stackLayout.Children.Add(image);
                stackLayout.Children.Add(closeButton);
                stackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                stackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;

                Content = stackLayout;
            }
        }

        /// <summary>
        /// Pops the topmost popup only when the Mopups stack is not empty.
        /// </summary>
        private static async Task TryPopAsyncMopupService()
        {

            // Check if there is a page in the stack
            if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync(true); // Pop with animations = true
            }
        }

        //Visual assessment are take picutes with the camera
        public bool IsVisualAssessmentCamera
        {
            // Camera, inactive camera and before-camera form one exclusive choice. Turning one on
            // clears the other two, and turning camera or before-camera off switches on the other
            // of that pair unless inactive camera is set.
            get => _isVisualAssessmentCamera;
            set
            {
                if (_isVisualAssessmentCamera != value)
                {
                    // The assignment comes before the cascade. Clearing before-camera then finds
                    // camera already true, and its own fallback line does nothing.
                    _isVisualAssessmentCamera = value;
                    if (_isVisualAssessmentCamera)
                    {
                        IsVisualAssessmentBeforeCamera = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentBeforeCamera)));
                        IsVisualAssessmentInactiveCamera = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentInactiveCamera)));
                    }
                    else
                    {
                        // Example: with camera on, turning it off while inactive is false turns
                        // before-camera on, and that setter clears the other two again.
                        if (!IsVisualAssessmentInactiveCamera)
                        {
                            IsVisualAssessmentBeforeCamera = true; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentBeforeCamera)));
                        }
                    }                    
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentCamera)));
                }
            }
        }

        //Visual assessment without photos
        public bool IsVisualAssessmentInactiveCamera
        {
            get => _isVisualAssessmentInactiveCamera;
            set
            {
                if (_isVisualAssessmentInactiveCamera != value)
                {
                    _isVisualAssessmentInactiveCamera = value;
                    // Turning inactive on clears both camera modes. Turning it off falls back to
                    // before-camera.
                    if (_isVisualAssessmentInactiveCamera)
                    {

                        IsVisualAssessmentBeforeCamera = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentBeforeCamera)));

                        IsVisualAssessmentCamera = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentCamera)));
                    }
                    else
                    {
                       // Setting before-camera to true clears camera and inactive, so the group
                       // ends with before-camera as its only selection.
                       IsVisualAssessmentBeforeCamera= true; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentBeforeCamera)));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentInactiveCamera)));
                }
            }
        }
        //Before close or ask a photo, the assessment ask the same
        public bool IsVisualAssessmentBeforeCamera
        {
            get => _isVisualAssessmentBeforeCamera;
            set
            {
                if (_isVisualAssessmentBeforeCamera != value)
                {
                    _isVisualAssessmentBeforeCamera = value;
                    // Turning before-camera on clears the other two. Turning it off selects camera
                    // unless inactive camera is on.
                    if (_isVisualAssessmentBeforeCamera)
                    {
                        IsVisualAssessmentCamera = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentCamera)));
                        IsVisualAssessmentInactiveCamera = false; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentInactiveCamera)));
                    }
                    else
                    {
                        if (!IsVisualAssessmentInactiveCamera)
                        {
                            IsVisualAssessmentCamera = true; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentCamera)));
                        }
                    }                    
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisualAssessmentBeforeCamera)));
                }
            }
        }

        //KeyNumeric solo es para ingeniero 3 y la entrada solo sera numerica
        public bool IsKeyNumeric
        {
            // IsKeyNumeric and IsKeyDefault are opposites. Each setter sets the other to its
            // inverse, and the recursion ends when the inverse setter tries to write back the
            // value this field already holds.
            get => _isKeyNumeric;
            set
            {
                if (_isKeyNumeric != value)
                {
                    _isKeyNumeric = value;
                    // Example: from numeric true and default false, setting numeric false sets
                    // default true. That setter tries to set numeric false again, which is
                    // unchanged, so the chain stops.
                    IsKeyDefault = !_isKeyNumeric;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKeyDefault)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKeyNumeric)));
                }
            }
        }
        //Tipo de entrada de datos, por defecto
        public bool IsKeyDefault
        {
            get => _isKeyDefault;
            set
            {
                if (_isKeyDefault != value)
                {
                    _isKeyDefault = value;
                    // Mirrors IsKeyNumeric from the other side. Both notifications are raised so
                    // the two bound controls switch together.
                    IsKeyNumeric = !_isKeyDefault;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKeyNumeric)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKeyDefault)));
                }
            }
        }
        //Las notificaciones de la evaluacion estaran activas
        public bool IsNotificationsAssessment
        {
            get => _isNotificationsAssessment;
            set
            {
                // Stored on save. Defaults to true when no value has been saved.
                if (_isNotificationsAssessment != value)
                {
                    _isNotificationsAssessment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotificationsAssessment)));
                }
            }
        }

        //Mostrar los iconos menu inferir por primera vez
        public bool IsPicuturesTutorial
        {
            get => _isPicuturesTutorial;
            set
            {
                // Stored under "PicuturesTutorial". Defaults to true on first load.
                if (_isPicuturesTutorial != value)
                {
                    _isPicuturesTutorial = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPicuturesTutorial)));
                }
            }
        }
        public bool IsPreviusAssessment
        {
            get => _isPreviusAssessment;
            set
            {
                // When saved as true, the save command also calls getValuesAssAnt on
                // EditAssessment.
                if (_isPreviusAssessment != value)
                {
                    _isPreviusAssessment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPreviusAssessment)));
                }
            }
        }

        /// <summary>
        /// Set once in the constructor from the device platform and never stored.
        /// </summary>
        public bool _isIOS = false;

        public bool IsIOS
        {
            get => _isIOS;
            set
            {
                if (_isIOS != value)
                {
                    _isIOS = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIOS)));
                }
            }
        }

    

        /// <summary>
        /// Inicio de SettingAssessmentViewModel
        /// </summary>
        public SettingAssessmentViewModel()
        {
            // The order is restored first, so its setter clears isInit and later restores cause no
            // popup. The remaining options follow, with the three visual-assessment flags loaded
            // in the order inactive, camera, before-camera.
            this.IsIOS = DeviceInfo.Current.Platform == DevicePlatform.iOS;
            this.IsPopupImag = false;
            // With no saved order, plot-number order is used.
            if (Preferences.ContainsKey("OrderPlots"))
                this.valueOrderPlots = Preferences.Get("OrderPlots", "");
            else
                valueOrderPlots = "Plot_number";

            // The default arm covers "Plot_number" and any unrecognised name. Because every arm
            // sets one flag true from false, each path clears isInit.
            switch (valueOrderPlots)
            {
                default:
                    this.IsOrderPlotNumber = true;
                    break;
                case "Treatment_number":
                    this.IsOrderGrowingTreatmentNumber = true;
                    break;
                case "Serpentine_Across":
                    this.IsOrderSerpentineAcross = true;
                    break;
                case "Serpentine_Replicates":
                    this.IsOrderSerpentineReplicates = true;
                    break;
                case "Order_Replicates":
                    this.IsOrderReplicates = true;
                    break;
                case "Across_Blocks":
                    this.IsOrderAcrossBlocks = true;
                    break;
            }

            // Subsample control defaults to on when it has never been saved.
            this.IsControlSubsamples = Preferences.ContainsKey("ControlSubsamples") ? Preferences.Get("ControlSubsamples", "").ToUpper() == "TRUE" : true;
            // Inactive camera defaults to true. On a first run, the following two assignments set
            // false on fields that are already false, so inactive camera stays the only selection.
            // With saved values, whichever of the three was stored as true ends up selected.
            this.IsVisualAssessmentInactiveCamera = Preferences.ContainsKey("VisualAssessmentInactiveCamera") ? Preferences.Get("VisualAssessmentInactiveCamera", "").ToUpper() == "TRUE" : true;
            if (Preferences.ContainsKey("AudioEnabledSamplesOfPlotAreCompleted"))
                this.IsAudioEnabledSamplesOfPlotAreCompleted = Preferences.Get("AudioEnabledSamplesOfPlotAreCompleted", "").ToUpper() == "TRUE";
            else this.IsAudioEnabledSamplesOfPlotAreCompleted = false;

            if (Preferences.ContainsKey("VisualAssessmentCamera"))
                this.IsVisualAssessmentCamera = Preferences.Get("VisualAssessmentCamera", "").ToUpper() == "TRUE";
            else this.IsVisualAssessmentCamera = false;

            if (Preferences.ContainsKey("VisualAssessmentBeforeCamera"))
                this.IsVisualAssessmentBeforeCamera = Preferences.Get("VisualAssessmentBeforeCamera", "").ToUpper() == "TRUE";
            else this.IsVisualAssessmentBeforeCamera = false;


            // Both properties are assigned explicitly because the backing fields both start false.
            // Setting just one of them to false would be a no-op and would leave the pair
            // unsynced.
            if (Preferences.ContainsKey("KeyNumeric"))
            {
                if (Preferences.Get("KeyNumeric", "").ToUpper() == "TRUE")
                {
                    this.IsKeyNumeric = true;
                    this.IsKeyDefault = false;
                }
                else
                {
                    this.IsKeyNumeric = false;
                    this.IsKeyDefault = true;
                }
            }
            else
            {
                // With nothing saved, numeric input is the default.
                this.IsKeyNumeric = true;
                this.IsKeyDefault = false;
            }

            // Notifications are on unless a saved value says otherwise.
            if (Preferences.ContainsKey("NotificationsAssessment"))
                this.IsNotificationsAssessment = Preferences.Get("NotificationsAssessment", "").ToUpper() == "TRUE";
            else this.IsNotificationsAssessment = true;

            if (Preferences.ContainsKey("PicuturesTutorial"))
                this.IsPicuturesTutorial = Preferences.Get("PicuturesTutorial", "").ToUpper() == "TRUE";
            else this.IsPicuturesTutorial = true;

            // Previous-assessment values are off unless they were saved as true.
            if (Preferences.ContainsKey("PreviusAssessment"))
                this.IsPreviusAssessment = Preferences.Get("PreviusAssessment", "").ToUpper() == "TRUE";
            else this.IsPreviusAssessment = false;
        }


    }
}
