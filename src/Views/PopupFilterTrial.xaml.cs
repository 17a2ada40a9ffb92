/*
 * Popup page with seven switches whose handlers keep at least one switch on. Each handler checks
 * whether a change turned a switch off and left all seven off. If so, it turns one fixed switch
 * back on.
 */
using MiroLix.ViewModels;
using Mopups.Pages;

namespace MiroLix.Views;

public partial class PopupFilterTrial : PopupPage
{
	public PopupFilterTrial()
	{
        InitializeComponent();
    }

    /// <summary>
    /// The check finds SwitchD already off because it reads the new state. For example, with only D
    /// on, turning D off makes every test true, so D is switched back on. Any Toggled event from
    /// that reset carries e.Value true, which fails the first test, so the reset cannot repeat.
    /// </summary>
    void toggledD(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && 
            !SwitchI.IsToggled && !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchD.IsToggled = true;
        }
    }

    /// <summary>
    /// Same rule as toggledD, but it restores SwitchF.
    /// </summary>
    void toggledF(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled && 
            !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchF.IsToggled = true;
        }
    }

    void toggledH(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled &&
            !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchH.IsToggled = true;
        }
    }

    void toggledI(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled &&
                !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchI.IsToggled = true;
        }
    }

    void toggledP(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled &&
                !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchP.IsToggled = true;
        }
    }

    void toggledS(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled &&
                !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchS.IsToggled = true;
        }
    }

    /// <summary>
    /// Same rule, restoring SwitchV, the last of the seven switches.
    /// </summary>
    void toggledV(object sender, ToggledEventArgs e)
    {
        if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled &&
                !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
        {
            SwitchV.IsToggled = true;
        }
    }
}
