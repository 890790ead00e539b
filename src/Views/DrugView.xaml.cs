/*
 * Displays one drug by binding this page to a view model built from that drug and the page's
 * navigation.
 */
using Xamarin.Forms;
using Quatefen.ViewModels;
using Quatefen.Models;

namespace Quatefen.Views
{
    public partial class DrugView : ContentPage
    {
		public DrugView(Drug drug)
        {
			InitializeComponent();
			
			this.BindingContext = new DrugViewModel(Navigation, drug);
		}
    }
}
