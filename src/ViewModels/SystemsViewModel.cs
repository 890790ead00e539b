/*
 * The top-level list of systems. It reads the cache when constructed, rereads from the web on
 * refresh, and a tapped system opens its categories. It derives from the plain list base, so it
 * has no download command.
 */
using Quatefen.Helpers;
using Quatefen.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.ViewModels
{
    using System = Quatefen.Models.System;

    public class SystemsViewModel : ListViewModel<System>
    {
        public SystemsViewModel(INavigation navigation) : base(navigation)
        {
            _ = Load();
        }

        public ObservableCollection<System> Systems => items;

        /// <summary>
        /// The pull-to-refresh of SystemsView.
        /// </summary>
        public Command ListRefreshCommand => RefreshCommand;

        /// <summary>
        /// The web is read only when web_refresh is true; the first load passes false.
        /// </summary>
        protected override Task<ObservableCollection<System>> Fetch(bool web_refresh) => DataHelper.GetSystems(web_refresh);

        protected override Page PageOf(System system) => new CatsView(system);
    }
}
