/*
 * Drives the launched app end to end through the Home tab's list levels, app links,
 * pull-to-refresh, offline caching and bookmarks, against the local web service that TestHost
 * starts. Each test starts with Launch and then acts on the main loop through OnLoop, Run, TapRow
 * and OpenLink. It polls with Until because pages and lists load asynchronously. Several tests
 * erase the database first, so that the web supplies the data and not an earlier test's cache.
 * Others read toasts and messages with TakeOutput, clearing the output beforehand so that older
 * text can't match.
 */
using System.Linq;
using System.Threading.Tasks;
using Quatefen.Helpers;
using Quatefen.Models;
using Quatefen.ViewModels;
using Quatefen.Views;
using Xamarin.Forms;
using Xunit;
using static Quatefen.Tests.TestHost;

namespace Quatefen.Tests
{
    public class BrowseTests
    {
        [Fact]
        public async Task AUserGoesFromTheSystemsListToADrugsPage()
        {
            MainPage main = await Launch();
            // Shown(0) is the page on top of the first tab's navigation stack, and its binding
            // context is the view model of the systems list.
            var systems = main.Shown(0).ViewModel<SystemsViewModel>();
            // Until checks the condition on the main loop every 20 ms, up to 500 times, because
            // the list may still be empty right after Launch.
            await Until(() => systems.Systems.Count > 0, "the systems");

            // Tapping row 0 of the page's first ListView pushes the next level, and WaitFor then
            // waits until a page of that type is on top of tab 0.
            await main.Shown(0).TapRow(0);
            var cats = (await main.WaitFor<CatsView>(0)).ViewModel<CatsViewModel>();
            Assert.Equal("Cardiovascular System", cats.Title);
            // The first system, Cardiovascular System, is expected to hold two categories in the
            // service's data, and each level below is checked the same way.
            await Until(() => cats.Cats.Count == 2, "the categories");

            await main.Shown(0).TapRow(0);
            var subcats = (await main.WaitFor<SubcatsView>(0)).ViewModel<SubcatsViewModel>();
            Assert.Equal("Antihypertensives", subcats.Title);
            await Until(() => subcats.Subcats.Count == 2, "the subcategories");

            await main.Shown(0).TapRow(0);
            var drugs = (await main.WaitFor<DrugsView>(0)).ViewModel<DrugsViewModel>();
            Assert.Equal("Beta Blockers", drugs.Title);
            await Until(() => drugs.Drugs.Count == 2, "the drugs");

            await main.Shown(0).TapRow(0);
            // The drug page gets the full record of the first beta blocker, checked field by
            // field.
            var drug = (await main.WaitFor<DrugView>(0)).ViewModel<DrugViewModel>();
            Assert.Equal("Propranolol", drug.Title);
            Assert.Equal("Non-selective beta-adrenergic receptor blocker.", drug.Drug.Mechansim);
            Assert.Equal("Do not stop abruptly.", drug.Drug.Miscellaneous);
            Assert.Equal("Inderal", drug.Drug.CommercialTitle);
        }

        [Fact]
        public async Task PullToRefreshReadsEachListAgainAndClearsTheFlag()
        {
            MainPage main = await Launch();
            // A link with system, category and subcategory ids opens the whole chain, so tab 0's
            // stack ends with a Drugs page above the Systems, Cats and Subcats pages.
            await OpenLink("https://drugref.example/systems/1/cats/1/subcats/1/");
            await main.WaitFor<DrugsView>(0);
            // Each page in the stack is refreshed in turn, from the root systems page up.
            foreach (Page page in main.Tab(0).Navigation.NavigationStack)
            {
                // dynamic lets one loop reach the differently typed view models' properties, and a
                // missing member would fail only at run time.
                dynamic vm = page.BindingContext;
                // Setting the flag first mimics the pull gesture, so the test can see the command
                // clear it afterwards.
                await OnLoop(() => { vm.IsRefreshing = true; });
                // The systems page names its command ListRefreshCommand, and every other page uses
                // RefreshCommand.
                await Run(page is SystemsView ? vm.ListRefreshCommand : vm.RefreshCommand);
                await Until(() => !vm.IsRefreshing && vm.IsBusy == false, "the refresh of " + page.Title);
                // Whichever collection the page type holds must not be empty after the reload.
                Assert.NotEmpty((System.Collections.IEnumerable)(page is SystemsView ? vm.Systems : page is CatsView ? vm.Cats
                    : page is SubcatsView ? vm.Subcats : vm.Drugs));
            }
        }

