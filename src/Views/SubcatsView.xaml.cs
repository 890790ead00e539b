/*
 * Page that wraps a view model for the given system and category and, on UWP only, adds a
 * secondary toolbar item that triggers a refresh.
 */
using Acr.UserDialogs;
using Quatefen.Controls;
using Quatefen.Models;
using Quatefen.ViewModels;
using Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quatefen.Views
{
    public partial class SubcatsView : ContentPage
    {
        public SubcatsView(Models.System sys, Cat cat)
        {
            InitializeComponent();
            // The view model receives this page's Navigation and the shared dialog service.
            BindingContext = new SubcatsViewModel(Navigation, UserDialogs.Instance, sys, cat);

            // add refresh menu item
            if (Device.RuntimePlatform == Device.UWP )
                ToolbarItems.Add(new ToolbarItem("refresh", "Icons/refresh.png", () =>
                {
                    var vm = (SubcatsViewModel) BindingContext;
                    // Sets the refreshing flag before running the command, with no parameter.
                    vm.IsRefreshing = true;
                    vm.RefreshCommand.Execute(null);
                }, ToolbarItemOrder.Secondary, 0));
        }
    }
}
