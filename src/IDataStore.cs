/*
 * Declares a generic store of items keyed by a string id, with each operation in both a
 * Task-returning and a blocking form. Add, update and delete report success as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace syreFen
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        bool AddItem(T item);

        Task<bool> UpdateItemAsync(T item);
        bool UpdateItem(T item);

        Task<bool> DeleteItemAsync(string id);
        bool DeleteItem(string id);

        Task<T> GetItemAsync(string id);
        bool ItemExists(string id);
        T GetItem(string id);

        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);        
        IEnumerable<T> GetItems(bool forceRefresh = false);

        Task<int> GetItemCountAsync();
        int GetItemCount();
    }
}
