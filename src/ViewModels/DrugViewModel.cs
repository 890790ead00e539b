/*
 * Backs one drug's page. It holds the drug and copies its title, BookmarkCommand flips the drug's
 * bookmark flag, and ShareCommand hands the drug's URL and title to the platform share sheet.
 */
using Quatefen.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    public class DrugViewModel : BaseViewModel
    {
        Drug drug;

        public DrugViewModel(INavigation navigation, Drug drug) : base(navigation)
        {
            Drug = drug;
            // The title is copied once here, so a later change to Drug.Title does not reach Title.
            // A null drug throws on this line.
            Title = drug.Title;
            // The setter saves the row and then raises BookmarkIcon, which the toolbar follows.
            BookmarkCommand = new Command(() => Drug.IsBookmarked = !Drug.IsBookmarked);
            ShareCommand = new Command(async () => await Share.RequestAsync(Drug.URL, Drug.Title));
        }

        public Drug Drug
        {
            get => drug;
            set
            {
                if (drug == value) return;
                drug = value;
                RaisePropertyChanged();
            }
        }

        public Command BookmarkCommand { get; }
        public Command ShareCommand { get; }
    }
}
