/*
 * Sets up the app at startup by copying the saved theme colors into the shared resources, applying
 * the native theme on UWP, and waiting for the database to initialize before creating the main
 * page. Incoming app links are split into path segments and forwarded as MessagingCenter messages
 * whose name depends on how deep the path goes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Quatefen.Interfaces;
using Quatefen.Helpers;

namespace Quatefen
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // app theme
            Application.Current.Resources["ColorViewBackground"] = SettingsHelper.ViewBackgroundColor;
            Application.Current.Resources["ColorMainText"] = SettingsHelper.MainTextColor;
            Application.Current.Resources["ColorSecondaryText"] = SettingsHelper.SecondaryTextColor;
            if (Device.RuntimePlatform == Device.UWP)
            {
                IThemeService themeService = DependencyService.Get<IThemeService>();
                themeService.ChangeTheme(SettingsHelper.Lighting);
            }

            // DatabaseHelper.Init must finish before the pages query; it runs on the thread pool so
            // that this wait cannot block its own continuations on the main thread.
            Task.Run(DatabaseHelper.Init).Wait();
            MainPage = new MainPage();

        }
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            var url = uri.PathAndQuery;
            var arr = url.Split('/');
            // Leading slash makes arr[0] empty, so "/a/b" gives three parts and arr[2] is "b"; a
            // trailing slash adds one more empty part, hence paired counts. Only even indexes are
            // sent, so "/a/1/b/2" sends "cat" with {"1","2"}, and other lengths send nothing.
            switch (arr.Length)
            {
                case 3: case 4:
                    MessagingCenter.Send<App, string>(this, "system", arr[2]);
                    break;
                case 5: case 6:
                    MessagingCenter.Send<App, string[]>(this, "cat", new string[] { arr[2], arr[4] });
                    break;
                case 7: case 8:
                    MessagingCenter.Send<App, string[]>(this, "subcat", new string[] { arr[2], arr[4], arr[6] });
                    break;
                case 9: case 10:
                    MessagingCenter.Send<App, string[]>(this, "drug", new string[] { arr[2], arr[4], arr[6], arr[8] });
                    break;
            }
        }
    }
}
