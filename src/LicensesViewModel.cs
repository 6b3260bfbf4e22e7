/*
 * Keeps an observable list of licenses for a bound view: LoadItemsCommand refills Items from a
 * data store resolved through the service locator, AddItemCommand adds to Items and then to the
 * store, and OpenWebCommand opens a fixed page in the browser.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Share;
namespace syreFen
{
    public class LicensesViewModel : BaseViewModel
    {
        public ObservableCollection<Models.License> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command AddItemCommand { get; set; }
        public IDataStore<Models.License> DataStore = ServiceLocator.Instance.Get<IDataStore<Models.License>>();
        public LicensesViewModel()
        {
            Title = "Licenses";
            Items = new ObservableCollection<Models.License>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            AddItemCommand = new Command<Models.License>(async (item) => await AddItem(item));
            OpenWebCommand = new Command(() => { CrossShare.Current.OpenBrowser("https://portal.example/garage"); });
        }

        public ICommand OpenWebCommand { get; }

        //This task populates the list with information from DataStore, not static resources.
        async Task ExecuteLoadItemsCommand()
        {
            // A load started while another is still running returns at once, so Items is not
            // refilled twice at the same time.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Items is emptied before the fetch, so it stays empty if GetItemsAsync throws.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                // Reset in finally so that a failed load does not block later loads.
                IsBusy = false;
            }
        }


        async Task AddItem(Models.License item) 
        {
            Items.Add(item);
            await DataStore.AddItemAsync(item);
        }
    }
}
