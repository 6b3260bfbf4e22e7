/*
 * Shows the tool list in a RecyclerView. ToolsItemsAdapter derives each row's status message,
 * button layout, button text and enabled state from the tool's flags, the E or F series connection
 * check and the purchase state. The holder bound for the DTC tool is kept in the static
 * ToolsFragment.DtcTool, and the static helpers change its message and buttons through UI-thread
 * posts. The DTC buttons either open DtcActivity or clear fault codes on a worker thread behind a
 * wait indicator. ToolViewHolder routes clicks through replaceable handler fields, so recycled
 * rows can be rewired on each bind.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using syreFen.Models;
using Android.Content;
using nordaNo.Flashing;

namespace syreFen.Droid
{
    public class ToolsFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        /// <summary>
        /// Set only when the adapter binds the DTC row; HideStatus, ShowConnect, ShowPurchase and
        /// EnableButtons dereference it, so calling them before that bind raises a
        /// NullReferenceException on the UI thread.
        /// </summary>
        public static ToolViewHolder DtcTool;

        public static ToolsFragment NewInstance() =>
            new ToolsFragment {Arguments = new Bundle()};

        /// <summary>
        /// Replaced with a new view model on each OnCreateView.
        /// </summary>
        public static ToolsViewModel ViewModel { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ViewModel = new ToolsViewModel();

            var view = inflater.Inflate(Resource.Layout.tools_list, container, false);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.tools_list);
            recyclerView.HasFixedSize = true;
            recyclerView.SetAdapter(new ToolsItemsAdapter(Activity, ViewModel));

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Loads only when the list is empty, so restarting with the same view model does not
            // reload the tools.
            if (ViewModel.Items.Count == 0)
                ViewModel.LoadItemsCommand.Execute(null);

        }

        public override void OnStop()
        {
            base.OnStop();

        }

        public void BecameVisible()
        {
        }

        /// <summary>
        /// Each helper posts its change to the current activity's UI thread, so it can be called
        /// from any thread.
        /// </summary>
        public static void HideStatus()
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                DtcTool.StatusMessage.Visibility = ViewStates.Gone;
            });
        }

        public static void ShowConnect()
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                DtcTool.StatusMessage.Text = CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.connecttovehicle);
                DtcTool.StatusMessage.Visibility = ViewStates.Visible;
            });
        }

        public static void ShowPurchase()
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                DtcTool.StatusMessage.Text = CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.nolicense);
                DtcTool.StatusMessage.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Sets both DTC buttons together; it does not re-check the connection or licence rules
        /// that OnBindViewHolder applies.
        /// </summary>
        public static void EnableButtons(bool enabled)
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                DtcTool.Button1.Enabled = enabled;
                DtcTool.Button2.Enabled = enabled;
            });
        }
    }

    /// <summary>
    /// Adapts ToolsViewModel.Items to tool rows, wires the DTC row's buttons and redraws the whole
    /// list on any collection change.
    /// </summary>
    class ToolsItemsAdapter : BaseRecycleViewAdapter
    {
        ToolsViewModel _viewModel;
        readonly Activity _activity;

        public ToolsItemsAdapter(Activity activity, ToolsViewModel viewModel)
        {
            _viewModel = viewModel;
            _activity = activity;

            _viewModel.Items.CollectionChanged += OnItemsChanged;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.tools_list_row, parent, false);

            return new ToolViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var tool = _viewModel.Items[position];
            var toolView = holder as ToolViewHolder;
            // Computed on every bind, so a row reflects a change in connection only after it is
            // bound again.
            var connected = Operation.IsESeries(null) || Operation.IsFSeries(null);

            toolView.Title.Text = tool.Title;
            toolView.Description.Text = tool.Description;

            // The connection requirement is reported before the licence requirement; only one
            // message shows, and a recycled holder hidden earlier shows it again.
            toolView.StatusMessage.Visibility = ViewStates.Visible;
            if (tool.ButtonsConnectRequired && !connected)
                toolView.StatusMessage.Text = Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.connecttovehicle);
            else if (tool.ButtonsLicenseRequired && Operation.Purchased(null) == PurchaseOrigin.None)
                toolView.StatusMessage.Text = Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.nolicense);
            else
                toolView.StatusMessage.Visibility = ViewStates.Gone;

            // Worked cases: with 0 buttons the container is hidden. With 1 button and Button1Dark,
            // the first slot is hidden and the second shows Button1's text. With 1 button and no
            // Button1Dark, only the first slot shows. With 2 buttons, both show.
            toolView.Buttons.Visibility = tool.Buttons > 0 ? ViewStates.Visible : ViewStates.Gone;
            toolView.Button1.Visibility = tool.Buttons == 1 && tool.Button1Dark ? ViewStates.Gone : ViewStates.Visible;
            toolView.Button2.Visibility = (tool.Buttons < 2) && !tool.Button1Dark ? ViewStates.Gone : ViewStates.Visible;

            toolView.Button1.Text = tool.Button1;
            toolView.Button2.Text = tool.Buttons == 1 && tool.Button1Dark ? tool.Button1 : tool.Button2;

            // Uses the same two conditions as the status message: buttons are enabled unless a
            // connection is required and absent, or a licence is required and Purchased reports
            // None.
            var enableButtons = (!tool.ButtonsConnectRequired || connected) && (!tool.ButtonsLicenseRequired || (Operation.Purchased(null) != PurchaseOrigin.None));
            toolView.Button1.Enabled = enableButtons;
            toolView.Button2.Enabled = enableButtons;

            // Holders are recycled, so handlers are cleared before rewiring; otherwise a row once
            // bound as DTC would keep its DTC actions, and the += below would stack duplicates.
            toolView.ClickButton1 = null;
            toolView.ClickButton2 = null;

            if (tool.ToolType == ToolType.DTC)
            {
                // If several rows were DTC tools, the last one bound would be the one the static
                // helpers change.
                ToolsFragment.DtcTool = toolView;

                toolView.ClickButton1 += DTCReadClick;
                // The lambda wraps the holder in ToolEventArgs, so the clear action updates this
                // row's message rather than whichever row DtcTool points to later.
                toolView.ClickButton2 += (sender, args) => DTCClearClick(sender, new ToolEventArgs(toolView));
            }
        }

        private void DTCReadClick(object sender, EventArgs args)
        {
            var intent = new Intent(CrossCurrentActivity.Current.Activity, typeof(DtcActivity));
            // ExcludeFromRecents keeps the DTC screen out of the recent-apps list.
            intent.AddFlags(ActivityFlags.ExcludeFromRecents);

            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        private void DTCClearClick(object sender, ToolEventArgs args)
        {
            Task.Run(() =>
            {
                // Runs on the worker thread; every view change below is posted to the UI thread in
                // order: the clearing text, then the cleared or error text, then visibility.
                MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Wait);

                var toolView = args.ToolViewHolder;
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    toolView.StatusMessage.Text = CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.clearingdtc);
                });

                try
                {
                    Operation.ClearFaultCodes();
                    CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                    {
                        toolView.StatusMessage.Text = CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.dtccleared);
                    });
                }
                catch (Exception)
                {
                    CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                    {
                        toolView.StatusMessage.Text = CrossCurrentActivity.Current.AppContext.Resources.GetString(Resource.String.dtccleareerror);
                    });
                }
                
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    // The message may have been hidden by the last bind or by HideStatus, so it is
                    // shown again after the result text is set.
                    toolView.StatusMessage.Visibility = ViewStates.Visible;
                });

                MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.None);
            });
        }

        public override int ItemCount => _viewModel.Items.Count;

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            _activity.RunOnUiThread(NotifyDataSetChanged);
        }
    }

    /// <summary>
    /// Holds a tool row's views; Button1 and Button2 forward clicks to ClickButton1 and
    /// ClickButton2.
    /// </summary>
    public class ToolViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Public fields that the adapter resets on each bind; the Click lambdas invoke whatever
        /// handler is current, and null means a click does nothing.
        /// </summary>
        public EventHandler ClickButton1;
        public EventHandler ClickButton2;

        public ToolViewHolder(View itemView) : base(itemView)
        {
            View = itemView;

            Title = itemView.FindViewById<TextView>(Resource.Id.tooltitle);
            Description = itemView.FindViewById<TextView>(Resource.Id.tooldescription);
            StatusMessage = itemView.FindViewById<TextView>(Resource.Id.statusmessage);

            Buttons = itemView.FindViewById<LinearLayout>(Resource.Id.toolbuttons);

            Button1 = itemView.FindViewById<Button>(Resource.Id.button1);
            Button2 = itemView.FindViewById<Button>(Resource.Id.button2);

            Button1.Click += (sender, args) => { ClickButton1?.Invoke(sender, args); };
            Button2.Click += (sender, args) => { ClickButton2?.Invoke(sender, args); };
        }

        public View View { get; set; }
        public TextView Title { get; set; }
        public TextView Description { get; set; }
        public TextView ConnectRequired { get; set; }
        public TextView PurchaseRequired { get; set; }
        public TextView StatusMessage { get; set; }
        public LinearLayout Buttons { get; set; }
        public Button Button1 { get; set; }
        public Button Button2 { get; set; }
    }

    /// <summary>
    /// Carries the row's holder to DTCClearClick, so the worker can update that row's status
    /// message.
    /// </summary>
    public class ToolEventArgs : EventArgs
    {
        public ToolViewHolder ToolViewHolder;

        public ToolEventArgs(ToolViewHolder toolViewHolder)
        {
            ToolViewHolder = toolViewHolder;
        }
    }
}
