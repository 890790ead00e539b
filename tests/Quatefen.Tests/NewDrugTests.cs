/*
 * Tests the form for adding a drug, which is reached from the Settings tab after a login.
 * NewDrugPage logs in on the main loop and opens the form. Pick then sets the system, category and
 * subcategory pickers in that order, waiting after each one for the next level's list to load. The
 * tests check a successful submit through both the web service and the cache, the toasts for
 * refused input, and that a new pick resets the levels below it. Each test ends with a logout, so
 * later tests start logged out.
 */
using System.Linq;
using System.Threading.Tasks;
using Quatefen.Helpers;
using Quatefen.ViewModels;
using Quatefen.Views;
using Xamarin.Essentials;
using Xunit;
using static Quatefen.Tests.TestHost;

namespace Quatefen.Tests
{
    public class NewDrugTests
    {
        /// <summary>
        /// Logs in from the Settings tab and opens the page for a new drug.
        /// </summary>
        static async Task<(MainPage, NewDrugViewModel)> NewDrugPage()
        {
            MainPage main = await Launch();
            await OnLoop(() => DataHelper.GetSystems(true));
            // Tab 3 is Settings, and switching to it makes its page the shown one.
            await OnLoop(() => { main.CurrentPage = main.Tab(3); });
            var settings = main.Shown(3).ViewModel<SettingsViewModel>();
            await OnLoop(() => { settings.Username = "pharmacist"; settings.Password = "dose-2026"; });
            // Login is called directly and awaited, so the NewDrug command below runs only once
            // the user is logged in.
            await OnLoop(settings.Login);
            await Run(settings.NewDrugCommand);
            var page = (await main.WaitFor<NewDrugView>(3)).ViewModel<NewDrugViewModel>();
            // The form loads its systems asynchronously, so null means they are not loaded yet.
            await Until(() => page.Systems != null, "the systems");
            return (main, page);
        }

        /// <summary>
        /// Each argument is a position in the currently loaded list, not an id: system index 1 is
        /// Respiratory System, whose id is 3 in the links below.
        /// </summary>
        static async Task Pick(NewDrugViewModel page, int system, int cat, int subcat)
        {
            await OnLoop(() => { page.SelectedSystemIndex = system; });
            // A level's list appears only after the level above is picked, so the next index can't
            // be set before that list loads.
            await Until(() => page.Cats != null, "the categories");
            await OnLoop(() => { page.SelectedCatIndex = cat; });
            await Until(() => page.Subcats != null, "the subcategories");
            await OnLoop(() => { page.SelectedSubcatIndex = subcat; });
        }

        [Fact]
        public async Task ALoggedInUserAddsADrugThatItsSubcategoryThenLists()
        {
            var (main, page) = await NewDrugPage();
            // The form offers two of the three systems that the Home list shows.
            Assert.Equal(new[] { "Cardiovascular System", "Respiratory System" }, page.Systems.Select(s => s.Title));
            // Index 1 is Respiratory System, and the first category and subcategory under it are
            // ids 4 and 5, as the web read below expects.
            await Pick(page, 1, 0, 0);
            await OnLoop(() =>
            {
                page.Title = "Terbutaline";
                page.CommTitle = "Bricanyl";
                page.Mech = "Short-acting beta-2 adrenergic receptor agonist.";
                page.Misc = "Taken twice a day.";
            });
            TakeOutput();
            await Run(page.SubmitCommand);
            // A successful save takes the tab back to the Settings page.
            await main.WaitFor<SettingsView>(3);
            Assert.Contains("Toast: Terbutaline is saved.", TakeOutput());

            // Reading the web service directly shows what was sent, apart from the app's cache.
            var fromWeb = (await WebHelper.GetDrugs(3, 4, 5)).Single(d => d.Title == "Terbutaline");
            Assert.Equal(("Bricanyl", "Short-acting beta-2 adrenergic receptor agonist.", "Taken twice a day."),
                (fromWeb.CommercialTitle, fromWeb.Mechansim, fromWeb.Miscellaneous));
            // The new drug is in the cache too, under the id that the service gave it.
            var cached = await OnLoop(() => DatabaseHelper.GetDrug(fromWeb.Id));
            Assert.Equal(("Short-acting beta-2 adrenergic receptor agonist.", "Taken twice a day."), (cached.Mechansim, cached.Miscellaneous));

            // Opening its subcategory by link shows the new drug in that list.
            await OpenLink("https://drugref.example/systems/3/cats/4/subcats/5/");
            var drugs = (await main.WaitFor<DrugsView>(0)).ViewModel<DrugsViewModel>();
            await Until(() => drugs.Drugs.Any(d => d.Title == "Terbutaline"), "the new drug in its subcategory");
            UserHelper.Logout();
        }

        [Fact]
        public async Task ADrugWithNoTitleOrSubcategoryOrAcceptedUserIsNotSent()
        {
            var (_, page) = await NewDrugPage();
            // The drug count of system 1, category 1, subcategory 2 is taken before the submits
            // and compared at the end, to show that nothing was sent.
            int before = (await WebHelper.GetDrugs(1, 1, 2)).Count;
            await Pick(page, 0, 0, 1);
            TakeOutput();

            // Submit is called directly so that its toast can be read right away.
            await OnLoop(page.Submit);
            Assert.Contains("Toast: The drug needs its title.", TakeOutput());

            // An index of -1 means that no subcategory is picked.
            await OnLoop(() => { page.Title = "Lisinopril"; page.SelectedSubcatIndex = -1; });
            await OnLoop(page.Submit);
            Assert.Contains("Toast: The drug needs its subcategory.", TakeOutput());

            await OnLoop(() => { page.SelectedSubcatIndex = 1; });
            // Changing the stored password makes the service refuse the login that the submit
            // sends with it.
            await SecureStorage.SetAsync("password", "wrong");
            await OnLoop(page.Submit);
            Assert.Contains("Toast: The web service refused your login", TakeOutput());

            Assert.Equal(before, (await WebHelper.GetDrugs(1, 1, 2)).Count);
            UserHelper.Logout();
        }

        [Fact]
        public async Task ANewPickClearsTheLevelsBelowIt()
        {
            var (_, page) = await NewDrugPage();
            await Pick(page, 0, 0, 1);
            // Indexes 0, 0 and 1 pick the ACE Inhibitors subcategory.
            Assert.Equal("ACE Inhibitors", page.SelectedSubcat.Title);

            await OnLoop(() => { page.SelectedCatIndex = 1; });
            // Changing the category clears the subcategory pick within the same setter call,
            // before the new list loads.
            Assert.Equal((-1, null), (page.SelectedSubcatIndex, page.SelectedSubcat));
            await Until(() => page.Subcats?.Single().Title == "Class III Antiarrhythmics", "the new category's subcategories");

            await OnLoop(() => { page.SelectedSystemIndex = 1; });
            // Changing the system clears both lower picks and the subcategory list at once.
            Assert.Equal((-1, -1), (page.SelectedCatIndex, page.SelectedSubcatIndex));
            Assert.Null(page.Subcats);
            await Until(() => page.Cats?.Single().Title == "Bronchodilators", "the new system's categories");
            UserHelper.Logout();
        }
    }
}
