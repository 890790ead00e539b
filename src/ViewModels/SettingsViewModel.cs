/*
 * The settings page. It holds the theme choice, which is stored through SettingsHelper, and the
 * login state with its username and password entries. It also provides logout, erasing the cached
 * data, and opening the new drug page. On construction it reads whether a user is stored and shows
 * that user's name. IsLoggedIn also drives IsLoggedOut, so the page can switch between its login
 * and logout views.
 */
using Quatefen.Helpers;
using Quatefen.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        bool isLoggedIn;
        string username, password;

        public SettingsViewModel(INavigation navigation) : base(navigation)
        {
            LoginCommand = new Command(async () => await Login());
            LogoutCommand = new Command(() =>
            {
                // Username is left as it was; only the login state flips.
                UserHelper.Logout();
                IsLoggedIn = false;
                UIHelpers.Notify("Logged out.");
            });
            NewDrugCommand = new Command(async () => await navigation.PushAsync(new NewDrugView()));
            EraseCommand = new Command(async () =>
            {
                await DatabaseHelper.EraseData();
                UIHelpers.Notify("The cached data is erased.");
            });
            // async void, so IsLoggedIn and Username arrive some time after construction.
            LoadUser();
        }

        async void LoadUser()
        {
            IsLoggedIn = await UserHelper.IsUserLoggedIn();
            if (IsLoggedIn)
                Username = await UserHelper.GetUsernameAsync();
        }

        #region Theme
        /// <summary>
        /// Every value of the enum, in declaration order, for the theme picker.
        /// </summary>
        public IList<Enums.LightingsEnum> Lightings { get; } = (Enums.LightingsEnum[])Enum.GetValues(typeof(Enums.LightingsEnum));

        /// <summary>
        /// The saved theme; setting it replaces the colour resources at once.
        /// </summary>
        public Enums.LightingsEnum Lighting
        {
            get => SettingsHelper.Lighting;
            set
            {
                // Compares against the stored value itself, since this class keeps no copy of the
                // theme.
                if (SettingsHelper.Lighting == value) return;
                SettingsHelper.Lighting = value;
                RaisePropertyChanged();
            }
        }
        #endregion Theme

        #region Account
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set
            {
                if (isLoggedIn == value) return;
                isLoggedIn = value;
                RaisePropertyChanged();
                // IsLoggedOut is computed, so its change is raised here by hand. Without this,
                // bindings to it would stay stale.
                RaisePropertyChanged(nameof(IsLoggedOut));
            }
        }

        public bool IsLoggedOut => !IsLoggedIn;

        public string Username
        {
            get => username;
            set
            {
                if (username == value) return;
                username = value;
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (password == value) return;
                password = value;
                RaisePropertyChanged();
            }
        }

        public async Task Login()
        {
            // The login is tried even with empty fields. The empty-field message appears only
            // after that attempt fails; for example, a blank password gives "Type your username
            // and password."
            if (await UserHelper.Login(Username, Password))
            {
                // Only the password is cleared; the username stays for the message and the
                // logged-in view.
                Password = null;
                IsLoggedIn = true;
                UIHelpers.Notify("Logged in as " + Username + ".");
            }
            else if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                UIHelpers.Notify("Type your username and password.");
            else
                UIHelpers.Notify("The login failed: check your username, password and connection.");
        }
        #endregion Account

        public Command LoginCommand { get; }
        public Command LogoutCommand { get; }
        public Command NewDrugCommand { get; }
        public Command EraseCommand { get; }
    }
}
