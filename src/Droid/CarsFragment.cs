/*
 * Shows the saved cars in a RecyclerView and exposes its view model, banners and login button
 * through static members, so code elsewhere can refresh them from any thread. OnCreateView builds
 * a new CarsViewModel each time and hands it to CarsItemsAdapter. It also sets the internet and
 * update banners from the SplashActivity and Release flags. ClearCars and UpdateCars change the
 * list by posting work to the UI thread, and the adapter listens to Items to redraw the rows and
 * the saved-vehicles heading. The connect button runs Operation.GatherDetails on a worker thread
 * behind a busy indicator.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using AlertDialog = Android.App.AlertDialog;
using Button = Android.Widget.Button;
using Plugin.CurrentActivity;
using syreFen.Models;
using Android.Content;
using nordaNo.Flashing;
using syreFen.Droid.Views;

namespace syreFen.Droid
{
    public class CarsFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        /// <summary>
        /// Static, so it holds the adapter of the most recently created view; OnStart and OnStop
        /// attach and detach the item click handler on this instance.
        /// </summary>
        static CarsItemsAdapter _adapter;

        public static CarsFragment NewInstance() =>
            new CarsFragment {Arguments = new Bundle()};

        /// <summary>
        /// Replaced on every OnCreateView and null until the first view exists, which is why
        /// ClearCars and UpdateCars return early on null.
        /// </summary>
        public static CarsViewModel ViewModel { get; private set; }

        public static LinearLayout Internet { get; set; }
        public static LinearLayout Update { get; set; }
        /// <summary>
        /// Set in OnCreateView; CarsItemsAdapter writes this heading directly whenever the car
        /// collection changes.
        /// </summary>
        public static TextView SavedVehicles { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The static property now points to the view model behind the list being built, so the
            // static helpers act on this view.
            ViewModel = new CarsViewModel();

            var view = inflater.Inflate(Resource.Layout.cars_list, container, false);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.cars_list);
            recyclerView.HasFixedSize = true;
            // The adapter subscribes to this view model's Items in its constructor, so later
            // changes to Items redraw this list.
            recyclerView.SetAdapter(_adapter = new CarsItemsAdapter(Activity, ViewModel));

            Internet = (LinearLayout) view.FindViewById(Resource.Id.internet);
            Update = (LinearLayout) view.FindViewById(Resource.Id.updatenotice);

            SavedVehicles = (TextView) view.FindViewById(Resource.Id.savedvehicles);

            var updateButton = (Button) view.FindViewById(Resource.Id.update);
            updateButton.Click += OnUpdateClick;

            _loginButton = (Button) view.FindViewById(Resource.Id.login);
            _loginButton.Click += OnLoginClick;
            // UpdateLogin reads _loginButton inside a posted action, so the field must be assigned
            // first, as it is on the line above.
            UpdateLogin();

            var connectButton = (Button) view.FindViewById(Resource.Id.connect);
            connectButton.Click += OnConnectClick;

            // The banner shows unless both flags are true; for example PurchasesDone true and
            // AccountDone false gives Visible.
            Internet.Visibility = !(SplashActivity.PurchasesDone && SplashActivity.AccountDone)
                ? ViewStates.Visible
                : ViewStates.Gone;
            Update.Visibility = Release.Outofdate ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }

        private static Button _loginButton;
        /// <summary>
        /// Posts to the current activity's UI thread, so background callers may use it; the button
        /// shows only while Account.Exists is false.
        /// </summary>
        public static void UpdateLogin()
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                _loginButton.Visibility = !Account.Exists ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public static void ClearCars()
        {
            if (ViewModel == null)
                return;

            // Matching cars are copied out first so Items is not changed while the first loop
            // enumerates it; only cars whose Account flag is set are removed.
            var accountCars = new List<Car>();
            foreach(var car in ViewModel.Items)
                if(car.Account)
                    accountCars.Add(car);

            foreach (var car in accountCars)
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    ViewModel.Items.Remove(car);
                });
        }

        /// <summary>
        /// Does nothing before a view has been created. Each car from Cars.GetCars goes to
        /// ViewModel.AddCar in its own UI-thread post, and each post captures its own car because
        /// the foreach variable is fresh per iteration.
        /// </summary>
        public static void UpdateCars()
        {
            if (ViewModel == null)
                return;

            var cars = Cars.GetCars();
            foreach (Car car in cars)
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    ViewModel.AddCar(car);
                });
        }

        public override void OnStart()
        {
            base.OnStart();

            _adapter.ItemClick += Adapter_ItemClick;

            // Loads only when the list is empty, so returning to a fragment whose view model
            // already holds cars does not reload them.
            if (ViewModel.Items.Count == 0)
                ViewModel.LoadItemsCommand.Execute(null);

            // The heading reflects the count at this moment; later changes to Items update it
            // through the adapter's OnItemsChanged.
            SavedVehicles.Text = Context.Resources.GetString(ViewModel.Items.Count > 0 ? Resource.String.yoursavedvehicles : Resource.String.pleaseconnecttoyourvehicle);
        }

        public override void OnStop()
        {
            base.OnStop();

            _adapter.ItemClick -= Adapter_ItemClick;
        }

        /// <summary>
        /// Attached in OnStart and removed in OnStop; a row click takes no action.
        /// </summary>
        private void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
        }

        public void BecameVisible()
        {
        }

        public void OnUpdateClick(object sender, EventArgs args)
        {
            Release.NewBuild();
        }

        public void OnLoginClick(object sender, EventArgs args)
        {
            BaseFragment.ShowLogin();
        }

        public void OnConnectClick(object sender, EventArgs args)
        {
            // The busy indicator is set on the calling thread, before the worker starts.
            MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Busy);

            // Detail gathering runs off the UI thread; the busy indicator is cleared when
            // GatherDetails returns or throws.
            Task.Run(() =>
            {
                try
                {
                    Operation.GatherDetails();
                }
                finally
                {
                    MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.None);
                }
            });
        }
    }

    /// <summary>
    /// Binds CarsViewModel.Items to car rows and redraws the whole list whenever the collection
    /// changes.
    /// </summary>
    class CarsItemsAdapter : BaseRecycleViewAdapter
    {
        CarsViewModel _viewModel;
        readonly Activity _activity;

        public CarsItemsAdapter(Activity activity, CarsViewModel viewModel)
        {
            _viewModel = viewModel;
            _activity = activity;

            _viewModel.Items.CollectionChanged += OnItemsChanged;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cars_list_row, parent, false);

            return new CarViewHolder(view, OnClick, OnLongClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var carView = (CarViewHolder) holder;
            var car = _viewModel.Items[position];

            carView.VIN.Text = car.VIN;
            var vin = new nordaNo.Tools.Vin(car.VIN);

            // The year prefix appears only for a decoded year above zero: year 2015 gives "2015 "
            // before the make, while year 0 leaves just the make, model and body.
            carView.Car.Text = string.Format("{0}BMW {1}, {2}", vin.Decoded.Year > 0 ? string.Format("{0} ", vin.Decoded.Year) : string.Empty, vin.GetVehicleModel(), vin.GetVehicleBody());

            // Enum.GetName yields the FlashOption member name, or null when FlashMode matches no
            // member.
            carView.Mode.Text = Enum.GetName(typeof(Operation.FlashOption), car.FlashMode);

            // Any mode other than AWD shows the RWD drawable.
            carView.Toggle.SetImageResource(car.FlashMode != Operation.FlashOption.AWD ? Resource.Drawable.en_nordano_rwd_advanced : Resource.Drawable.en_nordano_awd_advanced);
        }

        public override int ItemCount => _viewModel.Items.Count;

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Collection changes may come from background threads, so the refresh and the text are
            // posted to the UI thread.
            _activity.RunOnUiThread(() =>
            {
                NotifyDataSetChanged();
                CarsFragment.SavedVehicles.Text = Application.Context.Resources.GetString(_viewModel.Items.Count > 0 ? Resource.String.yoursavedvehicles : Resource.String.pleaseconnecttoyourvehicle);
            });
        }
    }

    /// <summary>
    /// Looks up the four row views once, so each bind sets them without searching the row layout
    /// again.
    /// </summary>
    public class CarViewHolder : RecyclerView.ViewHolder
    {
        public CarViewHolder(View itemView, Action<RecyclerClickEventArgs> clickListener, Action<RecyclerClickEventArgs> longClickListener) : base(itemView)
        {
            VIN = itemView.FindViewById<TextView>(Resource.Id.vin);
            Car = itemView.FindViewById<TextView>(Resource.Id.car);
            Toggle = itemView.FindViewById<IconImageView>(Resource.Id.toggle);
            Mode = itemView.FindViewById<TextView>(Resource.Id.mode);
        }

        public TextView VIN { get; set; }

        public TextView Car { get; set; }

        public IconImageView Toggle { get; set; }

        public TextView Mode { get; set; }
    }
}
