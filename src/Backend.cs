/*
 * Sends a payload as a JSON POST and reads the reply as T. The URL is server_url plus the PostType
 * name, "/" and the PostMethod name, e.g. server_url + "User/Login". A reply with a non-success
 * status, or any exception, gives null instead.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using syreFen.Droid;
using syreFen.Models;

namespace syreFen
{
    /// <summary>
    /// Posts a payload as JSON to the server_url setting + type + "/" + method.
    /// </summary>
    public static class Backend
    {
        public enum PostMethod { Login, Verify, Update, Coding, Purchase, Sync, Redeem, Build }

        public enum PostType { User }

        /// <summary>
        /// One client is shared by all calls; a request over 20 seconds throws and is caught as a
        /// failure.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// Returns the parsed response, or null on any failure.
        /// </summary>
        public static async Task<T> Post<T>(PostMethod method, ServerPayload payload, PostType type) where T : ServerResponse
        {
            try
            {
                // Enum values turn into their names here, so renaming a member changes the
                // endpoint.
                var url = Android.App.Application.Context.Resources.GetString(Resource.String.server_url) + type + "/" + method;
                var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                    return null;
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception)
            {
                // Network errors, timeouts and JSON errors all end here, so callers cannot tell
                // them apart.
                return null;
            }
        }
    }
}