        [Fact]
        public async Task ADownloadedSystemOpensWithNoConnection()
        {
            MainPage main = await Launch();
            // Erasing the cache first means that no level below the systems is stored until the
            // download runs.
            await OnLoop(DatabaseHelper.EraseData);
            await OpenLink("https://drugref.example/systems/1/");
            var cats = (await main.WaitFor<CatsView>(0)).ViewModel<CatsViewModel>();
            await Until(() => cats.Cats.Count == 2, "the categories");
            // Clears the console output so that only the download's own message can match below.
            TakeOutput();

            // The offline part reads a subcategory that was never opened, so the download has to
            // have stored the levels below the system.
            await Run(cats.DownloadCommand);
            await Until(() => TakeOutput().Contains("Cardiovascular System is downloaded."), "the download");

            // Offline stops and disposes the web service, runs the block, and starts the service
            // again even if an assertion throws.
            await Offline(async () =>
            {
                // This subcategory was not opened online, so its one drug can only come from the
                // download.
                await OpenLink("https://drugref.example/systems/1/cats/2/subcats/3/");
                var drugs = (await main.WaitFor<DrugsView>(0)).ViewModel<DrugsViewModel>();
                await Until(() => drugs.Drugs.Count == 1, "the cached drugs");
                Assert.Equal("Blocks potassium channels and prolongs repolarisation.", drugs.Drugs[0].Mechansim);
                // Reads system 1, category 1, subcategory 2 from the cache while offline, and the
                // download is expected to have stored exactly one drug there.
                Assert.Single(await OnLoop(() => DataHelper.GetDrugs(1, 1, 2)));

                // With the service down, the same download command must report a failure instead
                // of success.
                await Run(cats.DownloadCommand);
                await Until(() => TakeOutput().Contains("The download failed"), "the failed download");
            });
        }

        [Fact]
        public async Task EachFormOfAppLinkOpensItsPage()
        {
            MainPage main = await Launch();
            // Links are accepted both with and without a trailing slash.
            await OpenLink("https://drugref.example/systems/3");
            Assert.Equal("Respiratory System", (await main.WaitFor<CatsView>(0)).Title);
            await OpenLink("https://drugref.example/systems/1/cats/2/");
            Assert.Equal("Antiarrhythmics", (await main.WaitFor<SubcatsView>(0)).Title);
            await OpenLink("https://drugref.example/systems/1/cats/1/subcats/2");
            Assert.Equal("ACE Inhibitors", (await main.WaitFor<DrugsView>(0)).Title);
            await OpenLink("https://drugref.example/systems/1/cats/1/subcats/1/drugs/2/");
            Assert.Equal("Atenolol", (await main.WaitFor<DrugView>(0)).Title);
            // Four links that open one to four levels leave exactly five pages (the root list plus
            // one page per level), so pages from earlier links don't pile up.
            Assert.Equal(5, main.Tab(0).Navigation.NavigationStack.Count);

            // Other element counts open nothing.
            await OpenLink("https://drugref.example/systems/1/cats/1/subcats/1/drugs/2/extra/");
            await OpenLink("https://drugref.example/");
            // A link that opens nothing gives nothing to wait for, so a short delay gives any
            // wrong push time to show before the count is checked.
            await Task.Delay(200);
            Assert.Equal(5, main.Tab(0).Navigation.NavigationStack.Count);
        }

