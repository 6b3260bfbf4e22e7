/*
 * JSON payload that pairs a VIN with a freshly generated id.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;

namespace syreFen.Models
{
    public class PurchasePayload
    {
        [JsonProperty]
        public string Id { get; private set; }

        [JsonProperty]
        public string VIN { get; private set; }

        public PurchasePayload(string vin)
        {
            // A new GUID is created on each construction, so two payloads for the same VIN get
            // different Ids.
            Id = Guid.NewGuid().ToString();
            VIN = vin;
        }
    }
}
