/*
 * Request and reply types for syncing several vehicles at once. The request collects one
 * ServerUpdatePayload per vehicle, and the reply returns a success flag and a list of strings.
 */
using System.Collections.Generic;
using nordaNo.Models;
using Newtonsoft.Json;
using static Operation;

namespace syreFen.Models
{
    public class ServerSyncPayload : ServerPayload
    {
        /// <summary>
        /// Public field initialized to an empty list, so AddPayload can be called straight away and
        /// an unused payload serializes an empty array.
        /// </summary>
        [JsonProperty]
        public List<ServerUpdatePayload> Payloads = new List<ServerUpdatePayload>();

        /// <summary>
        /// Same argument rules as ServerUpdatePayload: the purchase wins over the key, and the car
        /// must not be null.
        /// </summary>
        public void AddPayload(Purchase purchase, string key, Car car)
        {
            Payloads.Add(new ServerUpdatePayload(purchase, key, car));
        }
    }

    public class ServerSyncResponse: ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }

        [JsonProperty]
        public List<string> Payloads { get; set; }
    }
}
