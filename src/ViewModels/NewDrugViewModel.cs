/*
 * Gathers a new drug's picks and text fields, with the first picker limited to systems open to
 * users. Submit checks the picks and the title first, then has the web service check the stored
 * login, and then posts. Only after a successful post is the drug written to the local database
 * and the page popped. IsBusy covers just the post and the save.
 */
using Quatefen.Helpers;
using Quatefen.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    /// <summary>
    /// A new drug, in a subcategory of a system open to users, posted to the web service by the
    /// logged-in user. Title is the drug's title.
    /// </summary>
    public class NewDrugViewModel : PickersViewModel
    {
        /// <summary>
        /// Backing fields for the text entries. Any entry left untouched stays null and is sent as
        /// an empty string.
        /// </summary>
        string commTitle, dosage, pregnancy, sideEffect, indication, contra, mech, misc;

        public NewDrugViewModel(INavigation navigation) : base(navigation, system => system.OpenToUsers)
        {
            // Each Entry's ReturnCommandParameter is the next entry.
            NextEntryCommand = new Command<View>(view => view?.Focus());
            SubmitCommand = new Command(async () => await Submit());
            // Stored in picking, the task that the latest pick started.
            picking = LoadSystems();
        }

        #region Fields
        public string CommTitle
        {
            get => commTitle;
            set
            {
                if (commTitle == value) return;
                commTitle = value;
                RaisePropertyChanged();
            }
        }

        public string Dosage
        {
            get => dosage;
            set
            {
                if (dosage == value) return;
                dosage = value;
                RaisePropertyChanged();
            }
        }

        public string Pregnancy
        {
            get => pregnancy;
            set
            {
                if (pregnancy == value) return;
                pregnancy = value;
                RaisePropertyChanged();
            }
        }

        public string SideEffect
        {
            get => sideEffect;
            set
            {
                if (sideEffect == value) return;
                sideEffect = value;
                RaisePropertyChanged();
            }
        }

        public string Indication
        {
            get => indication;
            set
            {
                if (indication == value) return;
                indication = value;
                RaisePropertyChanged();
            }
        }

        public string Contra
        {
            get => contra;
            set
            {
                if (contra == value) return;
                contra = value;
                RaisePropertyChanged();
            }
        }

        public string Mech
        {
            get => mech;
            set
            {
                if (mech == value) return;
                mech = value;
                RaisePropertyChanged();
            }
        }

        public string Misc
        {
            get => misc;
            set
            {
                if (misc == value) return;
                misc = value;
                RaisePropertyChanged();
            }
        }
        #endregion Fields

        public Command NextEntryCommand { get; }
        public Command SubmitCommand { get; }

        /// <summary>
        /// Posts the drug with mech and misc packed as the web service keeps them; on success the
        /// cached row gets them back as readable text and the page is popped.
        /// </summary>
        public async Task Submit()
        {
            // The first gap in picker order wins. With no system and a blank title, the message
            // names the system. A title of only spaces counts as missing.
            string missing = (SelectedSystem == null) ? "system" : (SelectedCat == null) ? "category"
                : (SelectedSubcat == null) ? "subcategory" : string.IsNullOrWhiteSpace(Title) ? "title" : null;
            if (missing != null)
            {
                UIHelpers.Notify("The drug needs its " + missing + ".");
                return;
            }

            // The credentials are read from storage on every submit.
            string username = await UserHelper.GetUsernameAsync();
            string password = await UserHelper.GetPasswordAsync();
            // A refused login returns before IsBusy is set, so no spinner is left behind.
            if (!await WebHelper.CheckUser(username, password))
            {
                UIHelpers.Notify("The web service refused your login: log in again.");
                return;
            }

            IsBusy = true;
            // Only Mech and Misc go through Drug.ZipStr before posting; every other field is sent
            // as typed.
            Drug drug = new Drug(0, SelectedSystem.Id, SelectedCat.Id, SelectedSubcat.Id)
            {
                Title = Title,
                CommercialTitle = CommTitle ?? "",
                DosageForm = Dosage ?? "",
                Pregnancy = Pregnancy ?? "",
                SideEffects = SideEffect ?? "",
                Indication = Indication ?? "",
                Contraindication = Contra ?? "",
                Mechansim = Drug.ZipStr(Mech ?? ""),
                Miscellaneous = Drug.ZipStr(Misc ?? "")
            };
            bool posted = await WebHelper.PostDrug(drug, username, password);
            if (posted)
            {
                // The plain text is put back before SaveDrug runs. The web service gets the packed
                // form, while the local database keeps readable text.
                drug.Mechansim = Mech ?? "";
                drug.Miscellaneous = Misc ?? "";
                await DatabaseHelper.SaveDrug(drug);
            }
            // IsBusy is cleared whether the post succeeded or not.
            IsBusy = false;

            UIHelpers.Notify(posted ? drug.Title + " is saved." : "The drug wasn't saved: check your connection.");
            // A failed post keeps the page and its entries, so the user can submit again.
            if (posted)
                await navigation.PopAsync();
        }
    }
}
