/*
 * Backs a filter page that edits settings held by the shared MainViewModel.Trials: which teams are
 * enabled, which of the last ten seasons are selected, and seven visibility flags exposed as
 * PopupD to PopupV. The constructor copies the current flags and years out of Trials. Teams are
 * loaded separately through GetTeams from DataService. GoButCommandUserTeams pops the page and,
 * only when online and ChangeFilter is true, writes team states through DataService, stores years
 * and flags in Preferences and Trials, then reinitialises the filter and reloads trials. The two
 * Check methods keep at least one team and one year selected.
 */
using MiroLix.Common.Services;
using MiroLix.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Command = Microsoft.Maui.Controls.Command;

namespace MiroLix.ViewModels
{
    public class RemoteFilterViewModel : INotifyPropertyChanged
    {

        private DataService dataService;
        private string _userName;

        /// <summary>
        /// Callers set this when the user changes something; while it stays false,
        /// GoButCommandUserTeams closes the page without saving anything.
        /// </summary>
        public bool ChangeFilter;
        private List<Teams> _listTeams = new List<Teams>();


        private bool popupD;
        private bool popupH;
        private bool popupF;
        private bool popupI;
        private bool popupP;
        private bool popupS;
        private bool popupV;

        /// <summary>
        /// Backing store of ListYearsSelected; it is public, so assigning it directly raises no
        /// change notification.
        /// </summary>
        public List<YearClass> _listYearsSelected;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each read of the getter wraps GoButCommandUserTeams in a new Command.
        /// </summary>
        public System.Windows.Input.ICommand ButCommandUserTeams
        {
            get
            {
                return new Command(new Action(GoButCommandUserTeams));
            }
        }


        public System.Windows.Input.ICommand ButCommandCancel
        {
            get
            {
                return new Command(async () => await GoButCommandCancel());
            }
        }

        /// <summary>
        /// FilterTrial and GetYearsSel both read MainViewModel.GetInstance().Trials, so that
        /// instance and its Trials must exist before this view model is built.
        /// </summary>
        public RemoteFilterViewModel()
        {
            ChangeFilter = false;
            dataService = DataService.Instance;
            FilterTrial();
            GetYearsSel();
        }

        public async Task GetTeams()
        {
            // The UserName preference defaults to an empty string, so an unset key passes an empty
            // name on to the overload.
            string userName = Microsoft.Maui.Storage.Preferences.Get("UserName", "");
            await GetTeams(userName);
        }

        public async Task GoButCommandCancel()
        {
            // Closes the page without animation and without saving.
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }

