/*
 * Shows details of the last car tried, taken from Operation.LastCar, with an okay button that
 * returns to the car list. The details are built like those on the flash screen but without mode,
 * backup or status. The series label and software source depend on Operation.LastSeriesConnection
 * rather than on the current car. The click handler is attached in OnStart and removed in OnStop.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using nordaNo.Tools;
using Button = Android.Widget.Button;

namespace syreFen.Droid
{
	public class IncompatibleFragment : Fragment, IFragmentVisible
	{
		private Button _okayButton;

		public static IncompatibleFragment NewInstance()
		{
			return new IncompatibleFragment { Arguments = new Bundle() };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.incompatible_fragment, container, false);

			_okayButton = view.FindViewById<Button>(Resource.Id.incompatible_okay_button);

			// These lookups reuse the flash screen's view ids, so the incompatible layout has to
			// define views under these ids.
			var tvModel = view.FindViewById<TextView>(Resource.Id.flashDetailsModel);
			var tvModification = view.FindViewById<TextView>(Resource.Id.flashDetailsModification);
			var tvEngine = view.FindViewById<TextView>(Resource.Id.flashDetailsEngine);
			var tvVehicle = view.FindViewById<TextView>(Resource.Id.flashDetailsVehicle);
			var tvSeries = view.FindViewById<TextView>(Resource.Id.flash_details_series);
			var tvSoftware = view.FindViewById<TextView>(Resource.Id.flashDetailsSoftware);
			var tvVIN = view.FindViewById<TextView>(Resource.Id.flashDetailsVIN);

			// build VIN info
			Vin v = new Vin(Operation.LastCar.VIN);
			// An empty model name from Vin makes all four decoded fields show a dash.
			if (v.GetVehicleModel().Length > 0)
			{
				tvModel.Text = $@"{(v.Decoded.Year > 0 ? v.Decoded.Year + " " : string.Empty)}BMW {v.GetVehicleModel()}";
				tvModification.Text = $@"{v.GetVehicleSeries()}, {v.GetVehicleBody()}";
				tvEngine.Text = $@"{v.GetVehicleEngine()} ({v.Decoded.HP + "BHP"}); {v.GetVehicleTransmissionType()}";
				tvVehicle.Text = v.GetVehicleRegion() + ", " + v.GetVehicleDriverSide();
			}
			else
			{
				tvModel.Text = "-";
				tvModification.Text = "-";
				tvEngine.Text = "-";
				tvVehicle.Text = "-";
			}

			// Only F series sets the series label, so other series keep the layout's default text.
			if (Operation.LastSeriesConnection == Operation.SupportedSeries.F)
			{
				tvSeries.Text = Context.Resources.GetString(Resource.String.msg_SeriesF);
			}
			// No up-to-date marker is appended here: F series shows HWELVersion of XWE, any other
			// series shows ZB, and a dash appears when both are empty.
			tvSoftware.Text = Operation.LastCar.XWE.Count > 0 || Operation.LastCar.ZB.Length > 0
				? Operation.LastSeriesConnection == Operation.SupportedSeries.F ? Operation.HWELVersion(Operation.LastCar.XWE) : Operation.LastCar.ZB : "-";
			tvVIN.Text = Operation.LastCar.VIN?.Length > 0 ? Operation.LastCar.VIN : "-";

			return view;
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

		/// <summary>
		/// ShowCars also clears Operation.Car.Connected before switching screens.
		/// </summary>
		private void OkayButton_Click(object sender, EventArgs e)
		{
			BaseFragment.ShowCars();
		}
	}
}
