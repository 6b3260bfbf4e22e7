/*
 * Login request and reply types. The request sends an email with either a hashed password or a raw
 * key, plus the purchase origin. The reply returns a success flag, account details, redeemable
 * counts, provisions and one ServerLoginResponsePayload per vehicle stored on the server.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using nordaNo.Models;
using static Operation;
using nordaNo.Tools;

namespace syreFen.Models
{
    public class ServerLoginPayload : ServerPayload
    {
        [JsonProperty]
        public string Email { get; private set; }

        /// <summary>
        /// Backing field for Password. Starting at the empty string means Password serializes as ""
        /// until it is set.
        /// </summary>
        private string _password = string.Empty;

        [JsonProperty]
        public string Password {
            get => _password;
            private set {
                // A non-empty password is hashed twice: MD5 of the plain text, then MD5 of a fixed
                // prefix joined to that first hash. Only this final hash is stored and serialized.
                // An empty string stays empty, and null would throw on Length.
                if (value.Length > 0)
                {
                    _password = Strings.MD5("bm$" + Strings.MD5(value));
                } else
                {
                    _password = string.Empty;
                }
            }
        }

        [JsonProperty]
        public string Key { get; private set; }

        [JsonProperty]
        public PurchaseOrigin Origin { get; private set; }

        public ServerLoginPayload(string email, string password, bool key, PurchaseOrigin origin)
        {
            Email = email;
            // In key mode the password argument is sent unchanged as Key. The backing field is set
            // directly to null, which skips the hashing setter so that Password serializes as null
            // instead of "".
            if (key)
            {
                Key = password;
                _password = null;
            } else
            {
                Password = password;
            }
            Origin = origin;
        }
    }

    public class ServerLoginResponse : ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }

        [JsonProperty]
        public List<ServerLoginResponsePayload> Payloads { get; set; }

        [JsonProperty]
        public string Key { get; set; }

        [JsonProperty]
        public int Id { get; set; }

        [JsonProperty]
        public string Email { get; set; }

        [JsonProperty]
        public int RedeemableESeries { get; set; }

        [JsonProperty]
        public int RedeemableFSeries { get; set; }

        [JsonProperty]
        public List<string> Provisions { get; set; }

        [JsonProperty]
        public string Name { get; set; }
    }

    /// <summary>
    /// Per-vehicle record in the login reply, holding the vehicle's identity, compatibility, flash
    /// state, coding backup and last update time.
    /// </summary>
    public class ServerLoginResponsePayload
    {
        [JsonProperty]
        public string VIN { get; set; }

        [JsonProperty]
        public string Variant { get; set; }

        [JsonProperty]
        public string ZB { get; set; }

        [JsonProperty]
        public int SGBD { get; set; }

        [JsonProperty]
        public List<string> XWE { get; set; }

        [JsonProperty]
        public CompatibilityCheck Compatibility { get; set; }

        [JsonProperty]
        public bool Uptodate { get; set; }

        [JsonProperty]
        public FlashOption FlashMode { get; set; }

        [JsonProperty]
        public DateTime CodingBackup { get; set; }

        [JsonProperty]
        public string Coding { get; set; }

        [JsonProperty]
        public string Fingerprint { get; set; }

        [JsonProperty]
        public string PartNo { get; set; }

        [JsonProperty]
        public string SerialNo { get; set; }

        [JsonProperty]
        public DateTime Updated { get; set; }
    }
}
