/*
 * Reads a drug-reference REST service at BASE_URL, whose data is a hierarchy of system, category,
 * subcategory and drug, with URLs built by nesting the path helpers. Retrieval methods GET a path
 * and deserialize the JSON with Newtonsoft, and both a literal "[]" body and any exception give
 * null, so null stands for empty results as well as failures. Drug payloads take an extra step:
 * each object is read as a dictionary, its "misc" and "mech" strings are expanded with
 * Drug.UnZipStr, and it is re-serialized and deserialized into Drug. Posting and user checks send
 * HTTP Basic auth, and every call creates and disposes its own HttpClient.
 */
using Quatefen.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Quatefen.Helpers
{
    public class WebHelper
    {
        /// <summary>
        /// Read once, when the type is initialized, from the BASE_URL environment variable, with
        /// the literal as a fallback.
        /// </summary>
        public static readonly String BASE_URL = Environment.GetEnvironmentVariable("BASE_URL") ?? "https://drugref.example";
        /// <summary>
        /// An id of zero or less leaves out its segment: SystemsPath(0) is BASE_URL/api/systems/,
        /// and SystemsPath(3) is BASE_URL/api/systems/3/.
        /// </summary>
        public static string SystemsPath(int sys_id = 0) => BASE_URL + "/api/systems/" + ((sys_id > 0) ? sys_id + "/" : "");
        public static string CatsPath(int sys_id, int cat_id = 0) => SystemsPath(sys_id) + "cats/" + ((cat_id > 0) ? cat_id + "/" : "");
        public static string SubcatsPath(int sys_id, int cat_id, int subcat_id = 0) => CatsPath(sys_id, cat_id) + "subcats/" + ((subcat_id > 0) ? subcat_id + "/" : "");
        /// <summary>
        /// The helpers nest, so DrugsPath(1, 2, 3) gives
        /// BASE_URL/api/systems/1/cats/2/subcats/3/drugs/ and DrugsPath(1, 2, 3, 7) adds 7/. A
        /// parent id of 0 drops that id but keeps the child's segment name.
        /// </summary>
        public static string DrugsPath(int sys_id, int cat_id, int subcat_id, int drug_id = 0) => SubcatsPath(sys_id, cat_id, subcat_id) + "drugs/" + ((drug_id > 0) ? drug_id + "/" : "");


        #region Retrieval
        /// <summary>
        /// GetStringAsync throws on a non-success status, so HTTP errors land in the catch and
        /// return null, just like network and JSON errors.
        /// </summary>
        public static async Task<ObservableCollection<Models.System>> GetSystems()
        {
            try
            {
                ObservableCollection<Models.System> systems = new ObservableCollection<Models.System>();
                using (HttpClient client = new HttpClient())
                {
                    string respStr = await client.GetStringAsync(SystemsPath(0));
                    // An empty array gives null, not the empty collection created above.
                    systems = (respStr == "[]") ? null : JsonConvert.DeserializeObject<ObservableCollection<Models.System>>(respStr);
                }
                return systems;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The single-system endpoint is read as a JSON array, and its first element is returned. A
        /// body that is not an array makes the deserialization throw, and the method returns null.
        /// </summary>
        public static async Task<Models.System> GetSystem(int id)
        {
            try
            {
                Models.System sys = null;
                using (HttpClient client = new HttpClient())
                {

                    string respStr = await client.GetStringAsync(SystemsPath(id));
                    sys = (respStr == "[]") ? null : JsonConvert.DeserializeObject<List<Models.System>>(respStr)[0];
                }
                return sys;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ObservableCollection<Cat>> GetCats(int sys_id)
        {
            try
            {
                ObservableCollection<Cat> cats = null;
                using (HttpClient client = new HttpClient())
                {
                    string respStr = await client.GetStringAsync(CatsPath(sys_id, 0));
                    // Same contract as GetSystems: "[]", an HTTP error or a parse failure gives
                    // null.
                    cats = (respStr == "[]") ? null : JsonConvert.DeserializeObject<ObservableCollection<Cat>>(respStr);
                }
                return cats;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<Cat> GetCat(int sys_id, int cat_id)
        {
            try
            {
                Cat cat = null;
                using (HttpClient client = new HttpClient())
                {
                    string respStr = await client.GetStringAsync(CatsPath(sys_id, cat_id));
                    // Like GetSystem, this takes the first element of an array response.
                    cat = (respStr == "[]") ? null : JsonConvert.DeserializeObject<List<Cat>>(respStr)[0];
                }
                return cat;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ObservableCollection<Subcat>> GetSubcats(int sys_id, int cat_id)
        {
            try
            {
                ObservableCollection<Subcat> subcats = null;
                using (HttpClient client = new HttpClient())
                {
                    string respStr = await client.GetStringAsync(SubcatsPath(sys_id, cat_id, 0));
                    subcats = (respStr == "[]") ? null : JsonConvert.DeserializeObject<ObservableCollection<Subcat>>(respStr);
                }
                return subcats;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<Subcat> GetSubcat(int sys_id, int cat_id, int subcat_id)
        {
            try
            {
                Subcat subcat = null;
                using (HttpClient client = new HttpClient())
                {
                    string respStr = await client.GetStringAsync(SubcatsPath(sys_id, cat_id, subcat_id));
                    // Like GetCat, this takes the first element of an array response.
                    subcat = (respStr == "[]") ? null : JsonConvert.DeserializeObject<List<Subcat>>(respStr)[0];
                }
                return subcat;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ObservableCollection<Drug>> GetDrugs(int sys_id, int cat_id, int subcat_id)
        {
            try
            {
                ObservableCollection<Drug> res = new ObservableCollection<Drug>();
                using (HttpClient client = new HttpClient())
                {
                    string url = DrugsPath(sys_id, cat_id, subcat_id, 0);
                    string respStr = await client.GetStringAsync(url);
                    // Returning here still disposes the client, because the return is inside the
                    // using block.
                    if (respStr == "[]")
                        return null;
                    List<Dictionary<string, object>> drugs =
                        JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(respStr);
                    foreach (Dictionary<string, object> drug in drugs)
                    {
                        // Every drug object must have "misc" and "mech" keys holding strings or
                        // null. A missing key or a value of another type throws, and the whole
                        // list comes back as null.
                        drug["misc"] = Drug.UnZipStr((string)drug["misc"]);

                        drug["mech"] = Drug.UnZipStr((string)drug["mech"]);

                        
                        // The dictionary goes back through JSON so that Newtonsoft maps its keys
                        // onto Drug properties, with the expanded strings in place of the
                        // compressed ones.
                        Drug d = JsonConvert.DeserializeObject<Drug>(JsonConvert.SerializeObject(drug));
                        res.Add(d);
                    }
                }
                return res;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<Drug> GetDrug(int sys_id, int cat_id, int subcat_id, int drug_id)
        {
            try
            {
                Drug drug = null;
                using (HttpClient client = new HttpClient())
                {
                    string respStr = await client.GetStringAsync(DrugsPath(sys_id, cat_id, subcat_id, drug_id));
                    if (respStr == "[]") return null;
                    // Unlike the other single-item reads, this endpoint is read as one JSON
                    // object, not as an array. An array body fails to deserialize into the
                    // dictionary and gives null.
                    Dictionary<string, object> drugs = JsonConvert.DeserializeObject<Dictionary<string, object>>(respStr);
                    drugs["misc"] = Drug.UnZipStr((string)drugs["misc"]);

                    drugs["mech"] = Drug.UnZipStr((string)drugs["mech"]);

                    drug = JsonConvert.DeserializeObject<Drug>(JsonConvert.SerializeObject(drugs));
                }
                return drug;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ObservableCollection<Drug>> SearchDrugs(int sys = 0, int cat = 0, int subcat = 0, string title = "")
        {
            // With no filter at all, the method returns null without sending a request. A title
            // that is only whitespace counts as no title.
            if (sys == 0 && cat == 0 && subcat == 0 && (string.IsNullOrEmpty(title) || string.IsNullOrWhiteSpace(title)))
                return null;

            // Only the filters that are set are added. For example, sys = 2 with title "beta
            // blocker" gives BASE_URL/api/search?entity=drugs&sys=2&title=beta%20blocker.
            string baseUrl = $"{BASE_URL}/api/search?entity=drugs";
            if (sys > 0)
                baseUrl += $"&sys={sys}";
            if (cat > 0)
                baseUrl += $"&cat={cat}";
            if (subcat > 0)
                baseUrl += $"&subcat={subcat}";
            if (!string.IsNullOrEmpty(title) && !string.IsNullOrWhiteSpace(title))
                baseUrl += $"&title=" + Uri.EscapeDataString(title);
            try
            {
                ObservableCollection<Drug> res = new ObservableCollection<Drug>();
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage resp = await client.GetAsync(baseUrl);
                    // Here the status is checked explicitly, because GetAsync does not throw on
                    // error codes the way GetStringAsync does.
                    if (!resp.IsSuccessStatusCode)
                        return null;

                    String respStr = await resp.Content.ReadAsStringAsync();
                    if (respStr == "[]")
                        return null;
                    List<Dictionary<string, object>> drugs =
                        JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(respStr);
                    foreach (Dictionary<string, object> drug in drugs)
                    {
                        // Same "misc"/"mech" expansion and round trip as in GetDrugs, with the
                        // same failure rules.
                        drug["misc"] = Drug.UnZipStr((string)drug["misc"]);

                        drug["mech"] = Drug.UnZipStr((string)drug["mech"]);

                        Drug d = JsonConvert.DeserializeObject<Drug>(JsonConvert.SerializeObject(drug));
                        res.Add(d);
                    }
                }
                return res;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Sending

        /// <summary>
        /// POSTs the drug as JSON to the drugs collection of its subcategory, with Basic auth built
        /// from the given credentials.
        /// </summary>
        public static async Task<bool> PostDrug(Drug drug, string username, string password)
        {
            try
            {
               using (HttpClient client = new HttpClient())
               {
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes($"{username}:{password}")));



                    // The drug's SystemId, CatId and SubcatId choose the URL. The drug id of 0
                    // keeps it the collection path.
                    string url = DrugsPath(drug.SystemId, drug.CatId, drug.SubcatId, 0);
                    string obj = JsonConvert.SerializeObject(drug);

                    HttpResponseMessage resp = await client.PostAsync(url,
                        new StringContent(obj, Encoding.UTF8, "application/json"));


                    String respStr = await resp.Content.ReadAsStringAsync();

                    // On 201 a numeric response body is taken as the new id and assigned before
                    // the local save. A body that is not a number skips the save, and the result
                    // is still true, as the server created the drug.
                    if (resp.StatusCode == HttpStatusCode.Created && int.TryParse(respStr, out int id))
                    {
                        drug.Id = id;
                        await DatabaseHelper.SaveDrug(drug);
                    }

                    

                    // Only 201 Created counts as success, so a 200 or any other status returns
                    // false. An exception, including one from the local save, also returns false.
                    return resp.StatusCode == HttpStatusCode.Created;
               }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Sends the same authenticated request as UserHelper.Login but touches no storage. It
        /// returns true only for a success status.
        /// </summary>
        public static async Task<bool> CheckUser(string username, string password)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes($"{username}:{password}")));

                    return (await client.GetAsync($"{BASE_URL}/users/login/")).IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        public static async Task<ObservableCollection<Cat>> SearchCats(string title)
        {
            // A blank title returns null without a request.
            if (string.IsNullOrEmpty(title) || string.IsNullOrWhiteSpace(title))
                return null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The title is escaped into the query, so "anti virals" is sent as
                    // title=anti%20virals.
                    string url = $"{BASE_URL}/api/search?entity=cats&title={Uri.EscapeDataString(title)}";

                    HttpResponseMessage resp = await client.GetAsync(url);

                    // An error status gives null, the same as an empty "[]" result.
                    if (!resp.IsSuccessStatusCode)
                        return null;

                    String respStr = await resp.Content.ReadAsStringAsync();

                    return (respStr == "[]") ? null :
                        JsonConvert.DeserializeObject<ObservableCollection<Cat>>(respStr);
                }
            }
            catch
            {
                return null;
            }
        }

        public static async Task<ObservableCollection<Subcat>> SearchSubcats(string title)
        {
            // A blank title returns null without a request.
            if (string.IsNullOrEmpty(title) || string.IsNullOrWhiteSpace(title))
                return null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Same query shape as SearchCats, but with entity=subcats.
                    string url = $"{BASE_URL}/api/search?entity=subcats&title={Uri.EscapeDataString(title)}";

                    HttpResponseMessage resp = await client.GetAsync(url);

                    if (!resp.IsSuccessStatusCode)
                        return null;

                    String respStr = await resp.Content.ReadAsStringAsync();

                    // An error status or an empty array gives null. Any other body is parsed as a
                    // subcategory list.
                    return (respStr == "[]") ? null :
                        JsonConvert.DeserializeObject<ObservableCollection<Subcat>>(respStr);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
