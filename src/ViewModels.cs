/*
 * Backs the app's list and account pages: each view model sets its page Title and exposes the
 * collections and commands a page binds to. For cars and tools, LoadItemsCommand clears Items and
 * then refills it, so running it again replaces rows instead of duplicating them; cars come from
 * Cars.GetCars and tools from the bundled tools.json asset. AddCar updates a car in place by VIN,
 * and the login page's commands only open portal pages in the browser.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Newtonsoft.Json;
using Plugin.Share;
using syreFen.Models;

namespace syreFen
{
    public class CarsViewModel : BaseViewModel
    {
        public ObservableCollection<Car> Items { get; } = new ObservableCollection<Car>();
        public Command LoadItemsCommand { get; }

        public CarsViewModel()
        {
            Title = "Cars";
            LoadItemsCommand = new Command(() =>
            {
                Items.Clear();
                foreach (var car in Cars.GetCars())
                    Items.Add(car);
            });
        }

        /// <summary>
        /// Replaces the row with the same VIN, or adds a new one.
        /// </summary>
        public void AddCar(Car car)
        {
            // VINs are compared with ordinal ==, so case counts, and only the first matching row
            // is replaced.
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].VIN == car.VIN)
                {
                    // Assigning through the indexer raises a Replace change, so a bound list
                    // redraws that row in place.
                    Items[i] = car;
                    return;
                }
            }
            Items.Add(car);
        }
    }

    public class ToolsViewModel : BaseViewModel
    {
        public ObservableCollection<Tool> Items { get; } = new ObservableCollection<Tool>();
        public Command LoadItemsCommand { get; }

        public ToolsViewModel()
        {
            Title = "Tools";
            LoadItemsCommand = new Command(() =>
            {
                Items.Clear();
                // The whole asset is parsed as a JSON array of Tool before any row is added, so a
                // parse error leaves Items empty.
                using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open("tools.json")))
                    foreach (var tool in JsonConvert.DeserializeObject<List<Tool>>(reader.ReadToEnd()))
                        Items.Add(tool);
            });
        }
    }

    public class FlashViewModel : BaseViewModel
    {
        public FlashViewModel()
        {
            Title = "Flash";
        }
    }

    public class AccountLoginViewModel : BaseViewModel
    {
        public AccountLoginViewModel()
        {
            Title = "Account";
            SignupWebCommand = new Command(() => { CrossShare.Current.OpenBrowser("https://portal.example/signup"); });
            ForgotWebCommand = new Command(() => { CrossShare.Current.OpenBrowser("https://portal.example/forgot"); });
        }

        public ICommand SignupWebCommand { get; }
        public ICommand ForgotWebCommand { get; }
    }

    public class AccountRedeemViewModel : BaseViewModel
    {
        public AccountRedeemViewModel()
        {
            Title = "Redeem";
        }
    }
}
