/*
 * Batch purchase check. The request holds one entry per purchase, with its order id, token,
 * product id and VIN. The reply returns one entry per result, giving a verification outcome and
 * the server's stored vehicle record for that purchase.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using nordaNo.Models;
using static Operation;

namespace syreFen.Models
{
    public class ServerVerifyPayload : ServerPayload
    {
        /// <summary>
        /// Public field initialized to an empty list, so entries can be added without any setup.
        /// </summary>
        [JsonProperty]
        public List<ServerVerifyPayloadPayload> Payloads = new List<ServerVerifyPayloadPayload>();

        public void AddPayload(string orderId, string purchaseToken, string productId, string vin)
        {
            Payloads.Add(new ServerVerifyPayloadPayload(orderId, purchaseToken, productId, vin));
        }
    }

    /// <summary>
    /// One purchase to verify, identified by its store identifiers and the VIN it was bought for.
    /// </summary>
    public class ServerVerifyPayloadPayload
    {
        [JsonProperty]
        public string OrderId { get; private set; }

        [JsonProperty]
        public string PurchaseToken { get; private set; }

        [JsonProperty]
        public string ProductId { get; private set; }

        [JsonProperty]
        public string VIN { get; private set; }

        public ServerVerifyPayloadPayload(string orderId, string purchaseToken, string productId, string vin)
        {
            OrderId = orderId;
            PurchaseToken = purchaseToken;
            ProductId = productId;
            VIN = vin;
        }
    }

    public class ServerVerifyResponse : ServerResponse
    {
        [JsonProperty]
        public List<ServerVerifyResponsePayload> Payloads { get; set; }
    }

    /// <summary>
    /// One verification result. Success is a ServerVerifySuccess value rather than a bool, so it
    /// can express more than two outcomes.
    /// </summary>
    public class ServerVerifyResponsePayload
    {
        [JsonProperty]
        public ServerVerifySuccess Success { get; set; }

        [JsonProperty]
        public string OrderId { get; set; }

        [JsonProperty]
        public string PurchaseToken { get; set; }

        [JsonProperty]
        public string ProductId { get; set; }

        [JsonProperty]
        public string VIN { get; set; }

        [JsonProperty]
        public string Variant { get; set; }

        [JsonProperty]
        public string ZB { get; set; }

        /// <summary>
        /// Json.NET still fills properties with private setters during deserialization, because
        /// they carry [JsonProperty].
        /// </summary>
        [JsonProperty]
        public int SGBD { get; private set; }

        [JsonProperty]
        public List<string> XWE { get; private set; }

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
        public string Fingerprint { get; private set; }

        [JsonProperty]
        public string PartNo { get; set; }

        [JsonProperty]
        public string SerialNo { get; set; }

        [JsonProperty]
        public DateTime Updated { get; set; }
    }
}
