/*
 * Shows the car last read by Operation, then leads back to the cars list when okay is pressed.
 * OnCreateView decodes Operation.LastCar.VIN with nordaNo.Tools.Vin to fill the model, body,
 * engine, region and drivetrain lines, and it reads the software version and the update flag from
 * LastCar. These values are read once, when the view is built, so they reflect the last
 * GatherDetails call before inflation. The click handler is attached in OnStart and removed in
 * OnStop.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;


namespace syreFen.Droid
{
    public class MissingCodingFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        Button _okayButton;

        public static MissingCodingFragment NewInstance()
        {
            return new MissingCodingFragment { Arguments = new Bundle() };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_missing_coding, container, false);
            _okayButton = v.FindViewById<Button>(Resource.Id.okay_button);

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
                // HP is joined to "BHP" with no space, so 252 shows as "(252BHP)".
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

            // Only F series sets the label, so for E series the layout's own text stays.
            if (Operation.LastSeriesConnection == Operation.SupportedSeries.F)
            {
                series.Text = Context.Resources.GetString(Resource.String.FSeries);
            }

            // F series shows the HWEL version taken from XWE and E series shows ZB, each followed
            // by the Uptodate suffix, e.g. "0000215A 008.001.002 (sw up-to-date)". The line is "-"
            // when XWE and ZB are both empty.
            swDate.Text = Operation.LastCar.XWE.Count > 0 || Operation.LastCar.ZB.Length > 0 ? $"{(Operation.IsFSeries() ? Operation.HWELVersion(Operation.LastCar.XWE) : Operation.LastCar.ZB)} (sw {(Operation.LastCar.Uptodate ? "up-to" : "out-of")}-date)" : "-";

            // A null VIN makes the comparison false, so it shows "-" like an empty one.
            vin.Text = Operation.LastCar.VIN?.Length > 0 ? Operation.LastCar.VIN : "-";

            bool hasAWD = decoded.Decoded.Drivetrain == nordaNo.Tools.VinData.VehicleDrivetrain.xDrive;

            // Conversion is offered only for an xDrive car that GatherDetails did not mark
            // incompatible. Every other car is told which drivetrain it keeps, e.g. an
            // incompatible xDrive car shows "No (AWD only)".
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
            _okayButton.Click += OkayButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _okayButton.Click -= OkayButton_Click;
        }

        public override void OnResume()
        {
            base.OnResume();

        }

        public void BecameVisible()
        {

        }

        void OkayButton_Click(object sender, EventArgs e)
        {
            BaseFragment.ShowCars();
        }
    }
}
