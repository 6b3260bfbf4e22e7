/*
 * Shows the car last read by Operation on the purchase-success layout, and Continue either opens
 * the flash screen or goes back to the cars list. OnCreateView fills the same fields as
 * MissingCodingFragment from Operation.LastCar and its decoded VIN, once, when the view is built.
 * The handler is attached in OnStart and removed in OnStop. Continue leads to flashing only for a
 * licensed car whose link, matching the last series read, still answers, and it starts the Wi-Fi
 * or ENET watch first, as Operation.ShowFlash does.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;

using syreFen.Models;

namespace syreFen.Droid
{
    public class PurchaseSuccessFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        Button _continueButton;

        public static PurchaseSuccessFragment NewInstance()
        {
            return new PurchaseSuccessFragment { Arguments = new Bundle() };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_purchase_success, container, false);
            _continueButton = v.FindViewById<Button>(Resource.Id.continue_button);

            TextView carModel = v.FindViewById<TextView>(Resource.Id.car_model);
            TextView carEngine = v.FindViewById<TextView>(Resource.Id.car_engine);
            TextView carTransmission = v.FindViewById<TextView>(Resource.Id.car_transmission);
            TextView region = v.FindViewById<TextView>(Resource.Id.region);
            TextView series = v.FindViewById<TextView>(Resource.Id.series_label);
            TextView swDate = v.FindViewById<TextView>(Resource.Id.sw_date);
            TextView awd = v.FindViewById<TextView>(Resource.Id.awd);
            TextView vin = v.FindViewById<TextView>(Resource.Id.vin);

            // The VIN is the only input to the model lines, and an empty model string is treated
            // as a failed decode.
            var decoded = new nordaNo.Tools.Vin(Operation.LastCar.VIN);

            //vin number / model
            if (decoded.GetVehicleModel().Length > 0)
            {
                // The year is added only when positive: year 2016 and model "330i" give "2016 BMW
                // 330i", while year 0 gives "BMW 330i".
                carModel.Text = $"{((decoded.Decoded.Year > 0) ? $"{decoded.Decoded.Year} " : "")}BMW {decoded.GetVehicleModel()}";
                carEngine.Text = $"{decoded.GetVehicleSeries()}, {decoded.GetVehicleBody()}";
                carTransmission.Text = $"{decoded.GetVehicleEngine()} ({decoded.Decoded.HP + "BHP"}); {decoded.GetVehicleTransmissionType()}";
                region.Text = $"{decoded.GetVehicleRegion()}, {decoded.GetVehicleDriverSide()}";
            }
            else
            {
                carModel.Text = "-";
                carEngine.Text = "-";
                carTransmission.Text = "-";
                region.Text = "-";
            }

            if (Operation.LastSeriesConnection == Operation.SupportedSeries.F)
            {
                series.Text = Context.Resources.GetString(Resource.String.FSeries);
            }

            // F series shows the HWEL version from XWE and E series shows ZB, each with the
            // up-to/out-of-date suffix from Uptodate. The line is "-" when both are empty.
            swDate.Text = Operation.LastCar.XWE.Count > 0 || Operation.LastCar.ZB.Length > 0 ? $"{(Operation.IsFSeries() ? Operation.HWELVersion(Operation.LastCar.XWE) : Operation.LastCar.ZB)} (sw {(Operation.LastCar.Uptodate ? "up-to" : "out-of")}-date)" : "-";

            // A null VIN makes the comparison false, so it shows "-".
            vin.Text = Operation.LastCar.VIN?.Length > 0 ? Operation.LastCar.VIN : "-";

            bool hasAWD = decoded.Decoded.Drivetrain == nordaNo.Tools.VinData.VehicleDrivetrain.xDrive;

            // Conversion is offered only for an xDrive car not marked incompatible, and any other
            // car is told which drivetrain it keeps.
            if (hasAWD && !Operation.Car.Incompatible)
            {
                awd.Text = "Yes (AWD->RWD)";
            }
            else
            {
                awd.Text = $"No ({((hasAWD) ? "AWD" : "RWD")} only)";
            }

            return v;
        }

        public override void OnStart()
        {
            base.OnStart();
            _continueButton.Click += ContinueButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _continueButton.Click -= ContinueButton_Click;
        }

        public override void OnResume()
        {
            base.OnResume();

        }

        public void BecameVisible()
        {

        }

        void ContinueButton_Click(object sender, EventArgs e)
        {
            // E series counts as connected when UsbConnected is set or a live Wi-Fi client exists,
            // and F series only when the ENET client answers. For example, a licensed E series car
            // whose adapter stopped answering, with UsbConnected false, goes to the cars list.
            if (Operation.Purchased() != PurchaseOrigin.None && ((Operation.LastSeriesConnection == Operation.SupportedSeries.E && (Operation.Car.UsbConnected || Operation.ConnectedWifi() != null)) || (Operation.LastSeriesConnection == Operation.SupportedSeries.F && Operation.ConnectedEnet())))
            {
                // The Wi-Fi watch needs a live Wi-Fi client, and an ENET link gets the ENET watch.
                // A USB link starts no watch.
                if (Operation.IsESeriesConnection() && Operation.ConnectedWifi() != null)
                {
                    Operation.WatchWifiConnection();
                }
                else if (Operation.IsFSeriesConnection())
                {
                    Operation.WatchEnetConnection();
                }

                BaseFragment.ShowFlash();
            }
            else
            {
                // An unlicensed car, or one whose link is gone, returns to the cars list.
                BaseFragment.ShowCars();
            }
        }
    }
}
