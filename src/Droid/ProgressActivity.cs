/*
 * A base activity whose layout may hold a "progress" overlay that ShowProgress shows or hides by
 * style.
 */
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace syreFen.Droid
{
    /// <summary>
    /// An activity with a busy/wait overlay (the "progress" view of its layout).
    /// </summary>
    public class ProgressActivity : AppCompatActivity
    {
        public enum ProgressStyle
        {
            None,
            Busy,
            Wait
        }

        public void ShowProgress(ProgressStyle style)
        {
            // Runs on the UI thread so background tasks can call it.
            RunOnUiThread(() =>
            {
                var overlay = FindViewById<LinearLayout>(Resource.Id.progress);
                // Layouts without the overlay are left as they are.
                if (overlay == null)
                    return;
                overlay.Visibility = style == ProgressStyle.None ? ViewStates.Gone : ViewStates.Visible;
                // Busy shows "Working..." and Wait shows "Please wait..."; the text is also set
                // when None hides the overlay.
                FindViewById<TextView>(Resource.Id.progress_text).Text = style == ProgressStyle.Wait ? "Please wait..." : "Working...";
            });
        }
    }
}
