/*
 * Rebuilds an in-app billing purchase from stored values so that it can be retried, keeping the
 * VIN alongside it.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using Plugin.InAppBilling;

namespace syreFen.Models
{
    public class ServerRetryPayload : InAppBillingPurchase
    {
        public string VIN { get; private set; }

        public ServerRetryPayload(string vin, string orderId, string purchaseToken, string productId, DateTime purchased)
        {
            VIN = vin;
            // The order id is stored in the base class's Id property.
            Id = orderId;
            PurchaseToken = purchaseToken;
            ProductId = productId;
            TransactionDateUtc = purchased;
        }
    }
}
