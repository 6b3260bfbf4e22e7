/*
 * Server reply to a purchase report, echoing the VIN and the purchase identifiers along with a
 * success flag.
 */
using Newtonsoft.Json;

namespace syreFen.Models
{
    public class ServerPurchaseResponse : ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }

        [JsonProperty]
        public string VIN { get; set; }

        [JsonProperty]
        public string OrderId { get; set; }

        [JsonProperty]
        public string PurchaseToken { get; set; }

        [JsonProperty]
        public string ProductId { get; set; }
    }
}
