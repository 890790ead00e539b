/*
 * Tests the Search tab: searching online and in the cache, the system filter, and the history that
 * records each search. SearchTab switches to tab 2 and waits for the pickers' systems to load.
 * Each test then sets SearchTitle, IsOnline and the picker indexes and calls Search on the main
 * loop. The first test erases the cache, so only the pages it browses are cached, and its offline
 * searches rely on that.
 */
using System.Linq;
using System.Threading.Tasks;
using Quatefen.Helpers;
using Quatefen.Models;
using Quatefen.ViewModels;
using Quatefen.Views;
using Xunit;
using static Quatefen.Tests.TestHost;

namespace Quatefen.Tests
{
    public class SearchTests
    {
        static async Task<SearchViewModel> SearchTab(MainPage main)
        {
            // Tab 2 is Search.
            await OnLoop(() => { main.CurrentPage = main.Tab(2); });
            var search = main.Shown(2).ViewModel<SearchViewModel>();
            await Until(() => search.Systems != null, "the pickers' systems");
            return search;
        }

        [Fact]
        public async Task ASearchFindsOnlineThenInTheCacheAndItsHistoryRunsItAgain()
        {
            MainPage main = await Launch();
            await OnLoop(DatabaseHelper.EraseData);
            var search = await SearchTab(main);

            await OnLoop(() => { search.SearchTitle = "op"; search.IsOnline = true; });
            await OnLoop(search.Search);
            // The online search for "op" matches without regard to case, and it finds two drugs
            // and the Opioids subcategory.
            Assert.Equal(new[] { "Propranolol", "Captopril", "Opioids" }, search.Results.Select(r => r.Title));
            // Row 2 is the Opioids result, and tapping it opens its drug list on the same tab.
            await main.Shown(2).TapRow(2);
            var opioids = (await main.WaitFor<DrugsView>(2)).ViewModel<DrugsViewModel>();
            Assert.Equal("Opioids", opioids.Title);
            await Until(() => opioids.Drugs.Count == 1, "the drugs");
            await main.Shown(2).TapRow(0);
            Assert.Equal("Morphine", (await main.WaitFor<DrugView>(2)).Title);
            // Going back to the search page lets the later taps reach its lists.
            await OnLoop(() => main.Tab(2).PopToRootAsync());

            // Offline, narrowed to the Central Nervous System: only what was browsed is cached.
            await OnLoop(() => { search.SearchTitle = "MOR"; search.IsOnline = false; search.SelectedSystemIndex = 1; });
            // Offline, only Morphine, which was opened above, is found, and "MOR" matches
            // regardless of case.
            await OnLoop(search.Search);
            Assert.Equal(new[] { "Morphine" }, search.Results.Select(r => r.Title));
            await OnLoop(() => { search.SearchTitle = "op"; });
            await OnLoop(search.Search);
            // With the same filter and only the browsed pages cached, "op" finds nothing offline.
            Assert.Empty(search.Results);
            // The history is newest first: the last "op", then "MOR", then the first "op".
            Assert.Equal(new[] { "op", "MOR", "op" }, search.History.Select(h => h.Title).Take(3));

            await OnLoop(() => { search.SearchTitle = null; search.SelectedSystemIndex = 0; search.IsOnline = true; });
            // Row 2 of the second list is the oldest history row, the first online "op" search.
            // Tapping it restores that search's title and its empty filter, then runs it again.
            await main.Shown(2).TapRow(2, list: 1);
            await Until(() => search.Results.Count == 3, "the search run again");
            Assert.Equal("op", search.SearchTitle);
            Assert.Equal(-1, search.SelectedSystemIndex);
            Assert.Equal(new[] { "Propranolol", "Captopril", "Opioids" }, search.Results.Select(r => r.Title));
        }

        [Fact]
        public async Task ASearchWithNoTitleAndNoFilterSearchesNothing()
        {
            MainPage main = await Launch();
            var search = await SearchTab(main);
            // The history count before the blank search, to show that the blank search adds no
            // row.
            int saved = (await OnLoop(DatabaseHelper.GetSearchHistoryAsync)).Count;
            TakeOutput();

            await OnLoop(() => { search.SearchTitle = "  "; });
            await OnLoop(search.Search);
            Assert.Contains("Toast: Type a title or pick a system to search.", TakeOutput());
            Assert.Equal(saved, (await OnLoop(DatabaseHelper.GetSearchHistoryAsync)).Count);
            // SearchDrugs itself gives null for an empty title with zero filters, even online.
            Assert.Null(await OnLoop(() => DataHelper.SearchDrugs(0, 0, 0, "", true)));

            await OnLoop(() => { search.SearchTitle = "no such drug"; });
            await OnLoop(search.Search);
            Assert.Empty(search.Results);
            Assert.Contains("Toast: Nothing found.", TakeOutput());
        }

        [Fact]
        public async Task AHistoryRowKeepsItsTitleFiltersAndTimeNewestFirst()
        {
            await Launch();
            var system = new Models.System(1, "Cardiovascular System", "CVS", "images/cvs.png") { OpenToUsers = true };
            var cat = new Cat { Id = 2, Title = "Antiarrhythmics", SystemId = 1 };
            var subcat = new Subcat(3, 2, 1, "Class III Antiarrhythmics");
            // Both rows are added together, and the one started second is expected to come back
            // first.
            await OnLoop(() => Task.WhenAll(
                DatabaseHelper.AddSearchHistory("amio", system, cat, subcat),
                DatabaseHelper.AddSearchHistory("newest", null, null, null)));

            var history = await OnLoop(DatabaseHelper.GetSearchHistoryAsync);
            Assert.Equal("newest", history[0].Title);
            Assert.Null(history[0].System);
            SearchHistory saved = history[1];
            Assert.Equal("amio", saved.Title);
            Assert.Equal(("CVS", true), (saved.System.Acr, saved.System.OpenToUsers));
            Assert.Equal((2, "Antiarrhythmics", 1), (saved.Cat.Id, saved.Cat.Title, saved.Cat.SystemId));
            Assert.Equal((3, 2, 1), (saved.Subcat.Id, saved.Subcat.CatId, saved.Subcat.SystemId));
            // The saved time must be within the last minute and no later than the newer row's
            // time.
            Assert.True(saved.DateTime > System.DateTime.Now.AddMinutes(-1) && saved.DateTime <= history[0].DateTime);
        }
    }
}
