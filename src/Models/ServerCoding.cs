/*
 * Request and reply types for sending a car's coding to the server. The payload carries either
 * purchase details or a key, together with the car's VIN, coding and backup time, and the reply
 * reports success.
 */
using Newtonsoft.Json;
using System;
using nordaNo.Models;

namespace syreFen.Models
{
    public class ServerCodingResponse : ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }
    }

    public class ServerCodingPayload : ServerPayload
    {
        [JsonProperty]
        public string OrderId { get; private set; }

        [JsonProperty]
        public string PurchaseToken { get; private set; }

        [JsonProperty]
        public string ProductId { get; private set; }

        [JsonProperty]
        public string Key { get; private set; }

        [JsonProperty]
        public string VIN { get; private set; }

        [JsonProperty]
        public DateTime CodingBackup { get; private set; }

        [JsonProperty]
        public string Coding { get; private set; }

        public ServerCodingPayload(Purchase purchase, string key, Car car)
        {
            // A purchase takes precedence: when one is given, the key is ignored. When both are
            // null, none of the four credential fields is set and they serialize as null.
            if (purchase != null)
            {
                OrderId = purchase.OrderId;
                PurchaseToken = purchase.PurchaseToken;
                ProductId = purchase.ProductId;
            }
            else if (key != null)
            {
                Key = key;
            }

            // The car must not be null, because its fields are read unconditionally.
            VIN = car.VIN;
            CodingBackup = car.CodingBackup;
            Coding = car.Coding;
        }
    }

}
