/*
 * Seven indication switches share one handler. Every toggle marks the remote filter view model as
 * changed, and the handler keeps at least one indication on. The handler reads all seven switch
 * fields, so each must be assigned before any Toggled event fires.
 */
using MiroLix.ViewModels;

namespace MiroLix.Views
{
    public partial class RemoteFilterView
    {
        private Switch SwitchD, SwitchF, SwitchH, SwitchI, SwitchP, SwitchS, SwitchV;

        /// <summary>
        /// A toggled indication marks the filter as changed, so ACCEPT saves it; turning off the
        /// last indication that is on switches it back on, as in PopupFilterTrial.
        /// </summary>
        private void IndicationToggled(Switch toggle, ToggledEventArgs e)
        {
            // The view model may be missing; the rule that keeps one switch on still applies then.
            RemoteFilterViewModel remoteFilter = MainViewModel.GetInstance().RemoteFilter;
            if (remoteFilter != null)
            {
                remoteFilter.ChangeFilter = true;
            }
            // Only turning a switch off can leave all seven off. For example, if only SwitchH is
            // on and it is turned off, every check here is false, so SwitchH is switched back on.
            // Setting IsToggled raises toggledH again with e.Value true, which ends the loop.
            if (!e.Value && !SwitchD.IsToggled && !SwitchF.IsToggled && !SwitchH.IsToggled && !SwitchI.IsToggled && !SwitchP.IsToggled && !SwitchS.IsToggled && !SwitchV.IsToggled)
            {
                toggle.IsToggled = true;
            }
        }

        void toggledD(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchD, e);
        }

        void toggledF(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchF, e);
        }

        void toggledH(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchH, e);
        }

        void toggledI(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchI, e);
        }

        void toggledP(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchP, e);
        }

        void toggledS(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchS, e);
        }

        void toggledV(object sender, ToggledEventArgs e)
        {
            IndicationToggled(SwitchV, e);
        }
    }
}
