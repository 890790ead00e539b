/*
 * Loads the search page's markup, then binds it to a SearchViewModel given this page's Navigation.
 */
using Xamarin.Forms;
using Quatefen.ViewModels;

namespace Quatefen.Views
{
    public partial class SearchView : ContentPage
    {
        public SearchView()
        {
            InitializeComponent();
            BindingContext = new SearchViewModel(Navigation);
        }
    }
}
