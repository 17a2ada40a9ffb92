/*
 * Holds the speech options (voice volume and speed, barge-in, echo, position, automatic progress,
 * skipping filled cells and next-command orientation) as bindable properties. Each setter stores
 * the value and calls OnPropertyChanged with no equality check, so assigning an unchanged value
 * still notifies.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.Speech.Settings;

public class SpeechSettingsModel : NotifyModel
{
    private int _voiceVolume;
    private int _voiceSpeed;
    private bool _bargeInEnabled;
    private bool _echoOn;
    private bool _echoCommandsOn;
    private bool _positionOn;
    private bool _automaticProgress;
    private bool _skipNotEmptyCells;
    private bool _isNextCommandVerticalOrientation;

    /// <summary>
    /// Accepts any int; this class does no range checking or clamping on volume or speed.
    /// </summary>
    public int VoiceVolume
    {
        get => _voiceVolume;
        set
        {
            _voiceVolume = value;
            OnPropertyChanged(nameof(VoiceVolume));
        }
    }

    public int VoiceSpeed
    {
        get => _voiceSpeed;
        set
        {
            _voiceSpeed = value;
            OnPropertyChanged(nameof(VoiceSpeed));
        }
    }

    public bool BargeInEnabled
    {
        get => _bargeInEnabled;
        set
        {
            _bargeInEnabled = value;
            OnPropertyChanged(nameof(BargeInEnabled));
        }
    }

    /// <summary>
    /// EchoCommandsOn and EchoOn are separate flags, and setting one leaves the other unchanged.
    /// </summary>
    public bool EchoCommandsOn
    {
        get => _echoCommandsOn;
        set
        {
            _echoCommandsOn = value;
            OnPropertyChanged(nameof(EchoCommandsOn));
        }
    }

    public bool EchoOn
    {
        get => _echoOn;
        set
        {
            _echoOn = value;
            OnPropertyChanged(nameof(EchoOn));
        }
    }
    
    /// <summary>
    /// KeyboardSettingsModel has a flag with the same name; nothing in this class keeps the two in
    /// step.
    /// </summary>
    public bool IsNextCommandVerticalOrientation
    {
        get => _isNextCommandVerticalOrientation;
        set
        {
            _isNextCommandVerticalOrientation = value;
            OnPropertyChanged(nameof(IsNextCommandVerticalOrientation));
        }
    }

    public bool PositionOn
    {
        get => _positionOn;
        set
        {
            _positionOn = value;
            OnPropertyChanged(nameof(PositionOn));
        }
    }

    /// <summary>
    /// These two flags are stored on their own; this class does not tie SkipNotEmptyCells to
    /// AutomaticProgress.
    /// </summary>
    public bool AutomaticProgress
    {
        get => _automaticProgress;
        set
        {
            _automaticProgress = value;
            OnPropertyChanged(nameof(AutomaticProgress));
        }
    }

    public bool SkipNotEmptyCells
    {
        get => _skipNotEmptyCells;
        set
        {
            _skipNotEmptyCells = value;
            OnPropertyChanged(nameof(SkipNotEmptyCells));
        }
    }
}
