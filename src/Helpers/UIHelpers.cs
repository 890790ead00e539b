/*
 * Shows a toast through Acr.UserDialogs for 2500 ms, with near-white text on a near-black
 * background.
 */
using Acr.UserDialogs;
using Quatefen.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Quatefen.Helpers
{
    public static class UIHelpers
    {
        public static void Notify(string msg)
        {
            ToastConfig conf = new ToastConfig(msg);
            conf.SetDuration(2500);
            conf.SetBackgroundColor(System.Drawing.Color.FromArgb(18, 18, 18));
            conf.SetMessageTextColor(System.Drawing.Color.FromArgb(244, 244, 244));
            UserDialogs.Instance.Toast(conf);
        }
    }
}
