/*
 * An in-memory IDataStore of licences built from the purchased VINs plus the account's provisioned
 * VINs. GetItems builds the list once, or again when forced. The async methods wrap the
 * synchronous results in completed tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using syreFen.Models;

namespace syreFen.Droid
{
    /// <summary>
    /// The licences the app knows: purchased and provisioned VINs, each with its vehicle decoded
    /// from the VIN.
    /// </summary>
    public class LicenseDataStore : IDataStore<License>
    {
        private readonly List<License> _items = new List<License>();

        public IEnumerable<License> GetItems(bool forceRefresh = false)
        {
            // Rebuilt only when forced or empty, so items added with AddItem stay until the next
            // forced refresh, and an empty store rebuilds on every call.
            if (forceRefresh || _items.Count == 0)
            {
                _items.Clear();
                // Distinct means a VIN that is both purchased and provisioned gives one licence.
                foreach (var vin in Purchases.PurchasedItems().Select(p => p.VIN).Concat(Account.Provisioned).Distinct())
                {
                    var v = new nordaNo.Tools.Vin(vin);
                    // An empty model name gives "-" as the vehicle.
                    _items.Add(new License { VIN = vin, Vehicle = v.GetVehicleModel().Length > 0 ? $"BMW {v.GetVehicleModel()}, {v.GetVehicleBody()}" : "-" });
                }
            }
            return _items;
        }

        public bool AddItem(License item)
        {
            _items.Add(item);
            return true;
        }

        /// <summary>
        /// The &amp;&amp; means a VIN that is not stored returns false and nothing is added.
        /// </summary>
        public bool UpdateItem(License item) => DeleteItem(item.VIN) && AddItem(item);
        public bool DeleteItem(string id) => _items.RemoveAll(x => x.VIN == id) > 0;
        public License GetItem(string id) => _items.Find(x => x.VIN == id);
        public bool ItemExists(string id) => GetItem(id) != null;
        /// <summary>
        /// The count goes through GetItems, so it can trigger a rebuild.
        /// </summary>
        public int GetItemCount() => GetItems().Count();

        public Task<bool> AddItemAsync(License item) => Task.FromResult(AddItem(item));
        public Task<bool> UpdateItemAsync(License item) => Task.FromResult(UpdateItem(item));
        public Task<bool> DeleteItemAsync(string id) => Task.FromResult(DeleteItem(id));
        public Task<License> GetItemAsync(string id) => Task.FromResult(GetItem(id));
        public Task<IEnumerable<License>> GetItemsAsync(bool forceRefresh = false) => Task.FromResult(GetItems(forceRefresh));
        public Task<int> GetItemCountAsync() => Task.FromResult(GetItemCount());
    }
}
