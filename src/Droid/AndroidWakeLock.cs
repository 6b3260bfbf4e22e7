/*
 * Keeps the device awake by holding one static full wake lock together with the keep-screen-on
 * flag on the current activity's window. The lock and the flag are set together and cleared
 * together.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Plugin.CurrentActivity;

namespace syreFen.Droid
{
    public static class AndroidWakeLock
    {
        private static PowerManager.WakeLock _Lock;

        public static bool AcquireWakeLock()
        {
            // Only one lock exists at a time. A second acquire returns false and leaves the held
            // lock as it is; a release with nothing held also returns false.
            if (_Lock != null)
                return false;

            _Lock = (CrossCurrentActivity.Current.Activity.GetSystemService(Context.PowerService) as PowerManager).NewWakeLock(WakeLockFlags.Full, "nordano::FullWakeLock");
            _Lock.Acquire();
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                CrossCurrentActivity.Current.Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            });

            return true;
        }

        public static bool ReleaseWakeLock()
        {
            if (_Lock == null)
                return false;

            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                CrossCurrentActivity.Current.Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            });

            _Lock.Release();
            _Lock = null;

            return true;
        }
    }
}
