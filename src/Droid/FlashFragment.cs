/*
 * Shows the connected car's details and lets the user pick one of four flash modes, running each
 * flash in the background. Both view creation and start send the user back to the car list when
 * Operation.Purchased reports no purchase. The view is filled from Operation.Car.Details and a
 * decoded Vin, and the mode buttons are colored with two tint lists copied from the layout. Click
 * handlers are attached in OnStart and removed in OnStop, so repeated starts do not stack them.
 * The static progress bar and text views can be updated without holding the fragment instance.
 */
using System;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using nordaNo.Models;
using nordaNo.Tools;
using syreFen.Models;
using NLog;
using Plugin.CurrentActivity;

namespace syreFen.Droid
{
	public class FlashFragment : Fragment, IFragmentVisible
	{
		/// <summary>
		/// The bar is static so ProgressBar can be called without an instance, and it refers to the
		/// bar from the latest OnCreateView.
		/// </summary>
		private static ProgressBar _progressBar;
		private Button _flashAWDButton;
		private Button _flashRWDButton;
		private Button _flashTrackButton;
		private Button _flashSnowButton;
		/// <summary>
		/// This tint is read from the RWD button as laid out and is used for each unselected mode
		/// button.
		/// </summary>
		private ColorStateList _buttonDefault;
		/// <summary>
		/// This tint is read from the AWD button as laid out and is used for the selected mode.
		/// </summary>
		private ColorStateList _buttonSelected;
		public FlashViewModel ViewModel { get; set; }

		public static FlashFragment NewInstance()
		{
			return new FlashFragment { Arguments = new Bundle() };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// These are public static and point at the latest view's text views; they are null before
		/// the first OnCreateView.
		/// </summary>
		public static TextView CurrentMode { get; private set; }
		public static TextView CodingBackup { get; private set; }
		public static TextView Status { get; private set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Returning null leaves the fragment without a view, while the queued ShowCars
			// replaces it in the container.
			if (Operation.Purchased() == PurchaseOrigin.None)
			{
				BaseFragment.ShowCars();
				return null;
			}

			var view = inflater.Inflate(Resource.Layout.flash_fragment, container, false);

			ViewModel = new FlashViewModel();

			_flashAWDButton = view.FindViewById<Button>(Resource.Id.flash_awd_button);
			_flashRWDButton = view.FindViewById<Button>(Resource.Id.flash_rwd_button);
			_flashTrackButton = view.FindViewById<Button>(Resource.Id.flash_track_button);
			_flashSnowButton = view.FindViewById<Button>(Resource.Id.flash_snow_button);
			// The tints have to be captured before UpdateButtonColor overwrites them.
			_buttonDefault = _flashRWDButton.BackgroundTintList;
			_buttonSelected = _flashAWDButton.BackgroundTintList;
			UpdateButtonColor(Operation.Car.Details.FlashMode);

			var tvModel = view.FindViewById<TextView>(Resource.Id.flashDetailsModel);
			var tvModification = view.FindViewById<TextView>(Resource.Id.flashDetailsModification);
			var tvEngine = view.FindViewById<TextView>(Resource.Id.flashDetailsEngine);
			var tvVehicle = view.FindViewById<TextView>(Resource.Id.flashDetailsVehicle);
			var tvSeries = view.FindViewById<TextView>(Resource.Id.flash_details_series);
			var tvSoftware = view.FindViewById<TextView>(Resource.Id.flashDetailsSoftware);
			var tvVIN = view.FindViewById<TextView>(Resource.Id.flashDetailsVIN);
			CurrentMode = view.FindViewById<TextView>(Resource.Id.flashDetailsMode);
			CodingBackup = view.FindViewById<TextView>(Resource.Id.flashDetailsCodingBackup);
			Status = view.FindViewById<TextView>(Resource.Id.flashDetailsStatus);
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.flash_progress_bar);
			var fmLayout = view.FindViewById<LinearLayout>(Resource.Id.flash_fault_memory_layout);

			// build VIN info
			Vin v = new Vin(Operation.Car.Details.VIN);
			// When Vin yields no model name, the four decoded fields show a dash instead.
			if (v.GetVehicleModel().Length > 0)
			{
				// A year of 0 or less drops both the year and its trailing space, so the line
				// starts with the make.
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

			// On F series, the fault-memory section appears only when compatibility is
			// StandardOption1, while on other series it always appears. The series label is set
			// only here, so other cars keep the layout's text.
			if (Operation.IsFSeries())
			{
				tvSeries.Text = Context.Resources.GetString(Resource.String.msg_SeriesF);
				fmLayout.Visibility = Operation.Car.Details.Compatibility == CompatibilityCheck.StandardOption1 ? ViewStates.Visible : ViewStates.Gone;
			}
			else
			{
				fmLayout.Visibility = ViewStates.Visible;
			}
			// The software line needs XWE entries or a non-empty ZB. F series shows HWELVersion of
			// XWE and others show ZB, each followed by a marker such as " (sw out-of-date)" when
			// Uptodate is false.
			tvSoftware.Text = Operation.Car.Details.XWE.Count > 0 || Operation.Car.Details.ZB.Length > 0
				? $"{(Operation.IsFSeries() ? Operation.HWELVersion(Operation.Car.Details.XWE) : Operation.Car.Details.ZB)} (sw {(Operation.Car.Details.Uptodate ? "up-to" : "out-of")}-date)" : "-";
			CurrentMode.Text = Operation.Car.Details.GetFlashMode();
			// The null-conditional turns a null VIN into a false comparison, so null shows a dash
			// just as an empty string does.
			tvVIN.Text = Operation.Car.Details.VIN?.Length > 0 ? Operation.Car.Details.VIN : "-";
			CodingBackup.Text = Operation.Car.Details.CodingBackup.ToShortDateString();

			return view;
		}

		public override void OnStart()
		{
			base.OnStart();

			// With no purchase, the fragment navigates away before any click handler is attached.
			if (Operation.Purchased() == PurchaseOrigin.None)
			{
				BaseFragment.ShowCars();
				return;
			}

			// The null checks cover a fragment whose OnCreateView returned early and never looked
			// the buttons up.
			if (_flashAWDButton != null)
			{
				_flashAWDButton.Click += FlashAWDButton_Click;
			}
			if (_flashRWDButton != null)
			{
				_flashRWDButton.Click += FlashRWDButton_Click;
			}
			if (_flashTrackButton != null)
			{
				_flashTrackButton.Click += FlashTrackButton_Click;
			}
			if (_flashSnowButton != null)
			{
				_flashSnowButton.Click += FlashSnowButton_Click;
			}
		}

		public override void OnStop()
		{
			base.OnStop();

			if (_flashAWDButton != null)
			{
				_flashAWDButton.Click -= FlashAWDButton_Click;
			}
			if (_flashRWDButton != null)
			{
				_flashRWDButton.Click -= FlashRWDButton_Click;
			}
			if (_flashTrackButton != null)
			{
				_flashTrackButton.Click -= FlashTrackButton_Click;
			}
			if (_flashSnowButton != null)
			{
				_flashSnowButton.Click -= FlashSnowButton_Click;
			}
		}

		public void BecameVisible()
		{
		}

		private void UpdateButtonColor(Operation.FlashOption selected)
		{
			// The work is marshalled to the UI thread because the click handlers call this from a
			// Task.Run worker.
			CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
			{
				_flashAWDButton.BackgroundTintList = selected == Operation.FlashOption.AWD ? _buttonSelected : _buttonDefault;
				_flashRWDButton.BackgroundTintList = selected == Operation.FlashOption.RWD ? _buttonSelected : _buttonDefault;
				_flashTrackButton.BackgroundTintList = selected == Operation.FlashOption.Track ? _buttonSelected : _buttonDefault;
				_flashSnowButton.BackgroundTintList = selected == Operation.FlashOption.Snow ? _buttonSelected : _buttonDefault;
			});
		}

