/*
 * The search page. The title, the three picks and the online flag feed Search, which queries drugs
 * narrowed by the picks and queries categories and subcategories by title alone. It merges the
 * answers into one list, then saves the search and reloads the history. A tapped result opens the
 * page for its type. A tapped history entry restores the title and picks one level at a time,
 * waiting for each level's list before choosing from it, and then searches again.
 */
using Quatefen.Helpers;
using Quatefen.Models;
using Quatefen.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    using System = Quatefen.Models.System;

    /// <summary>
    /// Searches drugs, narrowed by the pickers, and categories and subcategories by title, online
    /// or in the cache, and keeps each search in the search history.
    /// </summary>
    public class SearchViewModel : PickersViewModel
    {
        string searchTitle;
        /// <summary>
        /// Searches start online unless the user turns this off.
        /// </summary>
        bool isOnline = true;
        ObservableCollection<BaseModel> results = new ObservableCollection<BaseModel>();
        ObservableCollection<SearchHistory> history = new ObservableCollection<SearchHistory>();

        public SearchViewModel(INavigation navigation) : base(navigation, system => true)
        {
            SearchCommand = new Command(async () => await Search());
            // Resetting only the system index cascades through the setters and also clears the
            // category and subcategory; the typed title is kept.
            ClearCommand = new Command(() => SelectedSystemIndex = -1);
            ItemTappedCommand = new Command<BaseModel>(async item => await Open(item));
            HistoryTappedCommand = new Command<SearchHistory>(async entry => await Rerun(entry));
            // Runs on the page's Appearing, so that the Home tab's first load of the systems
            // isn't run twice at once.
            AppearingCommand = new Command(() =>
            {
                // Loads only when the systems list is missing or empty, so returning to the page
                // does not refetch.
                if (Systems == null || Systems.Count == 0)
                    picking = LoadSystems();
            });
            LoadHistory();
        }

        /// <summary>
        /// async void because the constructor cannot await; History is replaced whenever the read
        /// finishes.
        /// </summary>
        async void LoadHistory() => History = await DatabaseHelper.GetSearchHistoryAsync();

        public string SearchTitle
        {
            get => searchTitle;
            set
            {
                if (searchTitle == value) return;
                searchTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The web service's search when set, else the cache's.
        /// </summary>
        public bool IsOnline
        {
            get => isOnline;
            set
            {
                if (isOnline == value) return;
                isOnline = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<BaseModel> Results
        {
            get => results;
            set
            {
                if (results == value) return;
                results = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The saved searches, newest first.
        /// </summary>
        public ObservableCollection<SearchHistory> History
        {
            get => history;
            set
            {
                if (history == value) return;
                history = value;
                RaisePropertyChanged();
            }
        }

        public Command AppearingCommand { get; }
        public Command SearchCommand { get; }
        public Command ClearCommand { get; }
        public Command ItemTappedCommand { get; }
        public Command HistoryTappedCommand { get; }

        public async Task Search()
        {
            System system = SelectedSystem;
            Cat cat = SelectedCat;
            Subcat subcat = SelectedSubcat;
            // Either a title or a system is enough to search; both blank stops here.
            if (string.IsNullOrWhiteSpace(SearchTitle) && system == null)
            {
                UIHelpers.Notify("Type a title or pick a system to search.");
                return;
            }

            IsBusy = true;
            // A missing pick is sent as id 0. With only system 5 picked, the call gets 5, 0, 0.
            IEnumerable<BaseModel> drugs = await DataHelper.SearchDrugs(system?.Id ?? 0, cat?.Id ?? 0, subcat?.Id ?? 0, SearchTitle, IsOnline);
            // The category and subcategory searches take only the title and the online flag, not
            // the picks.
            IEnumerable<BaseModel> cats = await DataHelper.SearchCats(SearchTitle, IsOnline);
            IEnumerable<BaseModel> subcats = await DataHelper.SearchSubcats(SearchTitle, IsOnline);
            // The helpers answer null for no match as well as for a failure.
            Results = new ObservableCollection<BaseModel>(new[] { drugs, cats, subcats }.Where(found => found != null).SelectMany(found => found));
            IsBusy = false;
            if (Results.Count == 0)
                UIHelpers.Notify("Nothing found.");

            // The search is recorded even when nothing was found, with a null title stored as
            // empty.
            await DatabaseHelper.AddSearchHistory(SearchTitle ?? "", system, cat, subcat);
            History = await DatabaseHelper.GetSearchHistoryAsync();
        }

        async Task Open(BaseModel item)
        {
            if (item is Drug drug)
                await navigation.PushAsync(new DrugView(drug));
            else if (item is Cat cat)
                await navigation.PushAsync(new SubcatsView(await DataHelper.GetSystem(cat.SystemId), cat));
            else if (item is Subcat subcat)
                await navigation.PushAsync(new DrugsView(await DataHelper.GetSystem(subcat.SystemId), subcat));
        }

        /// <summary>
        /// Puts a saved search's title and filters back and runs it again.
        /// </summary>
        async Task Rerun(SearchHistory entry)
        {
            SearchTitle = entry.Title;
            // Each index setter starts loading the next list into picking. Without these waits,
            // Cats would still be null when searched, and IndexOf would return -1. An entry with
            // no system gives -1 here, and the lower levels end up -1 too.
            await picking;
            SelectedSystemIndex = IndexOf(Systems, entry.System);
            await picking;
            SelectedCatIndex = IndexOf(Cats, entry.Cat);
            await picking;
            SelectedSubcatIndex = IndexOf(Subcats, entry.Subcat);
            await Search();
        }
    }
}
