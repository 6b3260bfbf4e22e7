using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using syreFen.Models;

namespace syreFen.Droid
{
    /// <summary>
    /// The launcher: joins the app's parts, checks the build, the stored account and the owned
    /// purchases, then opens MainActivity.
    /// </summary>
    [Activity(Label = "syreFen", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        public static bool PurchasesDone { get; private set; }
        public static bool AccountDone { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            ServiceLocator.Instance.Register<IDataStore<License>>(new LicenseDataStore());

            // A cable attached asks for permission; the permission marks the cable usable.
            AndroidUsbStatus.UsbConnected += (s, e) => AndroidUsbPermission.Request();
            AndroidUsbStatus.UsbPermission += (s, e) => Operation.Car.UsbConnected = true;
            AndroidUsbStatus.UsbRemoved += (s, e) => Operation.Car.UsbConnected = false;
            Account.Checked += (s, e) => AccountDone = e.Status != AccountStatus.NO_INTERNET;

            Task.Run(async () =>
            {
                await Release.CheckBuild();
                await Account.Check();
                PurchasesDone = await Purchases.LoadPurchases();
                RunOnUiThread(() =>
                {
                    StartActivity(typeof(MainActivity));
                    Finish();
                });
            });
        }
    }
}
