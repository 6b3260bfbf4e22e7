/*
 * Request and reply types for updating one vehicle's record on the server. The payload takes
 * credentials from a purchase or a key and copies identity and flash fields from the car. Unlike
 * ServerCodingPayload, it carries no coding or coding backup.
 */
using System.Collections.Generic;
using nordaNo.Models;
using Newtonsoft.Json;
using static Operation;

namespace syreFen.Models
{
    public class ServerUpdateResponse : ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }
    }

    public class ServerUpdatePayload : ServerPayload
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
        public string Variant { get; private set; }

        [JsonProperty]
        public string ZB { get; private set; }

        [JsonProperty]
        public int SGBD { get; private set; }

        [JsonProperty]
        public List<string> XWE { get; private set; }

        [JsonProperty]
        public bool Uptodate { get; private set; }

        [JsonProperty]
        public FlashOption FlashMode { get; private set; }

        [JsonProperty]
        public string Fingerprint { get; private set; }

        [JsonProperty]
        public string PartNo { get; private set; }

        [JsonProperty]
        public string SerialNo { get; private set; }

        public ServerUpdatePayload(Purchase purchase, string key, Car car)
        {
            // A purchase takes precedence over a key. With both null, none of the credential
            // fields is set.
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

            // The car must not be null. XWE is copied by reference, so the payload shares that
            // list with the car.
            VIN = car.VIN;
            Variant = car.Variant;
            ZB = car.ZB;
            SGBD = car.SGBD;
            XWE = car.XWE;
            Uptodate = car.Uptodate;
            FlashMode = car.FlashMode;
            Fingerprint = car.Fingerprint;
            PartNo = car.PartNo;
            SerialNo = car.SerialNo;
        }
    }
}
