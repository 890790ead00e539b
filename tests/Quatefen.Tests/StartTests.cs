/*
 * Checks a first start. With the cache erased and the database connection field cleared through
 * reflection, Launch must build four tabs in a fixed order, fill the Home list with the service's
 * three systems and write a page message to the console.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Quatefen.Helpers;
using Quatefen.ViewModels;
using Quatefen.Views;
using Xamarin.Forms;
using Xunit;
using static Quatefen.Tests.TestHost;

namespace Quatefen.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task TheAppStartsWithFourTabsAndListsTheServicesSystems()
        {
            await OnLoop(DatabaseHelper.Init);
            await OnLoop(DatabaseHelper.EraseData);
            // As at a first start, before anything has opened the database.
            typeof(DatabaseHelper).GetField("dbConn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            MainPage main = await Launch();

            // The tabs are, in order: the systems list, bookmarks, search and settings.
            Assert.Equal(4, main.Children.Count);
            Assert.IsType<SystemsView>(main.Shown(0));
            Assert.IsType<BookmarksView>(main.Shown(1));
            Assert.IsType<SearchView>(main.Shown(2));
            Assert.IsType<SettingsView>(main.Shown(3));
            var systems = main.Shown(0).ViewModel<SystemsViewModel>();
            await Until(() => systems.Systems.Count == 3, "the systems");
            Assert.Equal(new[] { "Cardiovascular System", "Central Nervous System", "Respiratory System" }, systems.Systems.Select(s => s.Title));
            Assert.Contains("Page: Systems", TakeOutput());
        }
    }
}
