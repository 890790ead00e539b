/*
 * Wraps one shared SQLite-net async connection that stores systems, categories, subcategories,
 * drugs and search history in database.db3 in the app's local data folder. Init opens the
 * connection and creates the tables, so it must run before any other method, since they all use
 * the static dbConn. Saves are insert-or-replace by primary key, single lookups use FindAsync by
 * id, and list queries filter on the parent ids. Title searches upper-case both sides so matching
 * ignores case. Search history gets sequential ids assigned inside a transaction.
 */
using Quatefen.Models;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quatefen.Helpers
{
    using System = Quatefen.Models.System;

    public class DatabaseHelper
    {
        /// <summary>
        /// Null until Init runs, and every other method here uses it.
        /// </summary>
        private static SQLiteAsyncConnection dbConn;

        #region Init & Create
        public async static Task Init()
        {
            dbConn = new SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "database.db3"));
            try
            {
                // Any failure here is caught and only written to the console, so startup goes on
                // even when table creation fails.
                await dbConn.CreateTablesAsync<System, Cat, Subcat, Drug, SearchHistory>();
            }
            catch
            {
                Console.WriteLine("fuck");
            }
        }
        #endregion

        #region Erase
        /// <summary>
        /// Drops and recreates the four catalogue tables, which also clears the bookmark flags
        /// stored in drug rows. The search history table is left as it is.
        /// </summary>
        public async static Task EraseData()
        {
            await dbConn.DropTableAsync<System>();
            await dbConn.DropTableAsync<Cat>();
            await dbConn.DropTableAsync<Subcat>();
            await dbConn.DropTableAsync<Drug>();
            await dbConn.CreateTablesAsync<System, Cat, Subcat, Drug>();
        }
        /// <summary>
        /// Deletes the rows but keeps the table, whereas the category and subcategory erasers drop
        /// and recreate theirs.
        /// </summary>
        public async static Task EraseSystems()
        {
            await dbConn.DeleteAllAsync<System>();
        }
        public async static Task EraseCats()
        {
            await dbConn.DropTableAsync<Cat>();
            await dbConn.CreateTableAsync<Cat>();
        }
        public async static Task EraseSubcats()
        {
            await dbConn.DropTableAsync<Subcat>();
            await dbConn.CreateTableAsync<Subcat>();
        }
        /// <summary>
        /// Errors from the delete are swallowed, so a drug that cannot be removed simply stays
        /// cached.
        /// </summary>
        public async static Task DeleteDrug(Drug drug)
        {
            try
            {
                await dbConn.DeleteAsync(drug);
            }
            catch
            {

            }
        }
        #endregion
        #region System
        /// <summary>
        /// Raw SQL, so the table name has to match the "systems" name in the model's Table
        /// attribute.
        /// </summary>
        public async static Task<ObservableCollection<System>> GetSystems()
            => new ObservableCollection<System>(await dbConn.QueryAsync<System>("select * from systems"));
        public async static Task<System> GetSystem(int id)
            => await dbConn.FindAsync<System>(id);

        /// <summary>
        /// Returns 0 for a null system without touching the database. Otherwise it returns the row
        /// count from InsertOrReplaceAsync, which overwrites any row with the same primary key.
        /// </summary>
        public async static Task<int> SaveSystem(System system)
        {
            if (system == null) return 0;
            return await dbConn.InsertOrReplaceAsync(system);
        }
        #endregion

        #region Cat
        public async static Task<ObservableCollection<Cat>> GetCats(int sys_id)
        {
            return new ObservableCollection<Cat>(
                await dbConn.Table<Cat>().Where(s => s.SystemId == sys_id).ToListAsync()
                );
        }
        public async static Task<Cat> GetCat(int id) => await dbConn.FindAsync<Cat>(id);

        public async static Task<int> SaveCat(Cat cat)
        {
            if (cat == null) return 0;
            return await dbConn.InsertOrReplaceAsync(cat);
        }
        #endregion

        #region Subcat
        public async static Task<ObservableCollection<Subcat>> GetSubcats(int sys_id, int cat_id)
        {
            return new ObservableCollection<Subcat>(
                await dbConn.Table<Subcat>().Where(s => s.SystemId == sys_id && s.CatId == cat_id).ToListAsync()
                );
        }
        public async static Task<Subcat> GetSubcat(int id) => await dbConn.FindAsync<Subcat>(id);
        public async static Task<int> SaveSubcat(Subcat subcat)
        {
            if (subcat == null) return 0;
            return await dbConn.InsertOrReplaceAsync(subcat);
        }
        #endregion

        #region Drug
        /// <summary>
        /// When bookmared has a value, the ids are ignored and every drug with that flag is
        /// returned across all systems. With null, all three ids must match.
        /// </summary>
        public async static Task<ObservableCollection<Drug>> GetDrugs(int sys_id, int cat_id, int subcat_id, bool? bookmared = null)
        {
            if (bookmared.HasValue)
            {
                return new ObservableCollection<Drug>(await dbConn.Table<Drug>().Where(d => d.IsBookmarked == bookmared.Value).ToListAsync());
            }
            return new ObservableCollection<Drug>(
                await dbConn.Table<Drug>().Where(d => d.SystemId == sys_id && d.CatId == cat_id && d.SubcatId == subcat_id).ToListAsync()
                );
        }
        public async static Task<Drug> GetDrug(int id) => await dbConn.FindAsync<Drug>(id);
        /// <summary>
        /// Returns 0 both for null and when SQLite throws, with the exception message written to
        /// the console; other exception types still propagate.
        /// </summary>
        public async static Task<int> SaveDrug(Drug drug)
        {
            try
            {
                if (drug == null) return 0;
                return await dbConn.InsertOrReplaceAsync(drug);
            }
            catch (SQLiteException ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Ids of zero or below mean no filter at that level. With nothing at all to filter on, it
        /// returns null rather than the whole table. Example: sys 2 and title "para" keeps the
        /// drugs of system 2 whose upper-cased title contains "PARA", such as "Paracetamol".
        /// </summary>
        public async static Task<ObservableCollection<Drug>> SearchDrugs(int sys = 0, int cat = 0, int subcat = 0, string title = "")
        {
            if (sys == 0 && cat == 0 && subcat == 0 && (String.IsNullOrEmpty(title) || String.IsNullOrWhiteSpace(title))) return null;
            var query = dbConn.Table<Drug>();
            if (sys > 0)
                query = query.Where(d => d.SystemId == sys);

            if (cat > 0)
                query = query.Where(d => d.CatId == cat);

            if (subcat > 0)
                query = query.Where(d => d.SubcatId == subcat);             

            if (!String.IsNullOrWhiteSpace(title) && !String.IsNullOrEmpty(title))
                query = query.Where(d => d.Title.ToUpper().Contains(title.ToUpper()));

            return new ObservableCollection<Drug>(await query.ToListAsync());
        }

        /// <summary>
        /// Returns null for a blank title; otherwise it does a case-insensitive substring match.
        /// SearchSubcats below follows the same rule.
        /// </summary>
        public async static Task<ObservableCollection<Cat>> SearchCats(string title)
        {
            if (String.IsNullOrEmpty(title) || String.IsNullOrWhiteSpace(title)) return null;
            return new ObservableCollection<Cat>(await dbConn.Table<Cat>().Where(c => c.Title.ToUpper().Contains(title.ToUpper())).ToListAsync());
        }
        public async static Task<ObservableCollection<Subcat>> SearchSubcats(string title)
        {
            if (String.IsNullOrEmpty(title) || String.IsNullOrWhiteSpace(title)) return null;
            return new ObservableCollection<Subcat>(await dbConn.Table<Subcat>().Where(c => c.Title.ToUpper().Contains(title.ToUpper())).ToListAsync());
        }

        /// <summary>
        /// Newest first. Any failure yields an empty list instead of an exception.
        /// </summary>
        public async static Task<ObservableCollection<SearchHistory>> GetSearchHistoryAsync()
        {
            try
            {
                return new ObservableCollection<SearchHistory>(
                    await dbConn.Table<SearchHistory>().OrderByDescending(s => s.DateTime).ToListAsync()
                    );
            }
            catch
            {
                return new ObservableCollection<SearchHistory>();
            }
        }
        public async static Task AddSearchHistory(SearchHistory searchHistory)
        {
            // The read of the highest id and the insert run as one transaction. Example: with ids
            // 1 to 4 stored, the new entry gets 5; on an empty table ifnull gives 0, so the first
            // entry gets 1.
            await dbConn.RunInTransactionAsync(conn =>
            {
                searchHistory.Id = conn.ExecuteScalar<int>("select ifnull(max(id), 0) + 1 from SearchHistory");
                conn.Insert(searchHistory);
            });
        }

        /// <summary>
        /// The timestamp comes from the SearchHistory constructor, so it records when this call
        /// ran.
        /// </summary>
        public async static Task AddSearchHistory(string title, System sys, Cat cat, Subcat subcat)
        {
            await AddSearchHistory(new SearchHistory() { Title = title, System = sys, Cat = cat, Subcat = subcat });
        }

        #endregion
    }
}
