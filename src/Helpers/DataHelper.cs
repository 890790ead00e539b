/*
 * Each getter reads the local SQLite cache through DatabaseHelper first and falls back to
 * WebHelper, saving what the server returns so later calls are served locally. A list is refetched
 * when its cached list is empty or web_refresh is true, while a single item is fetched only when
 * it is absent from the cache. A null from the server is passed back as null and leaves the cache
 * alone. SystemsUpdated is raised after server data for systems, a single category or a single
 * subcategory has been saved. The search methods pick the web or database source by isOnline. Here
 * System names the model type, not the framework namespace.
 */
using Quatefen.Helpers;
using Quatefen.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Quatefen.Helpers
{
    using System = Quatefen.Models.System;

    public class DataHelper
    {
        /// <summary>
        /// Set to true after GetSystems, GetSystem, GetCat or GetSubcat save data fetched from the
        /// server. The list fetches of categories, subcategories and drugs do not touch it. It is a
        /// static field, so one process-wide value is seen by every reader.
        /// </summary>
        public static bool SystemsUpdated = false;

        #region Systems
        public async static Task<ObservableCollection<System>> GetSystems(bool web_refresh = false)
        {
            // Starts empty so that a forced refresh skips the database read and still reaches the
            // web branch below through the zero count.
            ObservableCollection<System> res = new ObservableCollection<System>();
            if (!web_refresh)
            {
                res = await DatabaseHelper.GetSystems();
            }

            // An empty cache and a forced refresh take the same path. Cached systems are erased
            // before the fresh list is saved one by one, so systems the server no longer returns
            // do not stay in the table.
            if (res.Count == 0)
            {
                res = await WebHelper.GetSystems();
                if (res == null) return null;

                await DatabaseHelper.EraseSystems();
                foreach (var s in res)
                    await DatabaseHelper.SaveSystem(s);
                SystemsUpdated = true;

            }
            return res;
        }
        public async static Task<System> GetSystem(int sys_id)
        {
            System local = await DatabaseHelper.GetSystem(sys_id);

            if (local != null) return local;

            System remote = await WebHelper.GetSystem(sys_id);

            if (remote == null) return null;

            await DatabaseHelper.SaveSystem(remote);
            SystemsUpdated = true;
            return remote;
        }
        #endregion Systems

        #region Cats
        /// <summary>
        /// The cache is searched by cat_id alone; sys_id is used only to build the server request.
        /// </summary>
        public async static Task<Cat> GetCat(int sys_id, int cat_id, bool web_refresh = false)
        {
            Cat local = await DatabaseHelper.GetCat(cat_id);

            if (local != null) return local;

            Cat remote = await WebHelper.GetCat(sys_id, cat_id);

            if (remote == null) return null;

            await DatabaseHelper.SaveCat(remote);
            SystemsUpdated = true;
            return remote;
        }
        public async static Task<ObservableCollection<Cat>> GetCats(int sys_id = 0, bool web_refresh = false)
        {

            ObservableCollection<Cat> res = new ObservableCollection<Cat>();
            if (!web_refresh)
                res = await DatabaseHelper.GetCats(sys_id);

            if (res.Count == 0)
            {

                // Fetched categories are saved by insert-or-replace over the existing rows, with
                // no erase first.
                res = await WebHelper.GetCats(sys_id);
                if (res == null) return null;

                foreach (var s in res)
                    await DatabaseHelper.SaveCat(s);
            }
            return res;
        }
        #endregion Cats

        #region Subcats
        public async static Task<Subcat> GetSubcat(int sys_id, int cat_id, int subcat_id, bool web_refresh = false)
        {
            Subcat local = await DatabaseHelper.GetSubcat(subcat_id);

            if (local != null) return local;

            // sys_id and cat_id only shape the server request; the cache lookup above uses
            // subcat_id alone.
            Subcat remote = await WebHelper.GetSubcat(sys_id, cat_id, subcat_id);

            if (remote == null) return null;

            await DatabaseHelper.SaveSubcat(remote);
            SystemsUpdated = true;
            return remote;
        }
        public async static Task<ObservableCollection<Subcat>> GetSubcats(int sys_id, int cat_id, bool web_refresh = false)
        {
            ObservableCollection<Subcat> res = new ObservableCollection<Subcat>();
            if (!web_refresh)
                res = await DatabaseHelper.GetSubcats(sys_id, cat_id);

            if (res.Count == 0)
            {
                res = await WebHelper.GetSubcats(sys_id, cat_id);
                if (res == null) return null;
                foreach (var s in res)
                    await DatabaseHelper.SaveSubcat(s);
            }
            return res;
        }
        #endregion Subcats

        #region Drugs
        /// <summary>
        /// Returns cached drugs unless the cache has none or a refresh is forced. Otherwise it
        /// mirrors the server list into the cache, keeping bookmarks and dropping stale rows, and
        /// returns the server's objects.
        /// </summary>
        public async static Task<ObservableCollection<Drug>> GetDrugs(int sys_id, int cat_id, int subcat_id, bool web_refresh = false)
        {
            ObservableCollection<Drug> local = new ObservableCollection<Drug>();
            // A failed cache read is swallowed and leaves the list empty, which sends control to
            // the server fetch below.
            try
            {
                if (!web_refresh)
                    local = await DatabaseHelper.GetDrugs(sys_id, cat_id, subcat_id);
            }
            catch
            {

            }

            if (local.Count > 0 && !web_refresh) return local;

            ObservableCollection<Drug> remote = await WebHelper.GetDrugs(sys_id, cat_id, subcat_id);

            if (remote == null) return null;

            // Read again because a forced refresh skipped the first read, and both the bookmark
            // copy and the stale-row check need the cached rows. Example: cached ids 1 and 2 with
            // 2 bookmarked, server ids 2 and 3: drug 2 keeps its bookmark, drug 3 is added
            // unbookmarked and drug 1 is deleted.
            local = await DatabaseHelper.GetDrugs(sys_id, cat_id, subcat_id);

            // Saving replaces whole rows, so each drug keeps the bookmark of its cached row.
            foreach (Drug d in remote)
            {
                d.IsBookmarked = local.Any(l => l.Id == d.Id && l.IsBookmarked);
                await DatabaseHelper.SaveDrug(d);
            }

            if (local != null && local.Count > 0)
            {
                foreach (Drug d in local)
                {
                    // Compared by id: only cached drugs that the server no longer lists go.
                    if (!remote.Any(r => r.Id == d.Id))
                        await DatabaseHelper.DeleteDrug(d);
                }
            }

            return remote;
        }
        public async static Task<Drug> GetDrug(int sys_id, int cat_id, int subcat_id, int drug_id)
        {
            Drug local = await DatabaseHelper.GetDrug(drug_id);

            if (local != null) return local;

            Drug remote = await WebHelper.GetDrug(sys_id, cat_id, subcat_id, drug_id);

            if (remote == null) return null;

            // Unlike the other single-item getters, this one leaves SystemsUpdated unchanged.
            await DatabaseHelper.SaveDrug(remote);

            return remote;
        }
        /// <summary>
        /// Null comes back both when the chosen source throws and, for the database source, when no
        /// filter and no title are given, so the result alone does not tell those cases apart.
        /// </summary>
        public async static Task<ObservableCollection<Drug>> SearchDrugs(int system = 0, int cat = 0, int subcat = 0, string title = "", bool isOnline = false)
        {
            try
            {
                return isOnline ? await WebHelper.SearchDrugs(system, cat, subcat, title) : await DatabaseHelper.SearchDrugs(system, cat, subcat, title);
            }
            catch
            {
                return null;
            }

        }

        public async static Task<ObservableCollection<Subcat>> SearchSubcats(string title, bool isOnline = false)
        {
            try
            {
                return isOnline ? await WebHelper.SearchSubcats(title) : await DatabaseHelper.SearchSubcats(title);
            }
            catch
            {
                return null;
            }
        }
        public async static Task<ObservableCollection<Cat>> SearchCats(string title, bool isOnline = false)
        {
            try
            {
                return isOnline ? await WebHelper.SearchCats(title) : await DatabaseHelper.SearchCats(title);
            }
            catch
            {
                return null;
            }
        }
        #endregion Drugs
    }
}
