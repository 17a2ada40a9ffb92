/*
 * Raises PropertyChanged for IsBusy and for any derived property that calls OnPropertyChanged. The
 * property name defaults to the caller's member name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MiroLix.ViewModels
{
    /// <summary>
    /// Base of the DI view models: the navigating code sets NavigationParameter, then calls Init.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // There is no equality check, so setting the same value still raises a change.
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public object NavigationParameter { get; set; }

        /// <summary>
        /// Empty here; a derived model overrides it to read NavigationParameter.
        /// </summary>
        public virtual void Init()
        {
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
