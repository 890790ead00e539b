/*
 * XAML page whose constructor builds its controls, then binds them to a view model given this
 * page's navigation service.
 */
using Quatefen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Quatefen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDrugView : ContentPage
    {
        public NewDrugView()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the bindings declared in XAML resolve against this
            // view model.
            BindingContext = new NewDrugViewModel(Navigation);
        }
    }
}
