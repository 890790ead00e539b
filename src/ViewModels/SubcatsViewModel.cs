/*
 * Lists one category's subcategories, and a tapped subcategory opens its drugs page. The toolbar
 * download fetches the subcategories and then every subcategory's drugs.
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

    public class SubcatsViewModel : DownloadListViewModel<Subcat>
    {
        readonly Cat cat;

        public SubcatsViewModel(INavigation navigation, IUserDialogs dialogs, System system, Cat cat) : base(navigation, dialogs, system)
        {
            this.cat = cat;
            Title = cat?.Title;
            // Not awaited; the page shows while the cache read runs.
            _ = Load();
        }

        public ObservableCollection<Subcat> Subcats => items;

        protected override Task<ObservableCollection<Subcat>> Fetch(bool web_refresh) => DataHelper.GetSubcats(System.Id, cat.Id, web_refresh);

        protected override Page PageOf(Subcat subcat) => new DrugsView(System, subcat);

        protected override Task<bool> DownloadAll() => DownloadSubcats(System.Id, cat.Id);

        /// <summary>
        /// Fetches a category's subcategories and all their drugs into the cache.
        /// </summary>
        public async static Task<bool> DownloadSubcats(int sys_id, int cat_id)
        {
            ObservableCollection<Subcat> subcats = await DataHelper.GetSubcats(sys_id, cat_id, true);
            // A null list means the fetch failed. The loop stops at the first subcategory whose
            // drugs fail, so the ones after it are skipped.
            if (subcats == null) return false;
            foreach (Subcat subcat in subcats)
                if (!await DrugsViewModel.DownloadDrugs(sys_id, cat_id, subcat.Id)) return false;
            return true;
        }
    }
}
