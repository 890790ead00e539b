/*
 * Keeps three picker lists, each with a selection index. A new system index resets the category
 * index and clears the categories. That reset in turn resets the subcategory index and clears the
 * subcategories, and then the next level's list loads for the new pick. Each load's task goes into
 * picking, so a subclass can await the newest one before choosing at the next level. The Selected
 * properties read an item by index, and answer null when the list is missing or the index is out
 * of range.
 */
using Quatefen.Helpers;
using Quatefen.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    using System = Quatefen.Models.System;

    /// <summary>
    /// Three pickers in a cascade: picking a system lists its categories, a category its
    /// subcategories, and a new pick clears the levels below it.
    /// </summary>
    public class PickersViewModel : BaseViewModel
    {
        ObservableCollection<System> systems;
        ObservableCollection<Cat> cats;
        ObservableCollection<Subcat> subcats;
        /// <summary>
        /// -1 stands for no pick, which is also what a Picker reports when nothing is selected.
        /// </summary>
        int selectedSystemIndex = -1, selectedCatIndex = -1, selectedSubcatIndex = -1;
        /// <summary>
        /// The filter applied to every system before it is listed.
        /// </summary>
        readonly Func<System, bool> listed;

        /// <summary>
        /// The load that the latest pick started.
        /// </summary>
        protected Task picking = Task.CompletedTask;

        /// <param name="listed">Which of DataHelper.GetSystems' systems the first picker lists.</param>
        public PickersViewModel(INavigation navigation, Func<System, bool> listed) : base(navigation)
        {
            this.listed = listed;
        }

        protected async Task LoadSystems()
            => Systems = new ObservableCollection<System>((await DataHelper.GetSystems() ?? new ObservableCollection<System>()).Where(listed));

        public ObservableCollection<System> Systems
        {
            get => systems;
            set
            {
                if (systems == value) return;
                systems = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<Cat> Cats
        {
            get => cats;
            set
            {
                if (cats == value) return;
                cats = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<Subcat> Subcats
        {
            get => subcats;
            set
            {
                if (subcats == value) return;
                subcats = value;
                RaisePropertyChanged();
            }
        }

        public int SelectedSystemIndex
        {
            get => selectedSystemIndex;
            set
            {
                if (selectedSystemIndex == value) return;
                selectedSystemIndex = value;
                RaisePropertyChanged();
                // The order matters. Setting SelectedCatIndex to -1 runs that setter, which clears
                // Subcats and starts LoadSubcats; that load finds no category and leaves Subcats
                // null. Only then are Cats cleared and reloaded for the new system. If the
                // category index is already -1, its setter returns at once.
                SelectedCatIndex = -1;
                Cats = null;
                picking = LoadCats();
            }
        }

        public int SelectedCatIndex
        {
            get => selectedCatIndex;
            set
            {
                if (selectedCatIndex == value) return;
                selectedCatIndex = value;
                RaisePropertyChanged();
                SelectedSubcatIndex = -1;
                Subcats = null;
                picking = LoadSubcats();
            }
        }

        public int SelectedSubcatIndex
        {
            get => selectedSubcatIndex;
            set
            {
                if (selectedSubcatIndex == value) return;
                selectedSubcatIndex = value;
                RaisePropertyChanged();
            }
        }

        public System SelectedSystem => ItemAt(Systems, SelectedSystemIndex);
        public Cat SelectedCat => ItemAt(Cats, SelectedCatIndex);
        public Subcat SelectedSubcat => ItemAt(Subcats, SelectedSubcatIndex);

        /// <summary>
        /// For example, index 3 in a list of 3 answers null, and so does any index into a null
        /// list.
        /// </summary>
        static T ItemAt<T>(IList<T> items, int index) where T : class
            => (items != null && index >= 0 && index < items.Count) ? items[index] : null;

        /// <summary>
        /// The index of the item with the id of the given one, or -1 when there is none.
        /// </summary>
        protected static int IndexOf<T>(IList<T> items, BaseModel item) where T : BaseModel
            => (items == null || item == null) ? -1 : items.ToList().FindIndex(i => i.Id == item.Id);

        async Task LoadCats()
        {
            System system = SelectedSystem;
            // The selection is read before the await, so the load uses the pick that started it.
            Cats = (system == null) ? null : await DataHelper.GetCats(system.Id);
        }

        async Task LoadSubcats()
        {
            Cat cat = SelectedCat;
            // The system id is taken from the category itself rather than from the system picker.
            Subcats = (cat == null) ? null : await DataHelper.GetSubcats(cat.SystemId, cat.Id);
        }
    }
}
