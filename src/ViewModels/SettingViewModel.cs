/*
 * Loads the settings screen's flags from stored preferences, lets the page bind to them, and
 * writes them back when the user confirms. The Wi-Fi-only and all-networks flags are kept
 * opposite: each setter flips the other, so at most one normally stays true. The save command
 * stores every flag, closes the page and reloads trials. The cancel command only closes the page,
 * so unsaved edits are dropped and the next instance reads the stored values again.
 */
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using System.ComponentModel;
using System.Windows.Input;

namespace MiroLix.ViewModels
{
    public class SettingViewModel : INotifyPropertyChanged
    {
        private bool _isWifiConnection;
        private bool _isAllEnabled;
        private DataService dataService;
        /// <summary>
        /// Stays true while the constructor loads stored values, so the data-usage alert is not
        /// shown for them; it is cleared once both network flags are loaded.
        /// </summary>
        private bool init=true;
        private int _heightList;
        public bool _isCheckedDelete;
        public bool _isOfflineModeEnabled;
        public bool _isCheckedSound;
        private readonly IPreferencesService _preferencesService;

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// A new Command is built on every read; each one calls GoButCommand.
        /// </summary>
        public ICommand ButCommand
        {
            get{ return new Command(GoButCommand);}

        }
        /// <summary>
        /// Four flags are stored through Preferences as bool.ToString() text ("True"/"False"),
        /// which is what the constructor compares against; the offline flag goes through the
        /// preferences service as a real bool.
        /// </summary>
        public async void GoButCommand()
        {
            Preferences.Set("WifiConnection", IsWifiConnection.ToString());
            Preferences.Set("AllEnabled", IsAllEnabled.ToString());
            Preferences.Set("CheckedDelete", IsCheckedDelete.ToString());
            Preferences.Set("CheckedSound", IsCheckedSound.ToString());
            _preferencesService.SetPreferenceBasicType("IsOfflineModeEnabled", IsOfflineModeEnabled);
            // The page is closed without animation before trials are reloaded, so the reload
            // already sees the saved preferences.
            await Application.Current.MainPage.Navigation.PopAsync(false);
            await MainViewModel.GetInstance().Trials.LoadTrials(false);
        }

        public ICommand ButCommandCancel
        {
            get { return new Command(GoButCommandCancel); }

        }
        /// <summary>
        /// Nothing is written, so changes made on the page are lost once it closes.
        /// </summary>
        public async void GoButCommandCancel()
        {
            await Application.Current.MainPage.Navigation.PopAsync(false);

        }
        public int HeightList
        {
            get
            {

                return _heightList;
            }
            set
            {
                if (_heightList != value)
                {
                    _heightList = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HeightList)));
                }
            }
        }
        public bool IsWifiConnection
        {

            get
            {
                
                return _isWifiConnection;
            }
            set
            {
                if (_isWifiConnection != value)
                {
                    // The field is set before the other flag is changed, which ends the mutual
                    // recursion: when IsAllEnabled then sets this property back, the value is
                    // already equal and the setter returns.
                    _isWifiConnection = value;
                    // Example: true here sets IsAllEnabled to false; false sets it to true, which
                    // can show the data alert.
                    if (_isWifiConnection==true)
                    {
                        IsAllEnabled = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAllEnabled)));
                    }
                    else
                    {
                        IsAllEnabled = true;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAllEnabled)));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWifiConnection)));
                }
            }
        }
        public bool IsAllEnabled
        {

            get
            {
               
                return _isAllEnabled;
            }
            set
            {
                if (_isAllEnabled != value)
                {
                    _isAllEnabled = value;
                    // Turning all networks on warns about mobile data (unless still loading) and
                    // switches Wi-Fi-only off.
                    if (_isAllEnabled == true)
                    {
                        MenssageAlert();
                        IsWifiConnection = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWifiConnection)));
                    }
                    else
                    {
                        // Switching all networks off with Wi-Fi-only also off turns Wi-Fi-only on,
                        // so one option stays selected.
                        if (_isWifiConnection == false) {
                            IsWifiConnection = true;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWifiConnection)));
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAllEnabled)));
                }
            }
        }

        public bool IsCheckedDelete
        {

            get
            {
               
                return _isCheckedDelete;
            }
            set
            {
                if (_isCheckedDelete != value)
                {
                    _isCheckedDelete = value;


                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCheckedDelete)));
                }
            }
        }
        public bool IsOfflineModeEnabled
        {

            get
            {

                return _isOfflineModeEnabled;
            }
            set
            {
               
                    // Unlike the other setters, there is no equality check, so PropertyChanged is
                    // raised on every assignment, including same-value ones.
                    _isOfflineModeEnabled = value;


                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOfflineModeEnabled)));
                
            }
        }
        public bool IsCheckedSound
        {

            get
            {

                return _isCheckedSound;
            }
            set
            {
                if (_isCheckedSound != value)
                {
                    _isCheckedSound = value;


                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCheckedSound)));
                }
            }
        }

        /// <summary>
        /// The alert is skipped while init is true, that is, while the constructor is applying
        /// stored values.
        /// </summary>
        public async Task MenssageAlert()
        {
            if (init == false)
            {
                await Application.Current.MainPage.DisplayAlert("Attention", "Be aware that the activation of this option may result in high consumption of mobile data", "Accept");
               
            }

        }
        public SettingViewModel()
        {
            this._preferencesService = ServiceHelper.GetService<IPreferencesService>();
            HeightList = 50;
            dataService = DataService.Instance;
            // The Wi-Fi key is read first. Without it, the value is derived as the opposite of a
            // stored AllEnabled, and it defaults to true when neither key exists.
            if (Preferences.ContainsKey("WifiConnection"))
            {
                IsWifiConnection = Preferences.Get("WifiConnection", "").ToString() == "True";
            }
            else
            {
                if (Preferences.ContainsKey("AllEnabled"))
                {
                    // Example: a stored "False" gives Wi-Fi-only true; a stored "True" gives
                    // false.
                    IsWifiConnection = Preferences.Get("AllEnabled", "").ToString() != "True";
                }
                else
                {
                    IsWifiConnection = true;
                }
                
            }

            // Applied after Wi-Fi-only; a stored "True" runs the cross-setter, which turns
            // Wi-Fi-only off again.
            if (Preferences.ContainsKey("AllEnabled"))
            {
                IsAllEnabled = Preferences.Get("AllEnabled", "").ToString() == "True";
            }
            else
            {
                IsAllEnabled = false;
            }
            // Cleared only after both network flags are set, so from here on only user changes can
            // raise the alert.
            init = false;
            if (Preferences.ContainsKey("CheckedDelete"))
            {
                // Unlike the network flags, this is compared in upper case, so any casing of
                // "true" counts; a missing key defaults to true.
                IsCheckedDelete = Preferences.Get("CheckedDelete", "").ToString().ToUpper() == "TRUE";
            }
            else { IsCheckedDelete = true; }

            if (Preferences.ContainsKey("CheckedSound"))
            {
                // Same rule as the delete flag: case-insensitive match, and true when the key is
                // missing.
                IsCheckedSound = Preferences.Get("CheckedSound", "").ToString().ToUpper() == "TRUE";
            }
            else
            {
                IsCheckedSound = true;
            }

            // Read as a bool from the preferences service, defaulting to false when absent.
            IsOfflineModeEnabled = _preferencesService.GetPreferenceBasicType<bool>("IsOfflineModeEnabled",false);
        }
    }
}