        public List<Teams> ListValueTeams
        {
            get { return _listTeams; }
            set
            {
                if (_listTeams != value)
                {
                    _listTeams = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListValueTeams)));
                }
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserName)));
                }
            }
        }

        public bool PopupD
        {
            get { return popupD; }
            set
            {
                if (popupD != value)
                {
                    popupD = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupD)));
                }
            }
        }

        public bool PopupH
        {
            get { return popupH; }
            set
            {
                if (popupH != value)
                {
                    popupH = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupH)));
                }
            }
        }

        public bool PopupF
        {
            get { return popupF; }
            set
            {
                if (popupF != value)
                {
                    popupF = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupF)));
                }
            }
        }

        public bool PopupI
        {
            get { return popupI; }
            set
            {
                if (popupI != value)
                {
                    popupI = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupI)));
                }
            }
        }

        public bool PopupP
        {
            get { return popupP; }
            set
            {
                if (popupP != value)
                {
                    popupP = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupP)));
                }
            }
        }

        public bool PopupS
        {
            get { return popupS; }
            set
            {
                if (popupS != value)
                {
                    popupS = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupS)));
                }
            }
        }

        public bool PopupV
        {
            get { return popupV; }
            set
            {
                if (popupV != value)
                {
                    popupV = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupV)));
                }
            }
        }

        /// <summary>
        /// Turns on the first team when none is enabled; First throws InvalidOperationException if
        /// ListValueTeams is empty.
        /// </summary>
        public void CheckAtLeastOneActive()
        {
            bool anyActive = ListValueTeams.Any(t => t.IsEnable);
            if (!anyActive)
            {
                // Marca el primer objeto como activado
                ListValueTeams.First().IsEnable = true;
            }
        }

        /// <summary>
        /// Same rule for years; after the constructor the list holds ten entries, so First always
        /// finds one.
        /// </summary>
        public void CheckAtLeastOneYearActive()
        {
            bool anyActive = ListYearsSelected.Any(t => t.IsSelected);
            if (!anyActive)
            {
                // Marca el primer objeto como activado
                ListYearsSelected.First().IsSelected = true;
            }
        }

        /// <summary>
        /// One row of the year list; it raises its own PropertyChanged for IsSelected, so a bound
        /// check box updates without the list being replaced.
        /// </summary>
        public class YearClass : INotifyPropertyChanged
        {
            public int Year { get; set; }
            private bool _isSelected;
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        OnPropertyChanged("IsSelected");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public List<YearClass> ListYearsSelected
        {
            get { return _listYearsSelected; }
            set
            {
                if (_listYearsSelected != value)
                {
                    _listYearsSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListYearsSelected)));
                }
            }
        }

        private async void GetYearsSel()
        {
            ListYearsSelected = new List<YearClass>();
            int maxYear = DateTime.Now.Year;
            // The season turns over in August: in month 8 or later of year Y, the newest entry is
            // Y+1 and the list runs Y+1 down to Y-8; in earlier months it runs Y down to Y-9.
            if (DateTime.Now.Month >= 8) maxYear = DateTime.Now.Year + 1;
            MainViewModel mainViewModel = MainViewModel.GetInstance();

            for (int i = 0; i < 10; i++)
            {
                YearClass year = new YearClass();
                year.Year = maxYear - i;
                // YearsSel is the comma-separated string written by GoButCommandUserTeams, so this
                // is a substring test: a year is selected if its digits appear anywhere in that
                // text.
                if (mainViewModel.Trials.YearsSel.Contains(year.Year.ToString()))
                {
                    year.IsSelected = true;
                }
                else
                {
                    year.IsSelected = false;
                }
                ListYearsSelected.Add(year);
            }

        }


        private async void FilterTrial()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            // Values go through the public setters so bound toggles receive change notifications.
            PopupD = mainViewModel.Trials.VisibleD;
            PopupH = mainViewModel.Trials.VisibleH;
            PopupF = mainViewModel.Trials.VisibleF;
            PopupI = mainViewModel.Trials.VisibleI;
            PopupP = mainViewModel.Trials.VisibleP;
            PopupS = mainViewModel.Trials.VisibleS;
            PopupV = mainViewModel.Trials.VisibleV;
        }

        private async Task GetTeams(string userName)
        {
            UserName = userName;
            // New teams are added after whatever ListValueTeams already holds, and a null result
            // leaves it unchanged. One notification after the loop makes the view re-read the
            // list, since its reference does not change.
            List<Teams> ListValue = await dataService.GetAllTeamsUser(userName);
            if (ListValue != null)
            {
                foreach (Teams item in ListValue)
                {
                    ListValueTeams.Add(item);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListValueTeams)));
            }
        }

        public async void GoButCommandUserTeams()
        {
            string url = Application.Current.Resources["UrlAPI"].ToString();
            ApiService apiService = new ApiService();
            bool isOnline = await apiService.CheckConnectionAsync(url);

            if (!isOnline)
            {
                // Offline, nothing is saved: the user is told and the page is closed.
                await Application.Current.MainPage.DisplayAlert("App is working offline", "Team can not be changed when there is no connection with the SelraVan server", "Accept");
                await Application.Current.MainPage.Navigation.PopAsync(false);
            }
            else
            {
                // The page is popped first, so the saving below runs after the filter page has
                // gone.
                await Application.Current.MainPage.Navigation.PopAsync(false);

                // Without a recorded change, the save and trial reload are skipped entirely.
                if (!ChangeFilter) return;

                foreach (Teams t in ListValueTeams)
                {
                    // Each team's IsEnable is stored by IdPrimay, awaited one at a time in list
                    // order.
                    await dataService.UpdateTeam(t.IdPrimay, t.IsEnable);
                }

                MainViewModel mainViewModel = MainViewModel.GetInstance();

                //Filtro de Años
                if (ListYearsSelected != null)
                {
                    // Selected years are joined as 'X, Y, ' and the last two characters are cut,
                    // so years X and Y give 'X, Y'. With nothing selected the empty string is
                    // still saved and assigned.
                    string yearsSel = "";
                    foreach (YearClass year in ListYearsSelected)
                    {
                        if (year.IsSelected) yearsSel += year.Year.ToString() + ", ";
                    }
                    if (yearsSel.Length > 0) yearsSel = yearsSel.Substring(0, yearsSel.Length - 2);
                    Microsoft.Maui.Storage.Preferences.Set("YearsSel", yearsSel);
                    mainViewModel.Trials.YearsSel = yearsSel;
                }

                //Filtro de estados
                mainViewModel.Trials.VisibleD = popupD;
                mainViewModel.Trials.VisibleH = PopupH;
                mainViewModel.Trials.VisibleF = PopupF;
                mainViewModel.Trials.VisibleI = PopupI;
                mainViewModel.Trials.VisibleP = PopupP;
                mainViewModel.Trials.VisibleS = PopupS;
                mainViewModel.Trials.VisibleV = PopupV;
                // bool.ToString stores each flag as the text 'True' or 'False'.
                Microsoft.Maui.Storage.Preferences.Set("VisibleD", popupD.ToString());
                Microsoft.Maui.Storage.Preferences.Set("VisibleH", popupH.ToString());
                Microsoft.Maui.Storage.Preferences.Set("VisibleF", popupF.ToString());
                Microsoft.Maui.Storage.Preferences.Set("VisibleI", popupI.ToString());
                Microsoft.Maui.Storage.Preferences.Set("VisibleP", popupP.ToString());
                Microsoft.Maui.Storage.Preferences.Set("VisibleS", popupS.ToString());
                Microsoft.Maui.Storage.Preferences.Set("VisibleV", popupV.ToString());


                // InitFilter runs only after every new value is in Trials, followed by
                // LoadTrials(true).
                mainViewModel.Trials.InitFilter();
                await mainViewModel.Trials.LoadTrials(true);
            }

        }

    }
}
