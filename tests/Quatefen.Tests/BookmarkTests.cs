/*
 * Drives the running app to test bookmarks. One test bookmarks a drug opened from an app link,
 * finds it on the bookmarks tab, opens it from there and drops it again. Another checks that
 * sharing hands over the drug's title and link. A third checks that the tab's note shows only
 * while nothing is bookmarked, including after a restart.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quatefen.Helpers;
using Quatefen.ViewModels;
using Quatefen.Views;
using Xamarin.Forms;
using Xunit;
using static Quatefen.Tests.TestHost;

namespace Quatefen.Tests
{
    public class BookmarkTests
    {
        [Fact]
        public async Task ABookmarkFromADrugsPageIsListedOpenedAndDroppedOnTheBookmarksTab()
        {
            MainPage main = await Launch();
            // Erasing first leaves this bookmark as the only one, which the final zero-count check
            // needs.
            await OnLoop(DatabaseHelper.EraseData);
            await OpenLink("https://drugref.example/systems/1/cats/1/subcats/2/drugs/3/");
            var drugPage = (await main.WaitFor<DrugView>(0)).ViewModel<DrugViewModel>();
            // The page's bindings hear of the change on the main thread.
            var raisedOffTheLoop = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // IsInvokeRequired is true only off the main loop's thread, so a recorded false means
            // PropertyChanged was raised on the loop.
            drugPage.Drug.PropertyChanged += (sender, e) => raisedOffTheLoop.TrySetResult(Device.IsInvokeRequired);
            await Run(drugPage.BookmarkCommand);
            Assert.False(await raisedOffTheLoop.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            await Until(() => drugPage.Drug.BookmarkText == "Un-bookmark", "the bookmark");
            Assert.True((await OnLoop(() => DatabaseHelper.GetDrug(3))).IsBookmarked);

            // Selecting the tab makes it appear, and the list then fills asynchronously, hence the
            // wait.
            await OnLoop(() => { main.CurrentPage = main.Tab(1); });
            var bookmarks = main.Shown(1).ViewModel<BookmarksViewModel>();
            await Until(() => bookmarks.BookmarkedDrugs.Any(d => d.Title == "Captopril"), "the bookmarked drug");
            Assert.False(bookmarks.IsNoteVisible);

            // Tapping the first row pushes the drug page onto the second tab's stack, index 1.
            await main.Shown(1).TapRow(0);
            Assert.Equal("Captopril", (await main.WaitFor<DrugView>(1)).Title);
            // The tab appears again, and refreshes.
            await OnLoop(() => main.Tab(1).PopAsync());
            await Until(() => !bookmarks.IsBusy, "the refresh");

            // The row leaves the list at once, but the database save lands later and is polled
            // for.
            await Run(bookmarks.BookmarkCommand, bookmarks.BookmarkedDrugs[0]);
            Assert.Empty(bookmarks.BookmarkedDrugs);
            Assert.True(bookmarks.IsNoteVisible);
            await UntilAsync(async () => (await DatabaseHelper.GetDrugs(0, 0, 0, true)).Count == 0, "the un-bookmark's save");
        }

        [Fact]
        public async Task ShareHandsTheDrugsTitleAndLinkToTheShareSheet()
        {
            MainPage main = await Launch();
            await OpenLink("https://drugref.example/systems/3/cats/4/subcats/5/drugs/6/");
            var drugPage = (await main.WaitFor<DrugView>(0)).ViewModel<DrugViewModel>();
            // Clears the output already written, so the match below can only come from the share.
            TakeOutput();
            await Run(drugPage.ShareCommand);
            await Until(() => TakeOutput().Contains("Share: Salbutamol: " + WebHelper.BASE_URL + "/systems/3/cats/4/subcats/5/drugs/6/"), "the share");
        }

        [Fact]
        public async Task TheNoteShowsJustWhenNoDrugIsBookmarked()
        {
            MainPage main = await Launch();
            await OnLoop(DatabaseHelper.EraseData);
            var bookmarks = main.Shown(1).ViewModel<BookmarksViewModel>();
            await Run(bookmarks.RefreshCommand);
            await Until(() => bookmarks.IsNoteVisible, "the note");

            var drugs = await OnLoop(() => DataHelper.GetDrugs(1, 1, 1));
            await Bookmark(drugs[1], true);
            // After a restart, the tab lists it when it is selected.
            main = await Launch();
            bookmarks = main.Shown(1).ViewModel<BookmarksViewModel>();
            await OnLoop(() => { main.CurrentPage = main.Tab(1); });
            await Until(() => !bookmarks.IsNoteVisible && !bookmarks.IsBusy, "the note to go");
            Assert.Equal(drugs[1].Id, bookmarks.BookmarkedDrugs.Single().Id);
        }
    }
}
