using Xamarin.Forms;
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
    }
}
