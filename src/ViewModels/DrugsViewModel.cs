/*
 * Lists one subcategory's drugs, and a tapped drug opens its page. The system id and the
 * subcategory's CatId and Id select the rows, both for the ordinary fetch and for the toolbar
 * download.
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

    public class DrugsViewModel : DownloadListViewModel<Drug>
    {
        readonly Subcat subcat;

        public DrugsViewModel(INavigation navigation, IUserDialogs dialogs, System system, Subcat subcat) : base(navigation, dialogs, system)
        {
            this.subcat = subcat;
            Title = subcat?.Title;
            // Not awaited, so the page shows while the cache read runs.
            _ = Load();
        }

        public ObservableCollection<Drug> Drugs => items;

        protected override Task<ObservableCollection<Drug>> Fetch(bool web_refresh)
            => DataHelper.GetDrugs(System.Id, subcat.CatId, subcat.Id, web_refresh);

        protected override Page PageOf(Drug drug) => new DrugView(drug);

        protected override Task<bool> DownloadAll() => DownloadDrugs(System.Id, subcat.CatId, subcat.Id);

        /// <summary>
        /// Fetches a subcategory's drugs into the cache.
        /// </summary>
        public async static Task<bool> DownloadDrugs(int sys_id, int cat_id, int subcat_id)
            => await DataHelper.GetDrugs(sys_id, cat_id, subcat_id, true) != null;
    }
}
