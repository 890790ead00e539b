/*
 * Tests the Settings tab and the helpers behind it: themes, login and logout, and erasing the
 * cache. SettingsTab switches to tab 3 and returns its view model. Several tests call Launch again
 * to check what survives a new start, such as the theme and the login. The theme tests reset the
 * stored lighting to Light in finally blocks, and the login tests log out, so later tests see the
 * defaults.
 */
using System.Threading.Tasks;
using Plugin.Settings;
using Quatefen.Helpers;
using Quatefen.ViewModels;
using Quatefen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Quatefen.Tests.TestHost;

namespace Quatefen.Tests
{
    public class SettingsTests
    {
        static async Task<SettingsViewModel> SettingsTab(MainPage main)
        {
            await OnLoop(() => { main.CurrentPage = main.Tab(3); });
            return main.Shown(3).ViewModel<SettingsViewModel>();
        }

        [Fact]
        public async Task TheThemeChangesEveryPageAndIsAppliedAgainAtTheNextStart()
        {
            MainPage main = await Launch();
            var settings = await SettingsTab(main);
            try
            {
                await OnLoop(() => { settings.Lighting = Enums.LightingsEnum.Dark; });
                // The dark theme reaches the pages of other tabs too, tab 0 as well as tab 3.
                Assert.Equal(Color.FromHex("#242424"), main.Shown(0).BackgroundColor);
                Assert.Equal(Color.FromHex("#242424"), main.Shown(3).BackgroundColor);
                Assert.Equal(Color.FromHex("#deffffff"), Application.Current.Resources["ColorMainText"]);

                // A second launch must read the stored lighting back and apply it again.
                main = await Launch();
                Assert.Equal(Enums.LightingsEnum.Dark, (await SettingsTab(main)).Lighting);
                Assert.Equal(Color.FromHex("#242424"), main.Shown(1).BackgroundColor);
                Assert.Equal(Color.FromHex("#61ffffff"), Application.Current.Resources["ColorSecondaryText"]);
            }
            finally
            {
                // Writes the stored setting directly, so the next launch is light even if an
                // assertion failed.
                CrossSettings.Current.AddOrUpdateValue("Lighting", (int)Enums.LightingsEnum.Light);
            }
        }

        [Fact]
        public async Task AUserLogsInWithTheServicesUserNotAWrongPasswordAndLogsOut()
        {
            MainPage main = await Launch();
            var settings = await SettingsTab(main);
            // A login kept from an earlier test is ended first.
            if (settings.IsLoggedIn)
                await Run(settings.LogoutCommand);
            TakeOutput();

            await OnLoop(() => { settings.Username = "pharmacist"; settings.Password = "wrong"; });
            await OnLoop(settings.Login);
            Assert.False(settings.IsLoggedIn);
            Assert.Contains("Toast: The login failed", TakeOutput());

            await OnLoop(() => { settings.Password = "dose-2026"; });
            await OnLoop(settings.Login);
            Assert.True(settings.IsLoggedIn);
            Assert.Contains("Toast: Logged in as pharmacist.", TakeOutput());
            // A new launch must restore the login, which loads asynchronously, so the check waits
            // with Until.
            var next = await SettingsTab(await Launch());
            await Until(() => next.IsLoggedIn && next.Username == "pharmacist", "the login kept at the next start");

            await Run(next.NewDrugCommand);
            // The new launch replaced Application.Current.MainPage, so the form is looked for on
            // that page.
            await ((MainPage)Application.Current.MainPage).WaitFor<NewDrugView>(3);

            await Run(next.LogoutCommand);
            Assert.True(next.IsLoggedOut);
            // Logging out must also clear the stored state that UserHelper reads.
            Assert.False(await UserHelper.IsUserLoggedIn());
        }

        [Fact]
        public async Task EraseEmptiesTheCacheAndKeepsTheSearchHistory()
        {
            MainPage main = await Launch();
            // Reading the drugs caches them, so the erase has rows to remove.
            var drugs = await OnLoop(() => DataHelper.GetDrugs(1, 1, 1));
            await Bookmark(drugs[0], true);
            await OnLoop(() => DatabaseHelper.AddSearchHistory("kept", null, null, null));
            var settings = await SettingsTab(main);

            await Run(settings.EraseCommand);
            await Until(() => TakeOutput().Contains("Toast: The cached data is erased."), "the erase");
            Assert.Empty(await OnLoop(DatabaseHelper.GetSystems));
            Assert.Empty(await OnLoop(() => DatabaseHelper.GetDrugs(0, 0, 0, true)));
            Assert.Empty(await OnLoop(() => DatabaseHelper.GetDrugs(1, 1, 1)));
            // The history survives the erase, and its newest row is the one just added.
            Assert.Equal("kept", (await OnLoop(DatabaseHelper.GetSearchHistoryAsync))[0].Title);

            // The Home tab reads the web again.
            var systems = (await Launch()).Shown(0).ViewModel<SystemsViewModel>();
            // After the erase, a new launch reads the three systems from the web again.
            await Until(() => systems.Systems.Count == 3, "the systems from the web");
        }

        [Fact]
        public async Task ALoginNeedsAllThreeEntriesAndRefusesAnEmptyField()
        {
            await Launch();
            UserHelper.Logout();
            // An empty password or an empty username refuses the login and stores no username.
            Assert.False(await UserHelper.Login("pharmacist", ""));
            Assert.False(await UserHelper.Login("", "dose-2026"));
            Assert.Null(await UserHelper.GetUsernameAsync());

            Assert.True(await UserHelper.Login("pharmacist", "dose-2026"));
            Assert.True(await UserHelper.IsUserLoggedIn());
            // The stored flag must read exactly "true", so "yes" counts as logged out, and so does
            // a missing password.
            await SecureStorage.SetAsync("isloggedin", "yes");
            Assert.False(await UserHelper.IsUserLoggedIn());
            await SecureStorage.SetAsync("isloggedin", "true");
            SecureStorage.Remove("password");
            Assert.False(await UserHelper.IsUserLoggedIn());
            UserHelper.Logout();
        }

        [Fact]
        public async Task EachThemeHasItsColours()
        {
            await Launch();
            // Each tuple holds a lighting with its background, main text and secondary text
            // colours; the two dark themes differ only in background.
            var expected = new[]
            {
                (Enums.LightingsEnum.Light, "#ffffff", "#de000000", "#8a000000"),
                (Enums.LightingsEnum.Dark, "#242424", "#deffffff", "#61ffffff"),
                (Enums.LightingsEnum.DarkAMOLED, "#000000", "#deffffff", "#61ffffff"),
            };
            try
            {
                foreach (var (lighting, background, main, secondary) in expected)
                {
                    // Setting the helper's Lighting is expected to update both its colour
                    // properties and the app's resource dictionary.
                    await OnLoop(() => { SettingsHelper.Lighting = lighting; });
                    Assert.Equal((Color.FromHex(background), Color.FromHex(main), Color.FromHex(secondary)),
                        (SettingsHelper.ViewBackgroundColor, SettingsHelper.MainTextColor, SettingsHelper.SecondaryTextColor));
                    Assert.Equal(Color.FromHex(background), Application.Current.Resources["ColorViewBackground"]);
                }
            }
            finally
            {
                CrossSettings.Current.AddOrUpdateValue("Lighting", (int)Enums.LightingsEnum.Light);
            }
        }
    }
}
