/*
 * Builds the page from its markup, then binds a new bookmarks view model.
 */
using Xamarin.Forms;
using Quatefen.ViewModels;

namespace Quatefen.Views
{
    public partial class BookmarksView : ContentPage
    {
        public BookmarksView()
        {
            InitializeComponent();
            // The view model receives this page's navigation.
            BindingContext = new BookmarksViewModel(Navigation);
        }
    }
}
