/*
 * Keeps login state in Xamarin.Essentials SecureStorage under three keys: username, password and
 * an "isloggedin" flag. Login stores the credentials first, then checks them with HTTP Basic auth
 * against BASE_URL/users/login/, and sets or removes the flag depending on the response.
 * IsUserLoggedIn asks for all three entries to be present and for the flag to be exactly "true".
 * Logout clears the storage, and the two getters return the stored credentials for calls that take
 * them, such as WebHelper.PostDrug.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Quatefen.Helpers
{
    public class UserHelper
    {
        private static readonly string USERNAME_KEY = "username";
        private static readonly string PASSWORD_KEY = "password";
        private static readonly string IS_LOGGEDIN_KEY = "isloggedin";

        public static async Task<bool> IsUserLoggedIn()
        {
            try
            {
                string username = await SecureStorage.GetAsync(USERNAME_KEY);
                string password = await SecureStorage.GetAsync(PASSWORD_KEY);
                string isLoggedin = await SecureStorage.GetAsync(IS_LOGGEDIN_KEY);
                // A missing or empty entry means logged out, and so does any storage exception
                // caught below. Only the exact string "true" counts as logged in.
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(isLoggedin))
                    return false;
                else return isLoggedin == "true";
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static async Task<bool> Login(string un, string pw)
        {
            try
            {
                // With an empty username or password, nothing is stored and no request is sent.
                if (string.IsNullOrEmpty(un) || string.IsNullOrEmpty(pw))
                    return false;
                else
                {
                    // The credentials are saved before the server check, so after a rejected login
                    // they stay stored while the flag is removed, and IsUserLoggedIn still returns
                    // false.
                    await SecureStorage.SetAsync(USERNAME_KEY, un);
                    await SecureStorage.SetAsync(PASSWORD_KEY, pw);

                    using (HttpClient client = new HttpClient())
                    {
                        // The header value is the base64 of "un:pw" in ASCII; for example, "a:b"
                        // becomes "YTpi". Characters outside ASCII are encoded as '?'.
                        client.DefaultRequestHeaders.Authorization =
                            new AuthenticationHeaderValue("Basic",
                            Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes($"{un}:{pw}")));

                        HttpResponseMessage response = await client.GetAsync($"{WebHelper.BASE_URL}/users/login/");

                        if (response.IsSuccessStatusCode)
                        {
                            await SecureStorage.SetAsync(IS_LOGGEDIN_KEY, "true");
                            return true;

                        }
                        else
                        {
                            SecureStorage.Remove(IS_LOGGEDIN_KEY);
                            return false;
                        }

                    }

                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Logout()
        {
            try
            {
                // RemoveAll deletes every SecureStorage entry of the app, not only the three keys
                // above.
                SecureStorage.RemoveAll();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// SecureStorage returns null for a key it does not hold. Unlike the methods above, this
        /// getter and the next let storage exceptions reach the caller.
        /// </summary>
        public static async Task<string> GetPasswordAsync()
        {
            return await SecureStorage.GetAsync(PASSWORD_KEY);
        }

        public static async Task<string> GetUsernameAsync()
        {
            return await SecureStorage.GetAsync(USERNAME_KEY);
        }
    }
}