        [Fact]
        public async Task BackOnTheHomeTabTheListHoldsTheSystemAnAppLinkCached()
        {
            MainPage main = await Launch();
            var systems = main.Shown(0).ViewModel<SystemsViewModel>();
            // The cache keeps a single system, so the linked system with id 3 is missing from the
            // Home list at first.
            await OnLoop(DatabaseHelper.EraseSystems);
            await OnLoop(() => DatabaseHelper.SaveSystem(new Models.System(1, "Cardiovascular System", "CVS", "img")));
            await OnLoop(() => systems.Load());
            // Clears the flag so that only what the link does afterwards can set it.
            DataHelper.SystemsUpdated = false;

            await OpenLink("https://drugref.example/systems/3/");
            await main.WaitFor<CatsView>(0);
            // Popping back to the Home page is where the list is expected to pick up the system
            // that the link stored.
            await OnLoop(() => main.Tab(0).PopAsync());
            await Until(() => systems.Systems.Any(s => s.Title == "Respiratory System"), "the linked system on the Home list");
        }

        [Fact]
        public async Task TheCacheComesFirstTheWebOnRefreshAndNullWhenOffline()
        {
            // Only the Home tab's view model is kept, for the offline refresh at the end.
            var systems = (await Launch()).Shown(0).ViewModel<SystemsViewModel>();
            await OnLoop(DatabaseHelper.EraseData);
            // With an empty cache the plain read falls back to the web, which serves three
            // systems.
            Assert.Equal(3, (await OnLoop(() => DataHelper.GetSystems())).Count);
            // A system saved only in the cache tells cache reads apart from web reads.
            await OnLoop(() => DatabaseHelper.SaveSystem(new Models.System(9, "Cached Only", "CO", "img")));

            Assert.Contains((await OnLoop(() => DataHelper.GetSystems())), s => s.Title == "Cached Only");
            // Passing true forces a web read, so the local-only system is absent from the result.
            Assert.DoesNotContain((await OnLoop(() => DataHelper.GetSystems(true))), s => s.Title == "Cached Only");

            await Offline(async () =>
            {
                // Offline, a forced web read gives null rather than an empty list, while the plain
                // read still answers from the cache.
                Assert.Null(await OnLoop(() => DataHelper.GetSystems(true)));
                Assert.Equal(3, (await OnLoop(() => DataHelper.GetSystems())).Count);
                // These levels were not cached in this test, so reading them offline gives null.
                Assert.Null(await OnLoop(() => DataHelper.GetCats(2)));
                Assert.Null(await OnLoop(() => DataHelper.GetDrugs(2, 3, 4)));

                // The list keeps what it shows, and says why.
                int shown = systems.Systems.Count;
                Assert.True(shown > 0);
                TakeOutput();
                // A failed refresh must leave the shown rows in place and explain itself with a
                // toast.
                await Run(systems.ListRefreshCommand);
                await Until(() => TakeOutput().Contains("Toast: Couldn't load the list"), "the notice");
                Assert.Equal(shown, systems.Systems.Count);
            });
        }

        [Fact]
        public async Task RefreshingDrugsKeepsTheCachedRowsAndTheirBookmarks()
        {
            await Launch();
            await OnLoop(DatabaseHelper.EraseData);
            // With the cache erased, this read comes from the web and stores subcategory 1's
            // drugs.
            var drugs = await OnLoop(() => DataHelper.GetDrugs(1, 1, 1));
            // Bookmark waits for the IsBookmarked change event, which the setter's save raises,
            // before going on.
            await Bookmark(drugs[0], true);

            // A forced web read must carry the stored bookmark over to the fresh row of the same
            // id.
            var fresh = await OnLoop(() => DataHelper.GetDrugs(1, 1, 1, true));
            Assert.True(fresh.Single(d => d.Id == drugs[0].Id).IsBookmarked);

            // The cache still holds both drugs, ids 1 and 2, and only the bookmarked one is
            // flagged.
            var cached = await OnLoop(() => DatabaseHelper.GetDrugs(1, 1, 1));
            Assert.Equal(new[] { 1, 2 }, cached.Select(d => d.Id).OrderBy(id => id));
            Assert.True(cached.Single(d => d.Id == drugs[0].Id).IsBookmarked);
            Assert.False(cached.Single(d => d.Id != drugs[0].Id).IsBookmarked);
        }
    }
}
