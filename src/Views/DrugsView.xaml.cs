/*
 * Shows a page for one system and subcategory, with data and commands supplied by a view model; on
 * UWP only, a secondary toolbar item triggers that view model's refresh.
 */
using Xamarin.Forms;

using Quatefen.Controls;
using Quatefen.Models;
using Quatefen.ViewModels;

using Acr.UserDialogs;

namespace Quatefen.Views
{
    public partial class DrugsView : ContentPage
    {
        public DrugsView(Models.System system, Subcat subcat)
        {
            InitializeComponent();

            BindingContext = new DrugsViewModel(Navigation, UserDialogs.Instance, system, subcat);

            if (Device.RuntimePlatform == Device.UWP)
            {
                ToolbarItems.Add(new ToolbarItem("refresh", "Icons/refresh.png", () =>
                {
                    // The cast assumes BindingContext is still the DrugsViewModel set above;
                    // assigning a different context would make this tap throw
                    // InvalidCastException.
                    var listViewModel = (DrugsViewModel)BindingContext;

                    listViewModel.IsRefreshing = true;
                    listViewModel.RefreshCommand.Execute(null);
                }, ToolbarItemOrder.Secondary, 0));
            }
        }
    }
}
