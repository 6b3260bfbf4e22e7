/*
 * Tracks in-app license purchases per car VIN. LoadPurchases reads the owned store purchases,
 * picks the next product id to sell for each series, fetches prices and asks the backend to verify
 * what is owned. Verified purchases go into a static list that Purchase, UpdatePurchase and
 * UpdateCoding consult. All state is static and shared, including the product ids, the cached
 * prices and a pending retry that makes the next Purchase skip the store. PurchaseVerify supplies
 * the signature check the billing plugin runs on purchases.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.InAppBilling;
using System.Collections.Generic;
using syreFen.Models;
using Plugin.CurrentActivity;

namespace syreFen.Droid
{
    public static class Purchases
    {
        private static readonly string _productIdDefaultESeriesGoogle = "general_license";
        private static readonly string _productIdDefaultFSeriesGoogle = "general_fseries_license";
        /// <summary>
        /// Ids follow the pattern base_suffix. The web ids are base_web, and UpdateNextPurchase may
        /// replace the store ids with base_N.
        /// </summary>
        private static readonly string _productIdTemplate = "{0}_{1}";

        private static string _productIdESeriesGoogle = _productIdDefaultESeriesGoogle;
        private static string _productIdESeriesWeb = string.Format(_productIdTemplate, _productIdDefaultESeriesGoogle, "web");
        private static string _productIdFSeriesGoogle = _productIdDefaultFSeriesGoogle;
        private static string _productIdFSeriesWeb = string.Format(_productIdTemplate, _productIdDefaultFSeriesGoogle, "web");

        /// <summary>
        /// A price is the localized price followed by the currency code. It stays empty until
        /// GetProductPrice fills it, and any empty price makes GetProductPrice query the store
        /// again.
        /// </summary>
        public static string ProductPriceESeriesGoogle { get; private set; } = string.Empty;
        public static string ProductPriceESeriesWeb { get; private set; } = string.Empty;
        public static string ProductPriceFSeriesGoogle { get; private set; } = string.Empty;
        public static string ProductPriceFSeriesWeb { get; private set; } = string.Empty;

        /// <summary>
        /// All three events are raised only by Purchase, with a null sender. OnServerTalkEnd fires
        /// in its finally block, so it also fires on early returns and caught exceptions.
        /// </summary>
        public static EventHandler OnPurchaseStart;
        public static EventHandler OnServerTalkStart;
        public static EventHandler OnServerTalkEnd;

        /// <summary>
        /// LoadPurchases sets this when the backend asks for a retry. While it is set, Purchase
        /// resends this record to the backend instead of making a new store purchase.
        /// </summary>
        public static ServerRetryPayload RetrySyncPurchase { get; private set; }

        /// <summary>
        /// Holds one entry per VIN, because every add is guarded by IsPurchased.
        /// </summary>
        private static readonly List<Purchase> _purchased= new List<Purchase>();

        public static bool IsPurchased(string vin)
        {
            return _purchased.Exists(x => x.VIN.Equals(vin));
        }

        public static Purchase PurchasedItem(string vin)
        {
            return _purchased.Find(x => x.VIN.Equals(vin));
        }

        /// <summary>
        /// Returns the live list itself, so callers see later additions.
        /// </summary>
        public static List<Purchase> PurchasedItems()
        {
            return _purchased;
        }

        /// <summary>
        /// Returns the owned purchase that matches all four values, or null. The VIN comes from the
        /// JSON payload that Purchase writes; an empty payload counts as an empty VIN.
        /// </summary>
        private static InAppBillingPurchase GetPurchase(IEnumerable<InAppBillingPurchase> purchases, string orderId, string purchaseToken, string productId, string vin)
        {
            foreach (var purchase in purchases)
            {
                var v = string.Empty;
                if (purchase.Payload.Length > 0)
                    v = JsonConvert.DeserializeObject<PurchasePayload>(purchase.Payload).VIN;
                if (purchase.Id == orderId && purchase.PurchaseToken == purchaseToken && purchase.ProductId == productId && v == vin)
                    return purchase;
            }

            return null;
        }

        /// <summary>
        /// Picks the next product id for one series. Along the way it adds every owned purchase
        /// whose id starts with the base to the verify payload. The bare base counts as index 1 and
        /// base_N as N; the result is base_(max+1), or the base when none is owned. For example,
        /// owning general_license and general_license_2 gives max 2, so the next id is
        /// general_license_3.
        /// </summary>
        private static string UpdateNextPurchase(string productId, IEnumerable<InAppBillingPurchase> purchases, ServerVerifyPayload payload)
        {
            int maxIndex = 0;
            // len is the base length plus the underscore. For example, general_license has 15
            // characters, so len is 16 and Substring(16) of general_license_2 is "2".
            var len = string.Format(_productIdTemplate, productId, string.Empty).Length;
            foreach (var purchase in purchases)
            {
                if (!purchase.ProductId.StartsWith(productId))
                    continue;

                if (purchase.ProductId.Length > len)
                {
                    var value = Convert.ToInt32(purchase.ProductId.Substring(len));
                    if (value > maxIndex)
                        maxIndex = value;
                }
                else if (purchase.ProductId.Equals(productId))
                    if (maxIndex < 1)
                        maxIndex = 1;

                var v = string.Empty;
                if (purchase.Payload.Length > 0)
                    v = JsonConvert.DeserializeObject<PurchasePayload>(purchase.Payload).VIN;

                payload.AddPayload(purchase.Id, purchase.PurchaseToken, purchase.ProductId, v);
            }

            if (maxIndex > 0)
                return string.Format(_productIdTemplate, productId, maxIndex + 1);

            return productId;
        }

        /// <summary>
        /// Returns false when offline, when the store purchases cannot be read, or when the verify
        /// post returns null. Otherwise it returns true, including when nothing is owned.
        /// </summary>
        public static async Task<bool> LoadPurchases()
        {
            var payload = new ServerVerifyPayload();
            IEnumerable<InAppBillingPurchase> purchases = null;
            if (CrossConnectivity.Current.IsConnected)
                purchases = await GetPurchases();
            if (purchases == null)
                return false;
            // Both calls fill the same payload, so it ends up holding the owned purchases of both
            // series.
            _productIdESeriesGoogle = UpdateNextPurchase(_productIdDefaultESeriesGoogle, purchases, payload);
            _productIdFSeriesGoogle = UpdateNextPurchase(_productIdDefaultFSeriesGoogle, purchases, payload);

            // This runs after the ids are updated, so the first call that queries the store uses
            // the new next-sale ids.
            await GetProductPrice();

            if (payload.Payloads.Count == 0) // we have so far verified our purchases, no need to go any further
                return true;

            var response = await Backend.Post<ServerVerifyResponse>(Backend.PostMethod.Verify, payload, Backend.PostType.User);
            if (response == null)
                return false;

            // Entries marked None are skipped, and so are entries whose order, token and product
            // do not match one sent in this request.
            foreach (var verify in response.Payloads)
            {
                if (verify.Success == ServerVerifySuccess.None)
                    continue;

                if (payload.Payloads.Find(x => x.OrderId == verify.OrderId && x.PurchaseToken == verify.PurchaseToken && x.ProductId == verify.ProductId) == null)
                    continue;

                // A retry entry only stores the pending resend and is not recorded as purchased.
                // If several entries ask for a retry, the last one wins.
                if (verify.Success == ServerVerifySuccess.Retry)
                {
                    var purchase = GetPurchase(purchases, verify.OrderId, verify.PurchaseToken, verify.ProductId, verify.VIN);
                    RetrySyncPurchase = new ServerRetryPayload(verify.VIN, verify.OrderId, verify.PurchaseToken, verify.ProductId, purchase.TransactionDateUtc);
                    continue;
                }

                if (!IsPurchased(verify.VIN))
                    _purchased.Add(new Purchase(verify.VIN, verify.OrderId, verify.PurchaseToken, verify.ProductId));

                if (Operation.Car.Connected && Operation.Car.Details.VIN.Equals(verify.VIN))
                {
                    if (BaseFragment.Active != BaseFragment.BaseFragmentType.Flash)
                        BaseFragment.ShowFlash();
                    ToolsFragment.HideStatus();
                    ToolsFragment.EnableButtons(true);
                }

                // A missing car, or one whose LastUpdated is still DateTime.MinValue, is
                // overwritten. A local time equal to the server's time is also overwritten.
                var car = Cars.FindCar(verify.VIN);
                // Only update the local list if the cloud values are more current
                if (car != null && car.LastUpdated != DateTime.MinValue)
                    if (car.LastUpdated > verify.Updated)
                        continue;

                Cars.SaveCar(new Car
                {
                    VIN = verify.VIN,
                    Variant = verify.Variant, 
                    ZB = verify.ZB, 
                    SGBD = verify.SGBD, 
                    XWE = verify.XWE,
                    Compatibility = verify.Compatibility,
                    Uptodate = verify.Uptodate,
                    FlashMode = verify.FlashMode,
                    CodingBackup = verify.CodingBackup,
                    Coding = verify.Coding,
                    Fingerprint = verify.Fingerprint,
                    PartNo = verify.PartNo,
                    SerialNo = verify.SerialNo,
                    LastUpdated = verify.Updated
                }, false);
            }

            return true;
        }

        /// <summary>
        /// UpdatePurchase and UpdateCoding each post the connected car's details together with its
        /// recorded purchase. Each returns false when the VIN has no recorded purchase or the
        /// response is null, and otherwise the backend's success flag.
        /// </summary>
        public static async Task<bool> UpdatePurchase()
        {
            var car = Operation.Car.Details;
            if (!IsPurchased(car.VIN))
                return false;

            var purchase = PurchasedItem(car.VIN);
            var payload = new ServerUpdatePayload(purchase, null, car);
            var response = await Backend.Post<ServerUpdateResponse>(Backend.PostMethod.Update, payload, Backend.PostType.User);

            if (response == null)
                return false;

            return response.Success;
        }

        public static async Task<bool> UpdateCoding()
        {
            var car = Operation.Car.Details;
            if (!IsPurchased(car.VIN))
                return false;

            var purchase = PurchasedItem(car.VIN);
            var payload = new ServerCodingPayload(purchase, null, car);
            var response = await Backend.Post<ServerCodingResponse>(Backend.PostMethod.Coding, payload, Backend.PostType.User);

            if (response == null)
                return false;

            return response.Success;
        }

        /// <summary>
        /// Returns true at once only when all four prices are cached. A product the store leaves
        /// out keeps its price empty, so the next call queries again. Any exception yields false,
        /// and the finally block disconnects on every path after the cache check.
        /// </summary>
        public static async Task<bool> GetProductPrice()
        {
            if (!string.IsNullOrEmpty(ProductPriceESeriesGoogle) && !string.IsNullOrEmpty(ProductPriceESeriesWeb) && !string.IsNullOrEmpty(ProductPriceFSeriesGoogle) && !string.IsNullOrEmpty(ProductPriceFSeriesWeb))
                return true;

            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                    return false;

                var productIds = new[] { _productIdESeriesGoogle, _productIdESeriesWeb, _productIdFSeriesGoogle, _productIdFSeriesWeb };
                var purchasedProducts = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                if (purchasedProducts == null)
                    return false;

                foreach (var product in purchasedProducts)
                {
                    if (product.ProductId.Equals(_productIdESeriesGoogle))
                        ProductPriceESeriesGoogle = product.LocalizedPrice + product.CurrencyCode;
                    else if (product.ProductId.Equals(_productIdESeriesWeb))
                        ProductPriceESeriesWeb = product.LocalizedPrice+ product.CurrencyCode;
                    else if (product.ProductId.Equals(_productIdFSeriesGoogle))
                        ProductPriceFSeriesGoogle = product.LocalizedPrice + product.CurrencyCode;
                    else if (product.ProductId.Equals(_productIdFSeriesWeb))
                        ProductPriceFSeriesWeb = product.LocalizedPrice + product.CurrencyCode;
                }

                return  true;
            }
            catch (Exception)
            { }
            finally
            {
                await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Buys a license for one VIN and registers it with the backend. It returns null when the
        /// store connection fails, the purchase is not in the Purchased state, or the response is
        /// null or unsuccessful. It also returns null when the response names another VIN or an
        /// exception is caught.
        /// </summary>
        public static async Task<ServerPurchaseResponse> Purchase(string vin, PurchaseSeries series)
        {
            bool connected = false;

            try
            {
                InAppBillingPurchase purchase;
                DateTime purchased;

                // A new purchase writes the VIN into the JSON payload so that GetPurchase and
                // UpdateNextPurchase can read it back later. Series value 0 buys the E id, and any
                // other value buys the F id.
                if (RetrySyncPurchase == null)
                {
                    OnPurchaseStart?.Invoke(null, EventArgs.Empty);

                    connected = await CrossInAppBilling.Current.ConnectAsync();
                    if (!connected)
                        return null;

                    // A new purchase sends the device time taken just before PurchaseAsync. A
                    // retry sends the stored transaction time instead.
                    purchased = DateTime.UtcNow;

                    purchase = await CrossInAppBilling.Current.PurchaseAsync((int)series == 0 ? _productIdESeriesGoogle : _productIdFSeriesGoogle, ItemType.InAppPurchase, JsonConvert.SerializeObject(new PurchasePayload(vin)), new PurchaseVerify());
                    if (purchase.State != PurchaseState.Purchased)
                        return null;
                }
                else
                {
                    purchase = RetrySyncPurchase;
                    purchased = purchase.TransactionDateUtc;
                }

                OnServerTalkStart?.Invoke(null, EventArgs.Empty);

                var response = await Backend.Post<ServerPurchaseResponse>(Backend.PostMethod.Purchase, new ServerPurchasePayload(purchase.Id, purchase.PurchaseToken, purchase.ProductId, purchased), Backend.PostType.User);
                if (response == null)
                {
                    return null;
                }

                if (!response.Success || !response.VIN.Equals(vin))
                {
                    return null;
                }

                // Only a success confirmed for this exact VIN reaches this point. The connected
                // car is saved locally when it is the one just bought.
                if (!IsPurchased(vin))
                    _purchased.Add(new Purchase(vin, purchase.Id, purchase.PurchaseToken, purchase.ProductId));

                if (Operation.Car.Details.VIN.Equals(vin))
                    Cars.SaveCar(Operation.Car.Details, false);

                return response;
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Disconnects only if this call connected, which never happens on the retry path.
                if (connected)
                    await CrossInAppBilling.Current.DisconnectAsync();

                OnServerTalkEnd?.Invoke(null, EventArgs.Empty);
            }

            return null;
        }

        /// <summary>
        /// Returns the owned in-app purchases, passing PurchaseVerify for the signature check. It
        /// returns null when the store cannot be reached or throws.
        /// </summary>
        public static async Task<IEnumerable<InAppBillingPurchase>> GetPurchases()
        {
            bool connected = false;

            try
            {
                connected = await CrossInAppBilling.Current.ConnectAsync();

                if (!connected)
                    return null;

                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase, new PurchaseVerify());

                return purchases;
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (connected)
                    await CrossInAppBilling.Current.DisconnectAsync();
            }

            return null;
        }

        /// <summary>
        /// Maps each billing error code to a readable message; codes not listed fall back to the
        /// exception's own text.
        /// </summary>
        private static string GetPurchaseError(InAppBillingPurchaseException purchaseError)
        {
            switch (purchaseError.PurchaseError)
            {
                case PurchaseError.AlreadyOwned:
                    return "Product already owned, consume item";

                case PurchaseError.AppStoreUnavailable:
                    return "App store unavailable on device";

                case PurchaseError.BillingUnavailable:
                    return "Billing system unavailable";

                case PurchaseError.DeveloperError:
                    return "Developer issue";

                case PurchaseError.GeneralError:
                    return "Other error";

                case PurchaseError.InvalidProduct:
                    return "The requested product is invalid";

                case PurchaseError.ItemUnavailable:
                    return "Product sku not available";

                case PurchaseError.NotOwned:
                    return "Product not owned";

                case PurchaseError.PaymentInvalid:
                    return "One of the payment parameters was not recognized by app store";

                case PurchaseError.PaymentNotAllowed:
                    return "User is not allowed to authorize payments";

                case PurchaseError.ProductRequestFailed:
                    return "The product request failed";

                case PurchaseError.RestoreFailed:
                    return "Restoring the transaction failed";

                case PurchaseError.ServiceUnavailable:
                    return "Network connection is down";

                case PurchaseError.UserCancelled:
                    return "User cancelled the purchase";

                default:
                    return purchaseError.ToString();
            }
        }
    }

    /// <summary>
    /// Builds the key by passing the three stored parts through the plugin's TransformString, each
    /// with its own index, and joining the results in order. The plugin's VerifyPurchase then
    /// checks the signed data and signature against that key.
    /// </summary>
    public class PurchaseVerify : Plugin.InAppBilling.IInAppBillingVerifyPurchase
    {
        private const string _key1 = "LHHCHk@OCfjpijhF8v1C@PDG@@NB@P9@LHHCBfJB@PD@4kn[y*y31cieuOes3@uk`SmpsLc3epU[g0QMWNcV[[@RCHgK5WMLDPi304[e";
        private const string _key2 = "onD2gZU7GJkx0Z{`oNAAeW{gHrAkiTlQFUcC7x:je6FCOWD4W4-Uktupx3VwJIumgZ[t4zdRnX@CPK76AHWe3N-D2lrvPn-T6TZw5JeWgRItPqoma`WSQjo3{h7pcEa7faoN[oqvv[pIGkHOH@KfVD0vE50`@gUJ`d4;;meWrJeptG";
        private const string _key3 = "0M1t06MJPujjD7;uWnAaQIHW:{7NoLNAPK37yZHdYN3;0Jlmd,M3YOJ;{;ekWIN3w@a3t@VuG`5PnZS6w`w7qkKn7@sp1MzT[hPPW[nWGJptJGBRBA";

        public System.Threading.Tasks.Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null) {
            var key = Plugin.InAppBilling.InAppBillingImplementation.InAppBillingSecurity.TransformString(_key1, 1) + Plugin.InAppBilling.InAppBillingImplementation.InAppBillingSecurity.TransformString(_key2, 2) + Plugin.InAppBilling.InAppBillingImplementation.InAppBillingSecurity.TransformString(_key3, 3);
            return System.Threading.Tasks.Task.FromResult(Plugin.InAppBilling.InAppBillingImplementation.InAppBillingSecurity.VerifyPurchase(key, signedData, signature));
        }
    }
}
