/*
 * Backs a settings page. Init loads the stored app settings through the settings service into
 * bindable boolean properties, the page edits them, and the accept command copies them into a new
 * settings model, saves it and pops the page. Two sets of booleans act as radio groups: camera
 * evaluation timing with three options, and data-entry order with six. Once any option in a group
 * is on, their setters keep exactly one on, and each group maps to a single enum value on load and
 * save. Six expander flags work as an accordion. IsBusy, raised during Init and Accept, stops the
 * order setters from opening illustration popups.
 */
using System;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Models.AppSettings;
using MiroLix.Models.Enum;
using MiroLix.Views.Settings;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Mopups.Services;
using static System.Console;

namespace MiroLix.ViewModels.Settings;

public class AppSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// Source and sink of the stored settings. Init reads through GetAppSettings and Accept writes
    /// through SaveAppSettings; no other member touches it.
    /// </summary>
    private readonly IAppSettingsService _appSettingsService;
    /// <summary>
    /// Used only by GetIfCanActivateBargeIn, to check headsets and to speak a prompt when barge-in
    /// cannot be enabled.
    /// </summary>
    private readonly ISpeechRecognitionManager _speechRecognitionManager;
    /// <summary>
    /// Accordion state for the six sections. Init and each expander command leave exactly one of
    /// these true.
    /// </summary>
    private bool _isExpandedGeneralSettings;
    private bool _isExpandedNotificationsSettings;
    private bool _isExpandedCameraSettings;
    private bool _isExpandedSampleSettings;
    private bool _isExpandedKeyboardSettings;
    private bool _isExpandedSpeechSettings;
    /// <summary>
    /// Backing fields for the editable settings. They live only in this view model until
    /// AcceptCommandExecute copies them into a new model and saves it, so nothing edited here is
    /// stored unless Accept runs.
    /// </summary>
    private bool _uploadImagesOnlyWithWifi;
    private bool _deleteImagesAndVideosAfterUploading;
    private bool _offlineModeIsEnabled;
    private bool _showNotificationsAboutStatusOfTrialsAndAssessments;
    private bool _cameraShutterSoundIsEnabled;
    private bool _cameraVisualizeHowToTakePicturesTutorial;
    private bool _cameraAudioSignalAllPlotSamplesAreCompleted;
    /// <summary>
    /// Radio group of three. The setters of CameraEnterEvaluationsNever, Before and After let at
    /// most one be true, and once one is true they keep one true.
    /// </summary>
    private bool _cameraEnterEvaluationsNever;
    private bool _cameraEnterEvaluationsBefore;
    private bool _cameraEnterEvaluationsAfter;
    private bool _automaticControlSamplesPerPlot;
    private bool _showEvaluationsOfPreviousAssessment;
    /// <summary>
    /// Radio group of six for the data-entry order, with the same one-true rule. The four
    /// block-based options also show an illustration when they are newly chosen.
    /// </summary>
    private bool _orderDataEntryGrowingPlotNumber;
    private bool _orderDataEntryGrowingTreatmentNumber;
    private bool _orderDataEntryAcrossBlocks;
    private bool _orderDataEntryWithinBlocks;
    private bool _orderDataEntrySerpentineAcrossBlocks;
    private bool _orderDataEntrySerpentineWithinBlocks;
    private bool _keyboardOrientationEnterKeyIsVertical;
    private bool _speechAutomaticProgress;
    private bool _speechEchoCommandsOn;
    private bool _speechEchoValuesOn;
    private bool _speechPositionOn;
    private bool _speechBargeInEnabled;
    private bool _speechIsNextCommandVerticalOrientation;
    /// <summary>
    /// Each command is created on the first read of its property and cached here, so the binding
    /// gets the same instance every time.
    /// </summary>
    private Command _expanderGeneralSettingsCommand;
    private Command _expanderNotificationsSettingsCommand;
    private Command _expanderCameraSettingsCommand;
    private Command _expanderSampleSettingsCommand;
    private Command _expanderKeyboardSettingsCommand;
    private Command _expanderSpeechSettingsCommand;
    private Command _acceptCommand;
    private Command _cancelCommand;
    private Command _goBackCommand;
        
        

    /// <summary>
    /// Only stores the dependencies and loads nothing. Every setting reads false until Init has
    /// run.
    /// </summary>
    public AppSettingsViewModel(IAppSettingsService appSettingsService,
        ISpeechRecognitionManager speechRecognitionManager)
    {
        _appSettingsService = appSettingsService;
        _speechRecognitionManager = speechRecognitionManager;
    }
        
        
    /// <summary>
    /// The expander setters notify even when the value is unchanged. Nothing else depends on their
    /// values besides the bound view.
    /// </summary>
    public bool IsExpandedGeneralSettings
    {
        get => _isExpandedGeneralSettings;
        set
        {
            _isExpandedGeneralSettings = value;
            OnPropertyChanged(nameof(IsExpandedGeneralSettings));
        }
    }
        
    public bool IsExpandedNotificationsSettings
    {
        get => _isExpandedNotificationsSettings;
        set
        {
            _isExpandedNotificationsSettings = value;
            OnPropertyChanged(nameof(IsExpandedNotificationsSettings));
        }
    }
        
    public bool IsExpandedCameraSettings
    {
        get => _isExpandedCameraSettings;
        set
        {
            _isExpandedCameraSettings = value;
            OnPropertyChanged(nameof(IsExpandedCameraSettings));
        }
    }
        
    public bool IsExpandedSampleSettings
    {
        get => _isExpandedSampleSettings;
        set
        {
            _isExpandedSampleSettings = value;
            OnPropertyChanged(nameof(IsExpandedSampleSettings));
        }
    }
        
    public bool IsExpandedKeyboardSettings
    {
        get => _isExpandedKeyboardSettings;
        set
        {
            _isExpandedKeyboardSettings = value;
            OnPropertyChanged(nameof(IsExpandedKeyboardSettings));
        }
    }
        
    public bool IsExpandedSpeechSettings
    {
        get => _isExpandedSpeechSettings;
        set
        {
            _isExpandedSpeechSettings = value;
            OnPropertyChanged(nameof(IsExpandedSpeechSettings));
        }
    }
        
        
    /** General settings **/
        
    public bool UploadImagesOnlyWithWifi
    {
        // Plain settings properties like this one store and notify without validation. Accept
        // reads them back into the saved model.
        get => _uploadImagesOnlyWithWifi;
        set
        {
            _uploadImagesOnlyWithWifi = value;
            OnPropertyChanged(nameof(UploadImagesOnlyWithWifi));
        }
    }
        
    public bool DeleteImagesAndVideosAfterUploading
    {
        get => _deleteImagesAndVideosAfterUploading;
        set
        {
            _deleteImagesAndVideosAfterUploading = value;
            OnPropertyChanged(nameof(DeleteImagesAndVideosAfterUploading));
        }
    }
        
    public bool OfflineModeIsEnabled
    {
        get => _offlineModeIsEnabled;
        set
        {
            _offlineModeIsEnabled = value;
            OnPropertyChanged(nameof(OfflineModeIsEnabled));
        }
    }
        
        
    /** Notifications settings **/
        
    public bool ShowNotificationsAboutStatusOfTrialsAndAssessments
    {
        get => _showNotificationsAboutStatusOfTrialsAndAssessments;
        set
        {
            _showNotificationsAboutStatusOfTrialsAndAssessments = value;
            OnPropertyChanged(nameof(ShowNotificationsAboutStatusOfTrialsAndAssessments));
        }
    }
        
        
    /** Camera settings **/
        
    public bool CameraShutterSoundIsEnabled
    {
        get => _cameraShutterSoundIsEnabled;
        set
        {
            _cameraShutterSoundIsEnabled = value;
            OnPropertyChanged(nameof(CameraShutterSoundIsEnabled));
        }
    }
        
    public bool CameraVisualizeHowToTakePicturesTutorial
    {
        get => _cameraVisualizeHowToTakePicturesTutorial;
        set
        {
            _cameraVisualizeHowToTakePicturesTutorial = value;
            OnPropertyChanged(nameof(CameraVisualizeHowToTakePicturesTutorial));
        }
    }
        
    public bool CameraAudioSignalAllPlotSamplesAreCompleted
    {
        get => _cameraAudioSignalAllPlotSamplesAreCompleted;
        set
        {
            _cameraAudioSignalAllPlotSamplesAreCompleted = value;
            OnPropertyChanged(nameof(CameraAudioSignalAllPlotSamplesAreCompleted));
        }
    }
        
    public bool CameraEnterEvaluationsNever
    {
        get => _cameraEnterEvaluationsNever;
        set
        {
            // Turning this option on stores true, then clears the other two through their setters.
            // Each of those setters sees this field already true, so its own false is accepted.
            // Turning this option off is accepted only when another option is on, so unticking
            // cannot empty the group. For example, with Never true and the others false, setting
            // Never to false leaves it true.
            if(value)
            {
                _cameraEnterEvaluationsNever = value;
                CameraEnterEvaluationsBefore = false;
                CameraEnterEvaluationsAfter = false;
            }
            else if(CameraEnterEvaluationsBefore || CameraEnterEvaluationsAfter)
            {
                _cameraEnterEvaluationsNever = value;
            }
                
            // Raised even when the new value was refused. A bound control that was toggled off
            // then re-reads the stored true and shows it on again.
            OnPropertyChanged(nameof(CameraEnterEvaluationsNever));
        }
    }
        
    public bool CameraEnterEvaluationsBefore
    {
        get => _cameraEnterEvaluationsBefore;
        set
        {
            // Same rule as CameraEnterEvaluationsNever. Choosing Before clears Never and After,
            // and unticking Before is refused while it is the only one on.
            if(value)
            {
                _cameraEnterEvaluationsBefore = value;
                CameraEnterEvaluationsNever = false;
                CameraEnterEvaluationsAfter = false;
            }
            else if(CameraEnterEvaluationsNever || CameraEnterEvaluationsAfter)
            {
                _cameraEnterEvaluationsBefore = value;
            }
                
            OnPropertyChanged(nameof(CameraEnterEvaluationsBefore));
        }
    }
        
    public bool CameraEnterEvaluationsAfter
    {
        get => _cameraEnterEvaluationsAfter;
        set
        {
            // Same rule again for After. The three setters together are what Accept relies on when
            // it picks the first true option.
            if(value)
            {
                _cameraEnterEvaluationsAfter = value;
                CameraEnterEvaluationsNever = false;
                CameraEnterEvaluationsBefore = false;
            }
            else if(CameraEnterEvaluationsNever || CameraEnterEvaluationsBefore)
            {
                _cameraEnterEvaluationsAfter = value;
            }
            
                
            OnPropertyChanged(nameof(CameraEnterEvaluationsAfter));
        }
    }
        
        
    /** Samples settings **/
        
    public bool AutomaticControlSamplesPerPlot
    {
        get => _automaticControlSamplesPerPlot;
        set
        {
            _automaticControlSamplesPerPlot = value;
            OnPropertyChanged(nameof(AutomaticControlSamplesPerPlot));
        }
    }
        
    public bool ShowEvaluationsOfPreviousAssessment
    {
        get => _showEvaluationsOfPreviousAssessment;
        set
        {
            _showEvaluationsOfPreviousAssessment = value;
            OnPropertyChanged(nameof(ShowEvaluationsOfPreviousAssessment));
        }
    }
        
    public bool OrderDataEntryGrowingPlotNumber
    {
        get => _orderDataEntryGrowingPlotNumber;
        set
        {
            // This option has no check on its current value, so setting true again repeats the
            // clearing of all five siblings and the notification. No illustration is shown for it.
            if(value)
            {
                _orderDataEntryGrowingPlotNumber = value;
                OrderDataEntryGrowingTreatmentNumber = false;
                OrderDataEntryAcrossBlocks = false;
                OrderDataEntryWithinBlocks = false;
                OrderDataEntrySerpentineAcrossBlocks = false;
                OrderDataEntrySerpentineWithinBlocks = false;
            }
            else if(OrderDataEntryGrowingTreatmentNumber || OrderDataEntryAcrossBlocks ||
                    OrderDataEntryWithinBlocks || OrderDataEntrySerpentineAcrossBlocks ||
                    OrderDataEntrySerpentineWithinBlocks)
            {
                _orderDataEntryGrowingPlotNumber = value;
            }
            
            OnPropertyChanged(nameof(OrderDataEntryGrowingPlotNumber));
        }
    }
        
    public bool OrderDataEntryGrowingTreatmentNumber
    {
        get => _orderDataEntryGrowingTreatmentNumber;
        set
        {
            // Same structure as OrderDataEntryGrowingPlotNumber, without an illustration. Each
            // sibling cleared below accepts its false because this field is already true.
            if(value)
            {
                _orderDataEntryGrowingTreatmentNumber = value;
                OrderDataEntryGrowingPlotNumber = false;
                OrderDataEntryAcrossBlocks = false;
                OrderDataEntryWithinBlocks = false;
                OrderDataEntrySerpentineAcrossBlocks = false;
                OrderDataEntrySerpentineWithinBlocks = false;
            }
            else if(OrderDataEntryGrowingPlotNumber || OrderDataEntryAcrossBlocks ||
                    OrderDataEntryWithinBlocks || OrderDataEntrySerpentineAcrossBlocks ||
                    OrderDataEntrySerpentineWithinBlocks)
            {
                _orderDataEntryGrowingTreatmentNumber = value;
            }
            
            OnPropertyChanged(nameof(OrderDataEntryGrowingTreatmentNumber));
        }
    }
        
    public bool OrderDataEntryAcrossBlocks
    {
        get => _orderDataEntryAcrossBlocks;
        set
        {
            // Guarded by the current value. Reselecting an order that is already on skips the
            // clearing and the popup, and the else branch then finds no sibling on and leaves the
            // field true.
            if(value && !_orderDataEntryAcrossBlocks)
            {
                _orderDataEntryAcrossBlocks = value;
                OrderDataEntryGrowingPlotNumber = false;
                OrderDataEntryGrowingTreatmentNumber = false;
                OrderDataEntryWithinBlocks = false;
                OrderDataEntrySerpentineAcrossBlocks = false;
                OrderDataEntrySerpentineWithinBlocks = false;
                
                // Shows an illustration of the chosen order. The siblings are cleared first, and
                // their false path never shows an image. ShowAlertWithImage skips the popup while
                // IsBusy, and an order already chosen (a bound switch echoing the saved value back
                // when the page binds after Init has finished) skips the branch, so applying saved
                // settings shows nothing.
                ShowAlertWithImage("accrossblocks.jpg");
            }
            else if(OrderDataEntryGrowingPlotNumber || OrderDataEntryGrowingTreatmentNumber ||
                    OrderDataEntryWithinBlocks || OrderDataEntrySerpentineAcrossBlocks ||
                    OrderDataEntrySerpentineWithinBlocks)
            {
                _orderDataEntryAcrossBlocks = value;
            }
            
            OnPropertyChanged(nameof(OrderDataEntryAcrossBlocks));
        }
    }
        
    public bool OrderDataEntryWithinBlocks
    {
        get => _orderDataEntryWithinBlocks;
        set
        {
            // Same pattern as OrderDataEntryAcrossBlocks: clear the five siblings, then show this
            // order's own illustration, only when the option was off before.
            if(value && !_orderDataEntryWithinBlocks)
            {
                _orderDataEntryWithinBlocks = value;
                OrderDataEntryGrowingPlotNumber = false;
                OrderDataEntryGrowingTreatmentNumber = false;
                OrderDataEntryAcrossBlocks = false;
                OrderDataEntrySerpentineAcrossBlocks = false;
                OrderDataEntrySerpentineWithinBlocks = false;
                
                ShowAlertWithImage("withinblocks.jpg");
            }
            else if(OrderDataEntryGrowingPlotNumber || OrderDataEntryGrowingTreatmentNumber ||
                    OrderDataEntryAcrossBlocks || OrderDataEntrySerpentineAcrossBlocks ||
                    OrderDataEntrySerpentineWithinBlocks)
            {
                _orderDataEntryWithinBlocks = value;
            }
            
            OnPropertyChanged(nameof(OrderDataEntryWithinBlocks));
        }
    }
        
    public bool OrderDataEntrySerpentineAcrossBlocks
    {
        get => _orderDataEntrySerpentineAcrossBlocks;
        set
        {
            // Same pattern as OrderDataEntryAcrossBlocks with its own image. Refusing a false when
            // no sibling is on keeps the group non-empty.
            if(value && !_orderDataEntrySerpentineAcrossBlocks)
            {
                _orderDataEntrySerpentineAcrossBlocks = value;
                OrderDataEntryGrowingPlotNumber = false;
                OrderDataEntryGrowingTreatmentNumber = false;
                OrderDataEntryAcrossBlocks = false;
                OrderDataEntryWithinBlocks = false;
                OrderDataEntrySerpentineWithinBlocks = false;
                
                ShowAlertWithImage("sepertentineacross.jpg");
            }
            else if(OrderDataEntryGrowingPlotNumber || OrderDataEntryGrowingTreatmentNumber ||
                    OrderDataEntryAcrossBlocks || OrderDataEntryWithinBlocks ||
                    OrderDataEntrySerpentineWithinBlocks)
            {
                _orderDataEntrySerpentineAcrossBlocks = value;
            }
            
            OnPropertyChanged(nameof(OrderDataEntrySerpentineAcrossBlocks));
        }
    }
        
    public bool OrderDataEntrySerpentineWithinBlocks
    {
        get => _orderDataEntrySerpentineWithinBlocks;
        set
        {
            // Last option of the group, following the OrderDataEntryAcrossBlocks pattern. Setting
            // it true clears all five others through their setters.
            if(value && !_orderDataEntrySerpentineWithinBlocks)
            {
                _orderDataEntrySerpentineWithinBlocks = value;
                OrderDataEntryGrowingPlotNumber = false;
                OrderDataEntryGrowingTreatmentNumber = false;
                OrderDataEntryAcrossBlocks = false;
                OrderDataEntryWithinBlocks = false;
                OrderDataEntrySerpentineAcrossBlocks = false;
                
                ShowAlertWithImage("sepertineblocks.jpg");
            }
            else if(OrderDataEntryGrowingPlotNumber || OrderDataEntryGrowingTreatmentNumber ||
                    OrderDataEntryAcrossBlocks || OrderDataEntryWithinBlocks ||
                    OrderDataEntrySerpentineAcrossBlocks)
            {
                _orderDataEntrySerpentineWithinBlocks = value;
            }
        
            OnPropertyChanged(nameof(OrderDataEntrySerpentineWithinBlocks));
        }
    }
        
        
    /** Keyboard settings **/
        
    public bool KeyboardOrientationEnterKeyIsVertical
    {
        get => _keyboardOrientationEnterKeyIsVertical;
        set
        {
            // Copied straight into the saved model by Accept, with no coupling to the speech
            // orientation setting below.
            _keyboardOrientationEnterKeyIsVertical = value;
            OnPropertyChanged(nameof(KeyboardOrientationEnterKeyIsVertical));
        }
    }
        
        
    /** Speech settings **/
        
    public bool SpeechAutomaticProgress
    {
        get => _speechAutomaticProgress;
        set
        {
            _speechAutomaticProgress = value;
            OnPropertyChanged(nameof(SpeechAutomaticProgress));
        }
    }
        
    public bool SpeechEchoCommandsOn
    {
        get => _speechEchoCommandsOn;
        set
        {
            _speechEchoCommandsOn = value;
            OnPropertyChanged(nameof(SpeechEchoCommandsOn));
        }
    }
        
    public bool SpeechEchoValuesOn
    {
        get => _speechEchoValuesOn;
        set
        {
            _speechEchoValuesOn = value;
            OnPropertyChanged(nameof(SpeechEchoValuesOn));
        }
    }
        
    public bool SpeechPositionOn
    {
        get => _speechPositionOn;
        set
        {
            _speechPositionOn = value;
            OnPropertyChanged(nameof(SpeechPositionOn));
        }
    }
        
    public bool SpeechBargeInEnabled
    {
        get => _speechBargeInEnabled;
        set
        {
            // Enabling goes through GetIfCanActivateBargeIn, and the field becomes true only when
            // that call returns true; otherwise it keeps its previous value. Disabling is always
            // accepted.
            if(value)
            {
                bool isSuccesfulActivateHeadsetsCanBargeIn = GetIfCanActivateBargeIn();
                if(isSuccesfulActivateHeadsetsCanBargeIn)
                    _speechBargeInEnabled = value;
            }
            else
                _speechBargeInEnabled = value;
                
            // Raised on refusal too, so a bound switch that was turned on flips back to the stored
            // value.
            OnPropertyChanged(nameof(SpeechBargeInEnabled));
        }
    }
        
    public bool SpeechIsNextCommandVerticalOrientation
    {
        get => _speechIsNextCommandVerticalOrientation;
        set
        {
            _speechIsNextCommandVerticalOrientation = value;
            OnPropertyChanged(nameof(SpeechIsNextCommandVerticalOrientation));
        }
    }
        
        
    public System.Windows.Input.ICommand ExpanderGeneralSettingsCommand
    {
        get
        {
            // Same lazy pattern for all nine commands. The handler methods are private and reached
            // only through these commands.
            return _expanderGeneralSettingsCommand ??= new Command(ExpanderGeneralSettingsCommandExecute);
        }
    }
        
    public System.Windows.Input.ICommand ExpanderNotificationsSettingsCommand
    {
        get
        {
            return _expanderNotificationsSettingsCommand ??= new Command(ExpanderNotificationsSettingsCommandExecute);
        }
    }
        
    public System.Windows.Input.ICommand ExpanderCameraSettingsCommand
    {
        get
        {
            return _expanderCameraSettingsCommand ??= new Command(ExpanderCameraSettingsCommandExecute);
        }
    }
        
    public System.Windows.Input.ICommand ExpanderSampleSettingsCommand
    {
        get
        {
            return _expanderSampleSettingsCommand ??= new Command(ExpanderSampleSettingsCommandExecute);
        }
    }
        
    public System.Windows.Input.ICommand ExpanderKeyboardSettingsCommand
    {
        get
        {
            return _expanderKeyboardSettingsCommand ??= new Command(ExpanderKeyboardSettingsCommandExecute);
        }
    }
        
    public System.Windows.Input.ICommand ExpanderSpeechSettingsCommand
    {
        get
        {
            return _expanderSpeechSettingsCommand ??= new Command(ExpanderSpeechSettingsCommandExecute);
        }
    }
        
    /// <summary>
    /// Bound to the save action. See AcceptCommandExecute for the order of save, refresh, sync and
    /// navigation.
    /// </summary>
    public System.Windows.Input.ICommand AcceptCommand
    {
        get
        {
            return _acceptCommand ??= new Command(AcceptCommandExecute);
        }
    }
        
    /// <summary>
    /// Leaves the page without saving. See CancelCommandExecute.
    /// </summary>
    public System.Windows.Input.ICommand CancelCommand
    {
        get
        {
            return _cancelCommand ??= new Command(CancelCommandExecute);
        }
    }
        
    public System.Windows.Input.ICommand GoBackCommand
    {
        get
        {
            return _goBackCommand ??= new Command(GoBackCommandExecute);
        }
    }
        
        
    /// <summary>
    /// Declared async void, so callers cannot await it; properties after the settings read are
    /// filled in once the awaited call completes. Exceptions are caught here and only reported to
    /// crash tracking, never shown to the user.
    /// </summary>
    public override async void Init()
    {
        try
        {
            // Set first so the order setters below see IsBusy and open no illustration popup while
            // the saved choice is applied.
            IsBusy = true;
                
            // Every load reopens the general section and collapses all the others, whatever was
            // open before.
            IsExpandedGeneralSettings = true;
            IsExpandedNotificationsSettings = false;
            IsExpandedCameraSettings = false;
            IsExpandedSampleSettings = false;
            IsExpandedKeyboardSettings = false;
            IsExpandedSpeechSettings = false;

            // If this read throws, the catch leaves every settings property as it was before this
            // call, and finally still clears IsBusy.
            var settings = await _appSettingsService.GetAppSettings();
                
            UploadImagesOnlyWithWifi = settings.UploadImagesOnlyWithWifi;
            DeleteImagesAndVideosAfterUploading = settings.DeleteImagesAndVideosAfterUploading;
            OfflineModeIsEnabled = settings.OfflineModeIsEnabled;

            ShowNotificationsAboutStatusOfTrialsAndAssessments = settings.ShowNotificationsAboutStatusOfTrialsAndAssessments;
            
            CameraShutterSoundIsEnabled = settings.CameraShutterSoundIsEnabled;
            CameraVisualizeHowToTakePicturesTutorial = settings.CameraVisualizeHowToTakePicturesTutorial;
            CameraAudioSignalAllPlotSamplesAreCompleted = settings.CameraAudioSignalAllPlotSamplesAreCompleted;
            
            // Only the matching option is set true; its setter clears the other two. An enum value
            // with no case leaves the group unchanged, which on a first load means all three stay
            // false.
            switch (settings.CameraEnterEvaluationsType)
            {
                case CameraEnterEvaluationsEnum.Never:
                    CameraEnterEvaluationsNever = true;
                    break;
                case CameraEnterEvaluationsEnum.BeforeTakingPictures:
                    CameraEnterEvaluationsBefore = true;
                    break;
                    
                case CameraEnterEvaluationsEnum.AfterTakingPictures:
                    CameraEnterEvaluationsAfter = true;
                    break;
            }

            AutomaticControlSamplesPerPlot = settings.AutomaticControlSamplesPerPlot;
            ShowEvaluationsOfPreviousAssessment = settings.ShowEvaluationsOfPreviousAssessment;

            // Same approach for the six orders. Loading AcrossBlocks, for instance, sets that
            // field, clears the rest and skips the popup because IsBusy is still true.
            switch (settings.OrderDataEntry)
            {
                case OrderDataEntryEnum.GrowingPlotNumber:
                    OrderDataEntryGrowingPlotNumber = true;
                    break;
                case OrderDataEntryEnum.GrowingTreatmentNumber:
                    OrderDataEntryGrowingTreatmentNumber = true;
                    break;
                case OrderDataEntryEnum.AcrossBlocks:
                    OrderDataEntryAcrossBlocks = true;
                    break;
                case OrderDataEntryEnum.WithinBlocks:
                    OrderDataEntryWithinBlocks = true;
                    break;
                case OrderDataEntryEnum.SerpentineAcrossBlocks:
                    OrderDataEntrySerpentineAcrossBlocks = true;
                    break;
                case OrderDataEntryEnum.SerpentineWithinBlocks:
                    OrderDataEntrySerpentineWithinBlocks = true;
                    break;
            }

            KeyboardOrientationEnterKeyIsVertical = settings.KeyboardOrientationEnterKeyIsVertical;

            SpeechAutomaticProgress = settings.SpeechSettings.AutomaticProgress;
            SpeechEchoCommandsOn = settings.SpeechSettings.EchoCommandsOn;
            SpeechEchoValuesOn = settings.SpeechSettings.EchoValuesOn;
            SpeechPositionOn = settings.SpeechSettings.PositionOn;
            // This goes through the guarded setter. A saved true is applied only if headsets are
            // connected right now; otherwise the spoken prompt plays and the property keeps its
            // previous value.
            SpeechBargeInEnabled = settings.SpeechSettings.BargeInEnabled;
            SpeechIsNextCommandVerticalOrientation = settings.SpeechSettings.IsNextCommandVerticalOrientation;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
        finally
        {
            IsBusy = false;
        }
    }
        
    /// <summary>
    /// Builds an OrderDataImageView, passes the image name through NewImag, and pushes it as a
    /// popup via MopupService. The task from PushAsync is not awaited, so the calling setter does
    /// not wait for it.
    /// </summary>
    private void ShowAlertWithImage(string imag)
    {
        if(!IsBusy)
        {
            OrderDataImageView orderDataImageView = new OrderDataImageView();
            orderDataImageView.NewImag(imag);
            MopupService.Instance.PushAsync(orderDataImageView);
        }
     
    }
        
    /// <summary>
    /// Each of the six expander handlers sets its own flag true and the other five false. Tapping a
    /// section that is already open leaves it open rather than collapsing it.
    /// </summary>
    private void ExpanderGeneralSettingsCommandExecute()
    {
        try
        {
            IsExpandedGeneralSettings = true;
            IsExpandedNotificationsSettings = false;
            IsExpandedCameraSettings = false;
            IsExpandedSampleSettings = false;
            IsExpandedKeyboardSettings = false;
            IsExpandedSpeechSettings = false;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    private void ExpanderNotificationsSettingsCommandExecute()
    {
        try
        {
            IsExpandedGeneralSettings = false;
            IsExpandedNotificationsSettings = true;
            IsExpandedCameraSettings = false;
            IsExpandedSampleSettings = false;
            IsExpandedKeyboardSettings = false;
            IsExpandedSpeechSettings = false;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    /// <summary>
    /// Same accordion pattern; the try block can only fail through a property-changed handler, and
    /// such a failure is only tracked.
    /// </summary>
    private void ExpanderCameraSettingsCommandExecute()
    {
        try
        {
            IsExpandedGeneralSettings = false;
            IsExpandedNotificationsSettings = false;
            IsExpandedCameraSettings = true;
            IsExpandedSampleSettings = false;
            IsExpandedKeyboardSettings = false;
            IsExpandedSpeechSettings = false;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    private void ExpanderSampleSettingsCommandExecute()
    {
        try
        {
            IsExpandedGeneralSettings = false;
            IsExpandedNotificationsSettings = false;
            IsExpandedCameraSettings = false;
            IsExpandedSampleSettings = true;
            IsExpandedKeyboardSettings = false;
            IsExpandedSpeechSettings = false;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    private void ExpanderKeyboardSettingsCommandExecute()
    {
        try
        {
            IsExpandedGeneralSettings = false;
            IsExpandedNotificationsSettings = false;
            IsExpandedCameraSettings = false;
            IsExpandedSampleSettings = false;
            IsExpandedKeyboardSettings = true;
            IsExpandedSpeechSettings = false;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    /// <summary>
    /// Opens the speech section and closes the other five, like the other expander handlers.
    /// </summary>
    private void ExpanderSpeechSettingsCommandExecute()
    {
        try
        {
            IsExpandedGeneralSettings = false;
            IsExpandedNotificationsSettings = false;
            IsExpandedCameraSettings = false;
            IsExpandedSampleSettings = false;
            IsExpandedKeyboardSettings = false;
            IsExpandedSpeechSettings = true;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    /// <summary>
    /// Returns the headset check from the speech manager. When no headsets are reported, it first
    /// speaks a prompt through SpeechText and then returns false.
    /// </summary>
    private bool GetIfCanActivateBargeIn()
    {
        bool isSuccesfulActivateBargeIn = false;
            
        try
        {
            var isHeadsetsConnected = _speechRecognitionManager.GetIfHeadsetsAreConnected();
            if(!isHeadsetsConnected)
                _speechRecognitionManager.SpeechText("Can't enable barge in, please, connect headsets", false);

            isSuccesfulActivateBargeIn = isHeadsetsConnected;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
            WriteLine(e);
        }

        return isSuccesfulActivateBargeIn;
    }
        
    /// <summary>
    /// Declared async void and bound to the accept command. It builds a fresh model from the
    /// current properties, saves it, refreshes the open assessment, syncs when not offline and then
    /// pops the page.
    /// </summary>
    private async void AcceptCommandExecute()
    {
        try
        {
            IsBusy = true;
            
            // A new model is filled rather than the loaded one being edited. Only the values
            // assigned below come from this page; anything else is whatever the new model starts
            // with.
            AppSettingsDataModel settings = new AppSettingsDataModel();

            settings.UploadImagesOnlyWithWifi = UploadImagesOnlyWithWifi;
            settings.DeleteImagesAndVideosAfterUploading = DeleteImagesAndVideosAfterUploading;
            settings.OfflineModeIsEnabled = OfflineModeIsEnabled;
            
            settings.ShowNotificationsAboutStatusOfTrialsAndAssessments =
                ShowNotificationsAboutStatusOfTrialsAndAssessments;

            settings.CameraShutterSoundIsEnabled = CameraShutterSoundIsEnabled;
            settings.CameraVisualizeHowToTakePicturesTutorial = CameraVisualizeHowToTakePicturesTutorial;
            settings.CameraAudioSignalAllPlotSamplesAreCompleted = CameraAudioSignalAllPlotSamplesAreCompleted;
            
            // The first true option wins. Because the setters keep one option true, the chain
            // matters only when none is true, and then CameraEnterEvaluationsType keeps the new
            // model's starting value.
            if (CameraEnterEvaluationsNever)
            {
                settings.CameraEnterEvaluationsType = CameraEnterEvaluationsEnum.Never;
            }
            else if (CameraEnterEvaluationsBefore)
            {
                settings.CameraEnterEvaluationsType = CameraEnterEvaluationsEnum.BeforeTakingPictures;
            }
            else if (CameraEnterEvaluationsAfter)
            {
                settings.CameraEnterEvaluationsType = CameraEnterEvaluationsEnum.AfterTakingPictures;
            }

            settings.AutomaticControlSamplesPerPlot = AutomaticControlSamplesPerPlot;
            settings.ShowEvaluationsOfPreviousAssessment = ShowEvaluationsOfPreviousAssessment;
            
            // Same first-true mapping for the six orders. If all are false, for example after a
            // load with an unmatched enum value, OrderDataEntry is not assigned.
            if (OrderDataEntryGrowingPlotNumber)
            {
                settings.OrderDataEntry = OrderDataEntryEnum.GrowingPlotNumber;
            }
            else if (OrderDataEntryGrowingTreatmentNumber)
            {
                settings.OrderDataEntry = OrderDataEntryEnum.GrowingTreatmentNumber;
            }
            else if (OrderDataEntryAcrossBlocks)
            {
                settings.OrderDataEntry = OrderDataEntryEnum.AcrossBlocks;
            }
            else if (OrderDataEntryWithinBlocks)
            {
                settings.OrderDataEntry = OrderDataEntryEnum.WithinBlocks;
            }
            else if (OrderDataEntrySerpentineAcrossBlocks)
            {
                settings.OrderDataEntry = OrderDataEntryEnum.SerpentineAcrossBlocks;
            }
            else if (OrderDataEntrySerpentineWithinBlocks)
            {
                settings.OrderDataEntry = OrderDataEntryEnum.SerpentineWithinBlocks;
            }

            settings.KeyboardOrientationEnterKeyIsVertical = KeyboardOrientationEnterKeyIsVertical;

            // Speech values go into the nested SpeechSettings object of the new model, mirroring
            // where Init reads them from.
            settings.SpeechSettings.AutomaticProgress = SpeechAutomaticProgress;
            settings.SpeechSettings.EchoCommandsOn = SpeechEchoCommandsOn;
            settings.SpeechSettings.EchoValuesOn = SpeechEchoValuesOn;
            settings.SpeechSettings.PositionOn = SpeechPositionOn;
            settings.SpeechSettings.BargeInEnabled = SpeechBargeInEnabled;
            settings.SpeechSettings.IsNextCommandVerticalOrientation = SpeechIsNextCommandVerticalOrientation;

            // Awaited before anything else. If the save throws, execution jumps to the catch and
            // nothing below runs: no refresh, no sync, and the page stays open.
            await _appSettingsService.SaveAppSettings(settings);
            
            // TryRefreshVisualData is async void and not awaited. Accept carries on once that
            // method reaches its first await, and its errors are handled inside it rather than
            // here.
            TryRefreshVisualData(settings);
            
            // With offline mode off, MainViewModel's UpdateChagesOffline is awaited. An exception
            // there reaches the catch after the settings are already saved, so the error alert
            // appears even though the save went through.
            if (!settings.OfflineModeIsEnabled)
                await MainViewModel.GetInstance().UpdateChagesOffline();

            // Navigation happens only after a successful save, and after the sync when offline
            // mode is off.
            GoBackCommandExecute();
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
            // Cleared before the alert is awaited, so IsBusy is already false while the alert is
            // shown; finally sets false again afterwards.
            IsBusy = false;
            await Application.Current.MainPage.DisplayAlert("Save settings",
                "Error saving settings", "ACCEPT");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Applies the saved settings to the assessment open in MainViewModel, if any. It reloads the
    /// assessment's settings through UpdateSettingAssessment(true), calls getValuesAssAnt when
    /// previous-assessment evaluations are on, and resets MyPosition. Failures are only tracked.
    /// </summary>
    private async void TryRefreshVisualData(AppSettingsDataModel settings)
    {
        try
        {
            var mainViewModel = MainViewModel.GetInstance();
            if (mainViewModel.EditAssessment == null)
                return; // opened from TrialsPage: no assessment is open
            await mainViewModel.EditAssessment.UpdateSettingAssessment(true);
            if (settings.ShowEvaluationsOfPreviousAssessment)
            {
                // Called only when ShowEvaluationsOfPreviousAssessment was saved as true; turning
                // the setting off does not undo an earlier call here.
                mainViewModel.EditAssessment.getValuesAssAnt();
            }
            // Reset to 0 on every refresh of an open assessment, after the settings reload,
            // whatever the previous position was.
            mainViewModel.EditAssessment.MyPosition = 0;
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    /// <summary>
    /// Only navigates back. Nothing is written to the settings service, so page edits stay unsaved,
    /// and the next Init reloads the stored values over them.
    /// </summary>
    private void CancelCommandExecute()
    {
        try
        {
            GoBackCommandExecute();
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
        
    /// <summary>
    /// Pops the current page from the main page's navigation stack without animation, the false
    /// argument. It is used by Accept and Cancel. As it is async void, callers return before the
    /// pop finishes, and errors are only tracked.
    /// </summary>
    private async void GoBackCommandExecute()
    {
        try
        {
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }
        catch (Exception e)
        {
            Crashes.TrackError(e);
        }
    }
}
