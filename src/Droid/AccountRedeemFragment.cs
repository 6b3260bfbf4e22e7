/*
 * Shows the confirmation screen after a redeem, with one okay button. The button leads to the
 * purchase screen when a car is connected and to the car list otherwise.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace syreFen.Droid
{
    public class AccountRedeemFragment : Fragment, IFragmentVisible
    {
        public static AccountRedeemFragment NewInstance()
        {
            return new AccountRedeemFragment { Arguments = new Bundle() };
        }

        public AccountRedeemViewModel ViewModel { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.LRedeemed, container, false);

            ViewModel = new AccountRedeemViewModel();

            // The button is looked up once here, and OnStart relies on this having run.
            _okayButton = view.FindViewById<Button>(Resource.Id.redeem_okay);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The handler is attached in OnStart and removed in OnStop, so it is bound only while
            // the fragment is started and is never added twice across restarts.
            _okayButton.Click += OkayButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _okayButton.Click -= OkayButton_Click;
        }
        public void BecameVisible()
        {
        }

        private Button _okayButton;

        private void OkayButton_Click(object sender, EventArgs e)
        {
            if (Operation.Car.Connected)
                BaseFragment.ShowPurchase();
            else
                BaseFragment.ShowCars();
        }
    }
}
