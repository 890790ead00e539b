using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    /// <summary>
    /// What the view models share: the page's navigation, its title and its busy flags.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        protected readonly INavigation navigation;
        string title;
        bool isBusy, isRefreshing;

        public BaseViewModel(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value) return;
                title = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value) return;
                isBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Settable, since a pull on the list and the UWP refresh menu set it before RefreshCommand
        /// runs.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value) return;
                isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }
}
