/*
 * Request and reply types for redeeming a key for a vehicle series. The payload takes the key and
 * series from its arguments and the vehicle fields from the current car details. When no current
 * details exist, it uses the last known car instead. The reply reports success and the updated
 * redeemable counts per series.
 */
using System;
using System.Collections.Generic;
using nordaNo.Models;
using Newtonsoft.Json;
using static Operation;

namespace syreFen.Models
{
    public class ServerRedeemPayload : ServerPayload
    {
        [JsonProperty]
        public string Key { get; private set; }

        [JsonProperty]
        public Vehicle.VehicleSeries VehicleSeries { get; private set; }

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

        public ServerRedeemPayload(string key, Vehicle.VehicleSeries series)
        {
            Key = key;
            VehicleSeries = series;

            // When the current details are null, the last known car is used. If both are null, the
            // next line throws.
            var d = Operation.Car.Details ?? Operation.LastCar;

            VIN = d.VIN;
            Variant = d.Variant;
            ZB = d.ZB;
            SGBD = d.SGBD;
            // XWE is assigned by reference, so the payload and the source details share the same
            // list.
            XWE = d.XWE;
            Compatibility = d.Compatibility;
            Uptodate = d.Uptodate;
            CodingBackup = d.CodingBackup;
            Coding = d.Coding;
            Fingerprint = d.Fingerprint;
            PartNo = d.PartNo;
            SerialNo = d.SerialNo;

            // The redemption time is the moment the payload is constructed, in UTC, not a time
            // supplied by the caller.
            Purchased = DateTime.UtcNow;
            // Redemptions are always tagged with the Web origin, unlike store purchases.
            Origin = PurchaseOrigin.Web;
        }
    }

    public class ServerRedeemResponse : ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }

        [JsonProperty]
        public string VIN { get; set; }

        [JsonProperty]
        public string Key { get; set; }
        
        [JsonProperty]
        public int RedeemableESeries { get; set; }

        [JsonProperty]
        public int RedeemableFSeries { get; set; }
    }
}
