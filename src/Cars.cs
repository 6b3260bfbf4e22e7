/*
 * Holds the saved cars in a list that is read from cars.json on first access and written back
 * whole after each change. SaveCar keeps one entry per VIN and, when asked and an account exists,
 * also posts the car as a Sync. Lookups and changes lock on the list, and GetCars hands out a
 * copy.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using syreFen.Models;

namespace syreFen
{
    /// <summary>
    /// The saved cars, kept as JSON in the app's files folder; account cars are also sent to the
    /// server.
    /// </summary>
    public static class Cars
    {
        private static List<Car> _cars;

        private static List<Car> List
        {
            get
            {
                if (_cars == null)
                {
                    var file = Account.DataFile("cars.json");
                    // A missing file gives an empty list.
                    _cars = File.Exists(file) ? JsonConvert.DeserializeObject<List<Car>>(File.ReadAllText(file)) : new List<Car>();
                }
                return _cars;
            }
        }

        private static void Write()
        {
            File.WriteAllText(Account.DataFile("cars.json"), JsonConvert.SerializeObject(List));
        }

        public static void SaveCar(Car car, bool account)
        {
            lock (List)
            {
                // Removing by VIN first means saving a known car replaces its entry.
                List.RemoveAll(c => c.VIN == car.VIN);
                List.Add(car);
                Write();
            }

            if (account && Account.Exists)
            {
                var payload = new ServerSyncPayload();
                payload.AddPayload(null, Account.Key, car);
                // SaveCar does not wait for this post, and its reply is not read.
                Backend.Post<ServerSyncResponse>(Backend.PostMethod.Sync, payload, Backend.PostType.User);
            }
        }

        public static Car FindCar(string vin)
        {
            lock (List)
                return List.Find(c => c.VIN == vin);
        }

        public static List<Car> GetCars()
        {
            lock (List)
                return new List<Car>(List);
        }

        public static void RemoveAccountCars()
        {
            lock (List)
            {
                // Only cars flagged Account go; cars saved without an account stay.
                List.RemoveAll(c => c.Account);
                Write();
            }
        }
    }
}
