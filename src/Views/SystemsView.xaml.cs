using Xamarin.Forms;
using Quatefen.Helpers;
using Quatefen.ViewModels;

namespace Quatefen.Views
{
    public partial class SystemsView : ContentPage
    {
        public SystemsView() 
        {
            InitializeComponent();
            // The view model receives this page's Navigation; XAML bindings resolve against it.
            this.BindingContext = new SystemsViewModel(Navigation);
        }

        /// <summary>
        /// Systems cached since the list was read (by an app link, for one) are read again from the cache.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!DataHelper.SystemsUpdated) return;
            DataHelper.SystemsUpdated = false;
            _ = ((SystemsViewModel)BindingContext).Load();
        }
    }
}
