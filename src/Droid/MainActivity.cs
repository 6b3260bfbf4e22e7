/*
 * Swaps the cars and tools fragments in main_container. It keeps itself in a static field so
 * static helpers can reach the running activity from anywhere. The menu is rebuilt on demand and
 * shows Log out only while an account exists.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace syreFen.Droid
{
    /// <summary>
    /// Holds BaseFragment (the car screens) or ToolsFragment in main_container; its menu switches
    /// between them and logs out.
    /// </summary>
    [Activity(Label = "syreFen")]
    public class MainActivity : BaseActivity
    {
        /// <summary>
        /// Menu item ids matched in OnOptionsItemSelected.
        /// </summary>
        private const int MenuCars = 1;
        private const int MenuTools = 2;
        private const int MenuLogout = 3;

        /// <summary>
        /// Set in OnCreate; until then the static helpers do nothing because of the ?. calls.
        /// </summary>
        private static MainActivity _instance;
        private BaseFragment _cars;
        private ToolsFragment _tools;

        public static Context Context => _instance;

        protected override int LayoutResource => Resource.Layout.activity_main;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _instance = this;
            // Both fragments are made once and reused on every switch.
            _cars = BaseFragment.NewInstance();
            _tools = ToolsFragment.NewInstance();
            Show(_cars);
        }

        private void Show(Android.Support.V4.App.Fragment fragment)
        {
            // Replace takes out the fragment shown before.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.main_container, fragment).Commit();
        }

        public static void SetProgressBusy(ProgressActivity.ProgressStyle style)
        {
            _instance?.ShowProgress(style);
        }

        public static void UpdateMenuOptions()
        {
            // InvalidateOptionsMenu makes OnCreateOptionsMenu run again; going through
            // RunOnUiThread lets background tasks call this.
            _instance?.RunOnUiThread(() => _instance.InvalidateOptionsMenu());
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, MenuCars, 0, "Cars");
            menu.Add(0, MenuTools, 1, "Tools");
            // Read each time the menu is built, so a login or logout shows only after
            // UpdateMenuOptions.
            if (Account.Exists)
                menu.Add(0, MenuLogout, 2, "Log out");
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuCars:
                    Show(_cars);
                    return true;
                case MenuTools:
                    Show(_tools);
                    return true;
                case MenuLogout:
                    // Forget clears the account and its cars first, then the car screens refresh,
                    // then the menu is rebuilt without Log out.
                    Account.Forget();
                    CarsFragment.ClearCars();
                    CarsFragment.UpdateLogin();
                    UpdateMenuOptions();
                    return true;
            }
            // Other items return false, so they are reported as not handled.
            return false;
        }
    }
}
