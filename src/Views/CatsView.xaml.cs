/*
 * Builds a page for one system, binds it to a cats view model, and on UWP adds a toolbar item that
 * triggers that model's refresh.
 */
using Acr.UserDialogs;
using Quatefen.Models;
using Quatefen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quatefen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CatsView
	{
		public CatsView ( Models.System sys )
		{
			InitializeComponent();

			// The view model gets this page's navigation and the shared dialog service.
			BindingContext = new CatsViewModel ( Navigation, UserDialogs.Instance, sys );

			if (Device.RuntimePlatform == Device.UWP)
			{
				ToolbarItems.Add(new ToolbarItem("refresh", "Icons/refresh.png", () => {
					var vm = (CatsViewModel)BindingContext;
					// Marks the model as refreshing before its refresh command runs.
					vm.IsRefreshing = true;
					vm.RefreshCommand.Execute(null);
				}, ToolbarItemOrder.Secondary));
			}
		}
	}
}
