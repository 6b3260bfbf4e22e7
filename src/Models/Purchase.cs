/*
 * Immutable record of a store purchase: the VIN it applies to and the order id, token and product
 * id. ServerCodingPayload and ServerUpdatePayload copy these values from it.
 */
namespace syreFen.Models
{
    public class Purchase
    {
        public string VIN { get; private set; }

        public string OrderId { get; private set; }

        public string PurchaseToken { get; private set; }

        public string ProductId { get; private set; }

        public Purchase(string vin, string orderId, string purchaseToken, string productId)
        {
            VIN = vin;
            OrderId = orderId;
            PurchaseToken = purchaseToken;
            ProductId = productId;
        }
    }
}
