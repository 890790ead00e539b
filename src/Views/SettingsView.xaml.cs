/*
 * Loads the settings page's markup, then binds it to a SettingsViewModel given this page's
 * Navigation.
 */
using Xamarin.Forms;
using Quatefen.ViewModels;

namespace Quatefen.Views
{
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
            BindingContext = new SettingsViewModel(Navigation);
        }
    }
}
