/*
 * Downloads a JSON document from a fixed update address and returns the value stored under the
 * given app key as a string, or an empty string when anything fails.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace WelmeTix
{
    public class ActualVersion
    {
        #region Fields (1)

        private static readonly HttpClient client = new HttpClient();

        #endregion Fields

        #region Methods (1)

        // Public Methods (1) 

        public static async Task<String> Get(string app)
        {
            try
            {
                string response = await client.GetStringAsync("http://updates.example/app-versions.html");

                dynamic JSON = JsonConvert.DeserializeObject(response);
                return JSON[app].ToString();
            }
            catch (Exception)
            {
                // Network errors, unparsable JSON and a missing key all land here, since a missing
                // key yields null and calling ToString on it throws.
                return "";
            }
        }

        #endregion Methods
    }
}
