/*
 * Shows the drugs marked as bookmarked and lets the user open or unmark each one. RefreshCommand
 * replaces the whole list from the database. BookmarkCommand only edits the list already shown.
 * Both recompute IsNoteVisible afterwards, so the empty-list note follows the current count.
 */
using Quatefen.Helpers;
using Quatefen.Models;
using Quatefen.Views;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    public class BookmarksViewModel : BaseViewModel
    {
        ObservableCollection<Drug> bookmarkedDrugs = new ObservableCollection<Drug>();
        bool isNoteVisible;

        public BookmarksViewModel(INavigation navigation) : base(navigation)
        {
            // Runs on the page's Appearing.
            RefreshCommand = new Command(async () =>
            {
                IsBusy = true;
                // The fresh collection replaces the old one through the setter. The setter raises
                // BookmarkedDrugs, so the bound list rebinds to the new rows.
                BookmarkedDrugs = await DatabaseHelper.GetDrugs(0, 0, 0, true);
                IsNoteVisible = BookmarkedDrugs.Count == 0;
                IsBusy = false;
            });
            ItemTappedCommand = new Command<Drug>(async drug => await navigation.PushAsync(new DrugView(drug)));
            BookmarkCommand = new Command<Drug>(drug =>
            {
                // The drug's flag is cleared, and the row leaves the shown list at once without a
                // new database query.
                drug.IsBookmarked = false;
                BookmarkedDrugs.Remove(drug);
                // Removing the last row leaves Count at 0, which turns the note on.
                IsNoteVisible = BookmarkedDrugs.Count == 0;
            });
        }

        public ObservableCollection<Drug> BookmarkedDrugs
        {
            get => bookmarkedDrugs;
            set
            {
                if (bookmarkedDrugs == value) return;
                bookmarkedDrugs = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The note that bookmarked drugs show here, visible just when there are none.
        /// </summary>
        public bool IsNoteVisible
        {
            get => isNoteVisible;
            set
            {
                if (isNoteVisible == value) return;
                isNoteVisible = value;
                RaisePropertyChanged();
            }
        }

        public Command RefreshCommand { get; }
        public Command ItemTappedCommand { get; }
        public Command BookmarkCommand { get; }
    }
}
