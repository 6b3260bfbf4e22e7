/*
 * Builds the purchase screen for Operation.Car.Details: VIN, model and the store price for the
 * series of the last connection. Redeem appears only with an account and a credit for that series,
 * and Sign in only without an account. Buy runs the store purchase on a background task. Redeem
 * posts to the server, then updates the account's credits, VINs and the car. While the fragment is
 * started, Purchases events drive the MainActivity overlay.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using syreFen.Models;

namespace syreFen.Droid
{
    /// <summary>
    /// Sells a licence for the connected car: buy it in the store, redeem an account credit, or sign
    /// in first.
    /// </summary>
    public class PurchaseFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        private TextView _status;

        public static PurchaseFragment NewInstance() =>
            new PurchaseFragment { Arguments = new Bundle() };

        /// <summary>
        /// An F-series connection gives FSeries; any other value gives ESeries.
        /// </summary>
        private static PurchaseSeries Series =>
            Operation.LastSeriesConnection == Operation.SupportedSeries.F ? PurchaseSeries.FSeries : PurchaseSeries.ESeries;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_purchase, container, false);
            var car = Operation.Car.Details;
            var vin = new nordaNo.Tools.Vin(car.VIN);

            view.FindViewById<TextView>(Resource.Id.purchase_vin).Text = car.VIN;
            view.FindViewById<TextView>(Resource.Id.purchase_model).Text = vin.GetVehicleModel().Length > 0 ? $"BMW {vin.GetVehicleModel()} ({vin.GetVehicleSeries()})" : "-";
            view.FindViewById<TextView>(Resource.Id.purchase_price).Text = Series == PurchaseSeries.ESeries ? Purchases.ProductPriceESeriesGoogle : Purchases.ProductPriceFSeriesGoogle;
            _status = view.FindViewById<TextView>(Resource.Id.purchase_status);
            _status.Visibility = ViewStates.Gone;

            // E.g. an E-series car with RedeemableESeries 2 and an account shows Redeem; F-series
            // credits do not count here.
            var credits = Series == PurchaseSeries.ESeries ? Account.RedeemableESeries : Account.RedeemableFSeries;
            var redeem = view.FindViewById<Button>(Resource.Id.purchase_redeem);
            redeem.Visibility = Account.Exists && credits > 0 ? ViewStates.Visible : ViewStates.Gone;
            redeem.Click += OnRedeemClick;
            var signin = view.FindViewById<Button>(Resource.Id.purchase_signin);
            signin.Visibility = Account.Exists ? ViewStates.Gone : ViewStates.Visible;
            signin.Click += OnSigninClick;
            view.FindViewById<Button>(Resource.Id.purchase_buy).Click += OnBuyClick;
            view.FindViewById<Button>(Resource.Id.purchase_back).Click += (s, e) => BaseFragment.ShowCars();
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // A car that has a licence is offered no purchase: it goes on to flashing as Connect takes it.
            if (Operation.Purchased() != PurchaseOrigin.None)
                Operation.ShowFlash();
            // Each handler is removed in OnStop, so the handlers stop when the fragment stops and
            // a restart does not add them twice.
            Purchases.OnPurchaseStart += OnPurchaseStart;
            Purchases.OnServerTalkStart += OnServerTalkStart;
            Purchases.OnServerTalkEnd += OnServerTalkEnd;
        }

        public override void OnStop()
        {
            base.OnStop();
            Purchases.OnPurchaseStart -= OnPurchaseStart;
            Purchases.OnServerTalkStart -= OnServerTalkStart;
            Purchases.OnServerTalkEnd -= OnServerTalkEnd;
        }

        public void BecameVisible()
        {
        }

        private void OnPurchaseStart(object sender, EventArgs e) => MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Busy);

        private void OnServerTalkStart(object sender, EventArgs e) => MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Wait);

        private void OnServerTalkEnd(object sender, EventArgs e) => MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.None);

        private void ShowStatus(string text)
        {
            // Called from background tasks, so the view change goes through the current activity's
            // UI thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                _status.Text = text;
                _status.Visibility = ViewStates.Visible;
            });
        }

        private void OnBuyClick(object sender, EventArgs e)
        {
            // The VIN is taken at click time, before the task starts.
            var vin = Operation.Car.Details.VIN;
            Task.Run(async () =>
            {
                // A non-null result counts as a completed purchase; null shows the status message.
                if (await Purchases.Purchase(vin, Series) != null)
                    BaseFragment.ShowPurchaseSuccess();
                else
                    ShowStatus("The purchase was not completed: the store did not take the payment.");
            });
        }

        private void OnRedeemClick(object sender, EventArgs e)
        {
            // Maps the purchase series to the vehicle series the redeem payload takes.
            var series = Series == PurchaseSeries.ESeries ? Vehicle.VehicleSeries.ESeries : Vehicle.VehicleSeries.FSeries;
            MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Wait);
            Task.Run(async () =>
            {
                var response = await Backend.Post<ServerRedeemResponse>(Backend.PostMethod.Redeem, new ServerRedeemPayload(Account.Key, series), Backend.PostType.User);
                // The overlay is cleared before the reply is checked, so it goes away on both
                // paths.
                MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.None);
                // A null reply (any transport failure) and a refusal show the same message.
                if (response == null || !response.Success)
                {
                    ShowStatus("The credit could not be redeemed.");
                    return;
                }

                // The server's counts replace the local ones, so no subtraction is done here.
                Account.RedeemableESeries = response.RedeemableESeries;
                Account.RedeemableFSeries = response.RedeemableFSeries;
                Account.Provisioned.Add(response.VIN);
                // Saved after the VIN is added, so it is on disk for the next Load.
                Account.Save();
                Operation.Car.Details.Account = true;
                // The car is flagged as an account car, so logout removes it; false skips the Sync
                // post.
                Cars.SaveCar(Operation.Car.Details, false);
                BaseFragment.ShowRedeem();
            });
        }

        private void OnSigninClick(object sender, EventArgs e)
        {
            AccountLoginFragment.ReturnToPurchase = true;
            BaseFragment.ShowLogin();
        }
    }
}
