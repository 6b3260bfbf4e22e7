/*
 * Request payload that reports a store purchase together with a snapshot of the connected car's
 * details. The constructor copies the order id, token, product id and purchase time from its
 * arguments. It then copies every vehicle field from the shared Operation.Car.Details, so that
 * object must be populated before construction. The values are fixed when the payload is built and
 * are not updated later.
 */
using nordaNo.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace syreFen.Models
{
    public class ServerPurchasePayload : ServerPayload
    {
        [JsonProperty]
        public string OrderId { get; private set; }

        [JsonProperty]
        public string PurchaseToken { get; private set; }

        [JsonProperty]
        public string ProductId { get; private set; }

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
        public CompatibilityCheck Compatibility { get; set; }

        [JsonProperty]
        public bool Uptodate { get; private set; }

        [JsonProperty]
        public DateTime CodingBackup { get; private set; }

        [JsonProperty]
        public string Coding { get; private set; }

        [JsonProperty]
        public string Fingerprint { get; private set; }

        [JsonProperty]
        public string PartNo { get; private set; }

        [JsonProperty]
        public string SerialNo { get; private set; }

        [JsonProperty]
        public DateTime Purchased { get; private set; }

        [JsonProperty]
        public Models.PurchaseOrigin Origin { get; private set; }

        public ServerPurchasePayload(string orderId, string purchaseToken, string productId, DateTime purchased)
        {
            OrderId = orderId;
            PurchaseToken = purchaseToken;
            ProductId = productId;

            // This reads shared application state, not an argument. If Details is null, the next
            // line throws.
            var d = Operation.Car.Details;

            VIN = d.VIN;
            Variant = d.Variant;
            ZB = d.ZB;
            SGBD = d.SGBD;
            // XWE is assigned by reference, so the payload and the car details share the same
            // list.
            XWE = d.XWE;
            Compatibility = d.Compatibility;
            Uptodate = d.Uptodate;
            CodingBackup = d.CodingBackup;
            Coding = d.Coding;
            Fingerprint = d.Fingerprint;
            PartNo = d.PartNo;
            SerialNo = d.SerialNo;

            Purchased = purchased;
            // The origin is always Google here, whatever the purchase actually was.
            Origin = PurchaseOrigin.Google;
        }
    }
}