		private void FlashAWDButton_Click(object sender, EventArgs e)
		{
			Task.Run(() =>
			{
				// The second argument is true when the car's software is not up to date. Buttons
				// are recolored only if FlashCar returns true, so a failed flash leaves the
				// previous selection shown.
				if (Operation.FlashCar(Operation.FlashOption.AWD, !Operation.Car.Details.Uptodate))
				{
					UpdateButtonColor(Operation.FlashOption.AWD);
				}
			});
		}

		private void FlashRWDButton_Click(object sender, EventArgs e)
		{
			Task.Run(() =>
			{
				if (Operation.FlashCar(Operation.FlashOption.RWD, !Operation.Car.Details.Uptodate))
				{
					UpdateButtonColor(Operation.FlashOption.RWD);
				}
			});
		}

		private void FlashTrackButton_Click(object sender, EventArgs e)
		{
			Task.Run(() =>
			{
				if (Operation.FlashCar(Operation.FlashOption.Track, !Operation.Car.Details.Uptodate))
				{
					UpdateButtonColor(Operation.FlashOption.Track);
				}
			});
		}

		private void FlashSnowButton_Click(object sender, EventArgs e)
		{
			Task.Run(() =>
			{
				if (Operation.FlashCar(Operation.FlashOption.Snow, !Operation.Car.Details.Uptodate))
				{
					UpdateButtonColor(Operation.FlashOption.Snow);
				}
			});
		}

		/// <summary>
		/// Takes a fraction of one, so 0.5 sets Progress to 50.
		/// </summary>
		public static void ProgressBar(double percent)
		{
			CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
			{
				_progressBar.Progress = (int)(percent * 100);
			});
		}
	}
}
