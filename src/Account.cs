/*
 * Keeps the signed-in account in static properties and mirrors them to account.json in the
 * personal folder. Check reloads that file and logs in again with the stored email and key. On
 * success it stores the credits and the provisioned VINs, saves each provisioned car through Cars
 * and saves the file. A refusal from the server calls Forget, which clears the fields, deletes the
 * file and drops the account cars. Every path of Check raises Checked with its status before
 * returning it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using syreFen.Models;

namespace syreFen
{
    /// <summary>
    /// The signed-in account, kept as JSON in the app's files folder.
    /// </summary>
    public static class Account
    {
        public static string Email { get; set; }
        public static string Key { get; set; }
        public static int RedeemableESeries { get; set; }
        public static int RedeemableFSeries { get; set; }
        public static bool LoggedIn { get; set; }
        /// <summary>
        /// Replaced with a new list by Load, LoadProvisioned and Forget, so a reference taken
        /// earlier keeps the old VINs.
        /// </summary>
        public static List<string> Provisioned { get; private set; } = new List<string>();

        /// <summary>
        /// Exists is only the LoggedIn flag, so every check of Exists reads whatever Load or Forget
        /// last set.
        /// </summary>
        public static bool Exists => LoggedIn;

        public static event EventHandler<AccountEventArgs> Checked;

        internal static string DataFile(string name)
        {
            // The folder is created if it is missing; Cars builds its cars.json path through this
            // method too.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), name);
        }

        public static void Save()
        {
            // The anonymous object's property names become the JSON keys that Load reads back by
            // name, so renaming one here breaks Load.
            File.WriteAllText(DataFile("account.json"), JsonConvert.SerializeObject(new { Email, Key, RedeemableESeries, RedeemableFSeries, LoggedIn, Provisioned }));
        }

        public static void Load()
        {
            var file = DataFile("account.json");
            // With no file, the static values stay as they are: null, zero and false on a first
            // start.
            if (!File.Exists(file))
                return;
            var data = JObject.Parse(File.ReadAllText(file));
            Email = (string)data["Email"];
            Key = (string)data["Key"];
            RedeemableESeries = (int)data["RedeemableESeries"];
            RedeemableFSeries = (int)data["RedeemableFSeries"];
            LoggedIn = (bool)data["LoggedIn"];
            Provisioned = data["Provisioned"].ToObject<List<string>>();
        }

        /// <summary>
        /// The account's cars join the saved cars, marked as account cars.
        /// </summary>
        public static void LoadProvisioned(List<ServerLoginResponsePayload> payloads)
        {
            // Rebuilt from empty so VINs the server no longer sends disappear; a null payload list
            // leaves it empty.
            Provisioned = new List<string>();
            foreach (var p in payloads ?? new List<ServerLoginResponsePayload>())
            {
                Provisioned.Add(p.VIN);
                // Passing false keeps SaveCar from posting these server cars back as a Sync;
                // Account = true lets RemoveAccountCars drop them at logout.
                Cars.SaveCar(new Car
                {
                    VIN = p.VIN, Variant = p.Variant ?? string.Empty, ZB = p.ZB ?? string.Empty, SGBD = p.SGBD, XWE = p.XWE ?? new List<string>(),
                    Compatibility = p.Compatibility, Uptodate = p.Uptodate, FlashMode = p.FlashMode, CodingBackup = p.CodingBackup,
                    Coding = p.Coding ?? string.Empty, Fingerprint = p.Fingerprint ?? string.Empty, PartNo = p.PartNo ?? string.Empty,
                    SerialNo = p.SerialNo ?? string.Empty, LastUpdated = p.Updated, Account = true
                }, false);
            }
        }

        public static bool IsProvisioned(string vin) => Provisioned.Contains(vin);

        /// <summary>
        /// Checks a stored account again with its key and raises Checked with the outcome.
        /// </summary>
        public static async Task<AccountStatus> Check()
        {
            // Loading first means the check uses what is stored on disk, not older values in
            // memory.
            Load();
            var status = AccountStatus.NOT_LOGGED_IN;
            // With a stored account and no connection, the server is not contacted and the account
            // is kept; with no stored account the status stays NOT_LOGGED_IN.
            if (Exists && !Operation.InternetConnection())
                status = AccountStatus.NO_INTERNET;
            else if (Exists)
            {
                var response = await Backend.Post<ServerLoginResponse>(Backend.PostMethod.Login, new ServerLoginPayload(Email, Key, true, PurchaseOrigin.Google), Backend.PostType.User);
                // Backend.Post returns null on any failure, so this is also treated as no internet
                // and the account is kept.
                if (response == null)
                    status = AccountStatus.NO_INTERNET;
                else if (!response.Success)
                    Forget();
                else
                {
                    RedeemableESeries = response.RedeemableESeries;
                    RedeemableFSeries = response.RedeemableFSeries;
                    LoadProvisioned(response.Payloads);
                    // Saved after LoadProvisioned so the file holds the new VIN list.
                    Save();
                    status = AccountStatus.CHECKED;
                }
            }
            // The sender is null because the class is static.
            Checked?.Invoke(null, new AccountEventArgs(status));
            return status;
        }

        /// <summary>
        /// Log out: the account and its cars are forgotten on this phone.
        /// </summary>
        public static void Forget()
        {
            Email = Key = null;
            RedeemableESeries = RedeemableFSeries = 0;
            LoggedIn = false;
            Provisioned = new List<string>();
            // File.Delete does not throw when the file is already gone.
            File.Delete(DataFile("account.json"));
            Cars.RemoveAccountCars();
        }
    }
}
