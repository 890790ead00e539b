using Acr.UserDialogs;
using Quatefen.Helpers;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    using System = Quatefen.Models.System;

    /// <summary>
    /// A list that loads from the cache first when the page is made, reads the web on refresh, and
    /// opens a page for a tapped row.
    /// </summary>
    public abstract class ListViewModel<T> : BaseViewModel
    {
        /// <summary>
        /// The rows shown; their content is replaced in place, so the bound list follows.
        /// </summary>
        protected readonly ObservableCollection<T> items = new ObservableCollection<T>();

        public Command RefreshCommand { get; }
        public Command ItemTappedCommand { get; }

        protected ListViewModel(INavigation navigation) : base(navigation)
        {
            RefreshCommand = new Command(async () => await Load(true));
            ItemTappedCommand = new Command<T>(async item => await navigation.PushAsync(PageOf(item)));
        }

        protected abstract Task<ObservableCollection<T>> Fetch(bool web_refresh);
        protected abstract Page PageOf(T item);

        /// <summary>
        /// A null answer (no connection and no cache) keeps what is shown and says so.
        /// </summary>
        public async Task Load(bool web_refresh = false)
        {
            IsBusy = !web_refresh;
            ObservableCollection<T> res = await Fetch(web_refresh);
            if (res == null)
                UIHelpers.Notify("Couldn't load the list: check your connection.");
            else
            {
                items.Clear();
                foreach (T item in res)
                    items.Add(item);
            }
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// A list below a system, whose toolbar downloads everything below the page into the cache.
    /// </summary>
    public abstract class DownloadListViewModel<T> : ListViewModel<T>
    {
        readonly IUserDialogs dialogs;
        System system;

        public Command DownloadCommand { get; }

        protected DownloadListViewModel(INavigation navigation, IUserDialogs dialogs, System system) : base(navigation)
        {
            this.dialogs = dialogs;
            System = system;
            DownloadCommand = new Command(async () => await Download());
        }

        public System System
        {
            get => system;
            set
            {
                if (system == value) return;
                system = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Fetches from the web everything below the page; false when a fetch failed.
        /// </summary>
        protected abstract Task<bool> DownloadAll();

        public async Task Download()
        {
            bool done;
            using (dialogs.Loading("Downloading " + Title))
                done = await DownloadAll();
            UIHelpers.Notify(done ? Title + " is downloaded." : "The download failed: check your connection.");
        }
    }
}
