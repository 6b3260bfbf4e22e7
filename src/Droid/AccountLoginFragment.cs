/*
 * Shows an email-and-password login screen. It checks the inputs on the device, then posts the
 * credentials to the backend from a worker task. On success it stores the returned account data
 * and moves on to either the purchase screen or the car list. Before the fragment starts, other
 * code can set a static flag asking it to offer a way back to purchasing; OnStart moves that flag
 * into an instance field and clears it. The worker task hands every view change back to the
 * current activity's UI thread.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using syreFen.Models;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V4.App;

namespace syreFen.Droid
{
    public class AccountLoginFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        /// <summary>
        /// Creates the fragment with an empty argument bundle, so Arguments is already set when
        /// later code reads it.
        /// </summary>
        public static AccountLoginFragment NewInstance()
        {
            return new AccountLoginFragment { Arguments = new Bundle() };
        }

        public AccountLoginViewModel ViewModel { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view fields are filled only here, so OnStart and every click handler depend on
            // OnCreateView having run first. The status line starts hidden and appears once login
            // is pressed.
            var view = inflater.Inflate(Resource.Layout.LLogin, container, false);

            _status = view.FindViewById<TextView>(Resource.Id.login_status);
            _status.Visibility = ViewStates.Gone;
            _email = view.FindViewById<EditText>(Resource.Id.email_input);
            _password = view.FindViewById<EditText>(Resource.Id.password_input);
            _login = view.FindViewById<Button>(Resource.Id.login_request);
            _login.Click += OnLoginClick;

            var signup = view.FindViewById<Button>(Resource.Id.login_signup);
            signup.Click += OnSignupClick;

            var forgot = view.FindViewById<Button>(Resource.Id.forgotten_password);
            forgot.Click += OnForgotClick;

            _returnPurchase = view.FindViewById<Button>(Resource.Id.return_to_purchase);
            _returnPurchase.Click += OnReturnPurchaseClick;

            var home = view.FindViewById<Button>(Resource.Id.back_to_home);
            home.Click += OnHomeClick;

            ViewModel = new AccountLoginViewModel();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Moving the static request into the instance field and clearing it means each request
            // is used once. A later start with no new request keeps whatever value this instance
            // already holds.
            if (ReturnToPurchase)
            {
                _returnToPurchase = true;
                ReturnToPurchase = false;
            }

            _returnPurchase.Visibility = _returnToPurchase ? ViewStates.Visible : ViewStates.Gone;
        }

        private TextView _status;
        private EditText _email;
        private EditText _password;
        private Button _login;
        private Button _returnPurchase;
        public static bool ReturnToPurchase;

        /// <summary>
        /// The per-instance return request. It is cleared when either navigation button is pressed
        /// or when a successful login acts on it.
        /// </summary>
        private bool _returnToPurchase;

        public void BecameVisible()
        {
        }

        /// <summary>
        /// Checks run in order (empty email, empty password, password under six characters) and
        /// stop at the first failure with one message. For example, a four-character password
        /// passes the first two checks and fails the third with the same generic text a rejected
        /// login gets.
        /// </summary>
        public void OnLoginClick(Object sender, EventArgs args)
        {
            _status.Visibility = ViewStates.Visible;

            if (_email.Length() == 0)
            {
                _status.Text = "Please enter your email address.";
                return;
            }

            if (_password.Length() == 0)
            {
                _status.Text = "Please enter your password.";
                return;
            }

            if (_password.Length() < 6)
            {
                _status.Text = "Please correct your details.";
                return;
            }

            if (!Operation.InternetConnection())
            {
                var msg = new Android.App.AlertDialog.Builder(MainActivity.Context);
                msg.SetTitle(Context.Resources.GetString(Resource.String.error_no_internet));
                msg.SetMessage(Context.Resources.GetString(Resource.String.error_no_internet_detail));
                msg.SetNeutralButton(Context.Resources.GetString(Resource.String.ok), (s, e) =>
                {});
                // Retry calls this handler again with a null sender, so every input check and the
                // connection test run again.
                msg.SetPositiveButton(Context.Resources.GetString(Resource.String.retry), (s, x) => OnLoginClick(null, EventArgs.Empty));
                msg.Show();
                return;
            }

            _status.Text = "Verifying account...";

            // The inputs and the login button are disabled before the request starts, so a second
            // request cannot begin while one is running. The final UI-thread block turns them back
            // on after either outcome.
            _email.Enabled = false;
            _password.Enabled = false;
            _login.Enabled = false;
            MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Wait);

            Task.Run(async () =>
            {
                var payload = new ServerLoginPayload(_email.Text, _password.Text, false, PurchaseOrigin.Google);
                var response = await Backend.Post<ServerLoginResponse>(Backend.PostMethod.Login, payload, Backend.PostType.User);
                // A null response and an unsuccessful one are treated alike.
                if (response == null || !response.Success)
                {
                    CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                    {
                        _status.Text = "Please correct your details.";
                    });
                }
                else
                {
                    // All account fields are filled before LoggedIn is set and Save is called, so
                    // the saved state includes this response's key and provisioned payloads.
                    Account.Email = response.Email;
                    Account.RedeemableESeries = response.RedeemableESeries;
                    Account.RedeemableFSeries = response.RedeemableFSeries;
                    Account.LoadProvisioned(response.Payloads);
                    Account.LoggedIn = true;
                    Account.Key = response.Key;
                    Account.Save();

                    MainActivity.UpdateMenuOptions();

                    // The purchase screen opens only if this login carried a pending return and
                    // the connected car's VIN is not yet provisioned on the account. Otherwise the
                    // car list opens. The pending return is consumed either way.
                    var purchase = false;
                    if (_returnToPurchase)
                    {
                        _returnToPurchase = false;
                        purchase = !Account.IsProvisioned(Operation.Car.Details.VIN);
                    }

                    if (purchase)
                        BaseFragment.ShowPurchase();
                    else
                        BaseFragment.ShowCars();

                    CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                    {
                        _email.Text = string.Empty;
                    });
                }

                // This block runs after both outcomes. The password is always cleared, while the
                // email is cleared only on success, so a failed attempt keeps it for correction.
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    _email.Enabled = true;
                    _password.Text = string.Empty;
                    _password.Enabled = true;
                    _login.Enabled = true;
                });
                MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.None);
            });
        }

        public void OnSignupClick(Object sender, EventArgs args)
        {
            ViewModel.SignupWebCommand.Execute(null);
        }

        public void OnForgotClick(Object sender, EventArgs args)
        {
            ViewModel.ForgotWebCommand.Execute(null);
        }

        public void OnReturnPurchaseClick(object sender, EventArgs args)
        {
            _returnToPurchase = false;
            BaseFragment.ShowPurchase();
        }

        public void OnHomeClick(object sender, EventArgs args)
        {
            _returnToPurchase = false;
            BaseFragment.ShowCars();
        }
    }
}
