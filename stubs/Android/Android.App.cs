// Stand-in for the Android host (Mono.Android): Android.App, not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label;
        public string Theme;
        public bool MainLauncher;
        public bool NoHistory;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesFeatureAttribute : Attribute
    {
        public UsesFeatureAttribute(string name) { Name = name; }
        public string Name { get; }
        public bool Required;
    }

    public class Application : Context
    {
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new();
        public static Context Context { get; internal set; }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivityDestroyed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
        }
    }

    // Lifecycle methods report to the registered callbacks from the base call, as Android does.
    public class Activity : Context
    {
        internal readonly FrameLayout Content;
        internal int State;
        internal bool Finishing;

        public Activity() { Content = new FrameLayout(this); }

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public Application Application => HostRuntime.App;

        protected internal virtual void OnCreate(Bundle savedInstanceState) => Each(c => c.OnActivityCreated(this, savedInstanceState));
        protected internal virtual void OnStart() => Each(c => c.OnActivityStarted(this));
        protected internal virtual void OnResume() => Each(c => c.OnActivityResumed(this));
        protected internal virtual void OnPause() => Each(c => c.OnActivityPaused(this));
        protected internal virtual void OnStop() => Each(c => c.OnActivityStopped(this));
        protected internal virtual void OnDestroy() => Each(c => c.OnActivityDestroyed(this));
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, Content, true);
        }

        public void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Action action) => HostRuntime.RunOnUiThread(action);
        public void InvalidateOptionsMenu() => HostRuntime.Post(() => HostRuntime.BuildMenu(this));

        public void Finish()
        {
            Finishing = true;
            HostRuntime.Post(() => HostRuntime.Remove(this));
        }

        void Each(Action<Application.IActivityLifecycleCallbacks> call)
        {
            foreach (var c in HostRuntime.App.Callbacks.ToArray())
            {
                call(c);
            }
        }
    }

    // The runtime holds one open dialog; HostRuntime.DialogButton presses one of its buttons.
    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

        public void Show() => HostRuntime.Dialog = this;

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new();
            /// <summary>
            /// The context is ignored in this stub; on Android the builder uses it for the dialog's
            /// theme and window.
            /// </summary>
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -3, handler);

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, which, handler));
                return this;
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;
        PendingIntent(Intent intent) { this.intent = intent; }
        /// <summary>
        /// This stub builds a new PendingIntent on each call and ignores requestCode and flags,
        /// whereas Android returns the existing one for a matching intent and request code and
        /// applies flags such as UpdateCurrent to it.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
        public void Send() => Application.Context.SendBroadcast(intent);
    }
}
