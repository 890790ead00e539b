/*
 * Lists one system's categories through the shared list base, and a tapped category opens its
 * subcategories page. The download helpers chain from this class's DownloadCats to
 * SubcatsViewModel.DownloadSubcats to DrugsViewModel.DownloadDrugs, so downloading here fills the
 * cache for the whole system.
 */
using Acr.UserDialogs;
using Quatefen.Helpers;
using Quatefen.Models;
using Quatefen.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    using System = Quatefen.Models.System;

    public class CatsViewModel : DownloadListViewModel<Cat>
    {
        public CatsViewModel(INavigation navigation, IUserDialogs dialogs, System system) : base(navigation, dialogs, system)
        {
            Title = system?.Title;
            // Load is started but not awaited, so the constructor returns while the cache is read.
            // IsBusy stays set until the rows arrive.
            _ = Load();
        }

        public ObservableCollection<Cat> Cats => items;

        protected override Task<ObservableCollection<Cat>> Fetch(bool web_refresh) => DataHelper.GetCats(System.Id, web_refresh);

        protected override Page PageOf(Cat cat) => new SubcatsView(System, cat);

        protected override Task<bool> DownloadAll() => DownloadCats(System.Id);

        /// <summary>
        /// Fetches a system's categories, their subcategories and all their drugs into the cache.
        /// </summary>
        public async static Task<bool> DownloadCats(int sys_id)
        {
            ObservableCollection<Cat> cats = await DataHelper.GetCats(sys_id, true);
            // A null list counts as a failed fetch. The loop also stops at the first failed
            // subcategory download: with three categories where the second fails, the result is
            // false and the third is never fetched.
            if (cats == null) return false;
            foreach (Cat cat in cats)
                if (!await SubcatsViewModel.DownloadSubcats(sys_id, cat.Id)) return false;
            return true;
        }
    }
}
