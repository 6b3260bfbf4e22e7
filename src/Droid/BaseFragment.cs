/*
 * Hosts a single container and swaps which screen fills it, working as a static navigator that any
 * code can call. OnCreateView stores the live instance in a static field and opens the car list,
 * so the Show methods only work after that first view creation. Each Show method creates its
 * screen lazily on first use and keeps it in a static field for reuse. It then hands the screen to
 * ShowFragment, which records the active type at once and queues the replace on the UI thread.
 */
using System;
using System.Diagnostics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Plugin.CurrentActivity;

namespace syreFen.Droid
{
	public class BaseFragment : Fragment
	{
		/// <summary>
		/// This is the last instance whose view was created, and ShowFragment uses its
		/// FragmentManager, so it stays null until OnCreateView has run.
		/// </summary>
		private static BaseFragment _base;

		/// <summary>
		/// ShowFragment sets this synchronously, before the queued transaction runs, so it can name
		/// a screen that is not yet on display.
		/// </summary>
		public static BaseFragmentType Active;
		/// <summary>
		/// Cached screens are created on first request and then reused, so a repeat visit shows the
		/// same fragment object rather than a new one.
		/// </summary>
		private static Fragment _fragmentCars;
		private static Fragment _fragmentPurchase;
		private static Fragment _fragmentPurchaseSuccess;
		private static Fragment _fragmentFlash;
		private static Fragment _fragmentConnection;
		private static Fragment _fragmentDifferent;
		private static Fragment _fragmentIncompatible;
		private static Fragment _fragmentLogin;
		private static Fragment _fragmentRedeem;
		private static Fragment _fragmentMissingCoding;

		public enum BaseFragmentType
		{
			Cars,
			Purchase,
			PurchaseSuccess,
			Flash,
			Connection,
			Different,
			Incompatible,
			Login,
			Redeem,
			MissingCoding
		}

		public static BaseFragment NewInstance()
		{
			return new BaseFragment {Arguments = new Bundle()};
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			_base = this;
			var view = inflater.Inflate(Resource.Layout.base_fragment, container, false);
			ShowCars();
			return view;
		}

		public static void ShowCars()
		{
			// Going to the car list always clears the connected flag, including the first display
			// triggered from OnCreateView.
			Operation.Car.Connected = false;

			if (_fragmentCars == null)
			{
				_fragmentCars = CarsFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Cars, _fragmentCars);
		}

		public static void ShowPurchase()
		{
			if (_fragmentPurchase == null)
			{
				_fragmentPurchase = PurchaseFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Purchase, _fragmentPurchase);
		}

		public static void ShowPurchaseSuccess()
		{
			if (_fragmentPurchaseSuccess == null)
			{
				_fragmentPurchaseSuccess = PurchaseSuccessFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.PurchaseSuccess, _fragmentPurchaseSuccess);
		}

		public static void ShowFlash()
		{
			if (_fragmentFlash == null)
			{
				_fragmentFlash = FlashFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Flash, _fragmentFlash);
		}

		public static void ShowConnection()
		{
			if (_fragmentConnection == null)
			{
				_fragmentConnection = ConnectionFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Connection, _fragmentConnection);
		}

		public static void ShowDifferent()
		{
			if (_fragmentDifferent == null)
			{
				_fragmentDifferent = DifferentFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Different, _fragmentDifferent);
		}

		public static void ShowIncompatible()
		{
			if (_fragmentIncompatible == null)
			{
				_fragmentIncompatible = IncompatibleFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Incompatible, _fragmentIncompatible);
		}

		public static void ShowLogin()
		{
			if (_fragmentLogin == null)
			{
				_fragmentLogin = AccountLoginFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Login, _fragmentLogin);
		}

		public static void ShowRedeem()
		{
			if (_fragmentRedeem == null)
			{
				_fragmentRedeem = AccountRedeemFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.Redeem, _fragmentRedeem);
		}

		public static void ShowMissingCoding()
		{
			if (_fragmentMissingCoding == null)
			{
				_fragmentMissingCoding = MissingCodingFragment.NewInstance();
			}

			ShowFragment(BaseFragmentType.MissingCoding, _fragmentMissingCoding);
		}

		private static void ShowFragment(BaseFragmentType fragmentType, Fragment fragment)
		{
			Active = fragmentType;

			// Queuing the transaction on the UI thread lets the Show methods be called from
			// background tasks, such as the flash click handlers.
			CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
			{
				var ft = _base.FragmentManager.BeginTransaction();
				ft.Replace(Resource.Id.base_fragment_container, fragment);
				// Allowing state loss avoids an exception when the activity has already saved its
				// state, but the change may then be lost on restore.
				ft.CommitAllowingStateLoss();
			});
		}
	}
}
