/*
 * Base activity that inflates the layout named by the subclass and, when that layout has a
 * toolbar, makes it the support action bar with the up button shown. Subclasses choose the layout
 * by overriding LayoutResource, which OnCreate reads. Once OnCreate has found the toolbar,
 * ActionBarIcon can change its navigation icon.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace syreFen.Droid
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class BaseActivity : ProgressActivity
    {
        public Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // SetContentView runs before FindViewById so that the toolbar lookup searches the
            // subclass's layout. The base value of LayoutResource is 0, so each subclass is
            // expected to override it.
            SetContentView(LayoutResource);
            Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            // The toolbar is null when the layout has no view with the toolbar id; the action bar
            // setup is then skipped.
            if (Toolbar != null)
            {
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
        }

        protected virtual int LayoutResource {
            get => 0;
        }

        /// <summary>
        /// Write-only property; the null-conditional call makes it do nothing if the toolbar is
        /// null.
        /// </summary>
        protected int ActionBarIcon {
            set => Toolbar?.SetNavigationIcon(value);
        }
    }
}
