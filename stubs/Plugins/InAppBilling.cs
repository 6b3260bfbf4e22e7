// Stand-in for Plugin.InAppBilling (the phone's store billing): sells the products in products.json beside it and answers unpaid unless a test's own call has set a purchase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled, Refunded, Pending, Unknown }

    public enum PurchaseError
    {
        AlreadyOwned, AppStoreUnavailable, BillingUnavailable, DeveloperError, GeneralError, InvalidProduct, ItemUnavailable,
        NotOwned, PaymentInvalid, PaymentNotAllowed, ProductRequestFailed, RestoreFailed, ServiceUnavailable, UserCancelled
    }

    public class InAppBillingPurchaseException : Exception
    {
        public PurchaseError PurchaseError { get; }

        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) => PurchaseError = error;
    }

    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string PurchaseToken { get; set; }
        public string ProductId { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string Payload { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        static readonly List<InAppBillingPurchase> _owned = new();
        static readonly List<InAppBillingProduct> _products = new();
        // The seller's catalogue, as the store holds it.
        static readonly List<InAppBillingProduct> _catalogue = JsonSerializer.Deserialize<List<InAppBillingProduct>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json")));
        static bool _payNext;

        // Test-only: nothing in the app or the host calls these.
        public static void PayNextPurchase() { lock (_owned) _payNext = true; }
        public static void Own(InAppBillingPurchase purchase) { lock (_owned) _owned.Add(purchase); }
        public static void SetProduct(string productId, string price, string currency) { lock (_owned) _products.Add(new InAppBillingProduct { ProductId = productId, LocalizedPrice = price, CurrencyCode = currency }); }
        public static void Reset() { lock (_owned) { _owned.Clear(); _products.Clear(); _payNext = false; } }

        /// <summary>
        /// Always connects here without reaching a store, so billing is never reported unavailable.
        /// </summary>
        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// The item type is ignored here, so in-app products and subscriptions come from the same
        /// list.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            lock (_owned)
                return Task.FromResult<IEnumerable<InAppBillingProduct>>(_catalogue.Concat(_products).Where(p => productIds.Contains(p.ProductId)).ToList());
        }

        // The verifier is not run: the only purchases here are ones a test's own call set, which stand behind that check.
        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase)
        {
            lock (_owned)
            {
                var pay = _payNext;
                _payNext = false;
                if (_owned.Exists(p => p.ProductId == productId))
                    throw new InAppBillingPurchaseException(PurchaseError.AlreadyOwned);
                if (!pay)
                    throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
                var purchase = new InAppBillingPurchase
                {
                    Id = "GPA." + Guid.NewGuid(), PurchaseToken = Guid.NewGuid().ToString("N"), ProductId = productId,
                    Payload = payload, State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow
                };
                _owned.Add(purchase);
                return purchase;
            }
        }

        /// <summary>
        /// The item type and verifier are ignored here and every owned purchase is returned, where
        /// the plugin drops purchases its verifier rejects.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase)
        {
            lock (_owned)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_owned.ToList());
        }

        public static class InAppBillingSecurity
        {
            /// <summary>
            /// Returns the key unchanged, where the plugin transforms each character with i.
            /// </summary>
            public static string TransformString(string key, int i) => key;

            /// <summary>
            /// Always false here, where the plugin checks the signature of the signed data against
            /// the public key.
            /// </summary>
            public static bool VerifyPurchase(string publicKey, string signedData, string signature) => false;
        }
    }
}
