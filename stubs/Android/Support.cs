// Stand-in for the Android host's support libraries (v4 fragments, v7 AppCompat / Toolbar / RecyclerView), not the real thing.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Support.V7.Widget;

namespace Android.Support.V4.App
{
    // Added fragments follow the activity's start/resume/pause/stop.
    public class FragmentActivity : Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
        public FragmentManager SupportFragmentManager { get; }

        /// <summary>
        /// Only start, resume, pause and stop reach fragments here; the support library also sends
        /// them attach, activity-created, destroy and detach calls.
        /// </summary>
        protected internal override void OnStart() { base.OnStart(); Each(f => f.OnStart()); }
        protected internal override void OnResume() { base.OnResume(); Each(f => f.OnResume()); }
        protected internal override void OnPause() { Each(f => f.OnPause()); base.OnPause(); }
        protected internal override void OnStop() { Each(f => f.OnStop()); base.OnStop(); }

        void Each(System.Action<Fragment> call)
        {
            foreach (var entry in SupportFragmentManager.Added.ToArray())
            {
                call(entry.Fragment);
            }
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal bool Created;
        public Bundle Arguments { get; set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        internal readonly List<(int Container, Fragment Fragment)> Added = new();
        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Execute(int containerId, Fragment fragment, bool replace)
        {
            // A missing container throws InvalidOperationException here, where the support library
            // throws IllegalArgumentException.
            var container = activity.FindViewById(containerId) as ViewGroup
                ?? throw new System.InvalidOperationException($"No view found for id {AppRes.IdName(containerId) ?? containerId.ToString()} for fragment {fragment.GetType().Name}");
            foreach (var old in replace ? Added.Where(a => a.Container == containerId).ToList() : new())
            {
                Added.Remove(old);
                var f = old.Fragment;
                if (activity.State > 1) f.OnPause();
                if (activity.State > 0) f.OnStop();
                f.OnDestroyView();
                if (f.View != null) container.RemoveView(f.View);
                f.View = null;
            }
            fragment.Activity = activity;
            fragment.FragmentManager = this;
            if (!fragment.Created)
            {
                fragment.Created = true;
                fragment.OnCreate(null);
            }
            fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            if (fragment.View != null) container.AddView(fragment.View);
            Added.Add((containerId, fragment));
            if (activity.State > 0) fragment.OnStart();
            if (activity.State > 1) fragment.OnResume();
        }
    }

    // Commit posts the work to the UI thread, as Android does.
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int Id, Fragment Fragment, bool Replace)> ops = new();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add((containerViewId, fragment, true)); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) { ops.Add((containerViewId, fragment, false)); return this; }
        public int CommitAllowingStateLoss() => Commit();

        public int Commit()
        {
            HostRuntime.Post(() => ops.ForEach(o => manager.Execute(o.Id, o.Fragment, o.Replace)));
            // Returns 0 here; the support library returns the back stack entry's identifier, or a
            // negative number if none was added to the back stack.
            return 0;
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            toolbar.Title ??= GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            SupportActionBar = new ActionBar(toolbar);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Toolbar toolbar;
        internal ActionBar(Toolbar toolbar) { this.toolbar = toolbar; }

        public string Title
        {
            get => toolbar.Title;
            set => toolbar.Title = value;
        }

        /// <summary>
        /// Both do nothing here, unlike the support ActionBar, which shows the up or home button
        /// when enabled.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public void SetHomeButtonEnabled(bool enabled) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public string Title { get; set; }
        public Drawable NavigationIcon { get; private set; }
        public void SetNavigationIcon(int resId) => NavigationIcon = AppRes.Drawable(resId);
    }

    // Rebuilds every row on SetAdapter and NotifyDataSetChanged: child i is the row of position i.
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        public RecyclerView(Context context) : base(context) { }
        public bool HasFixedSize { get; set; }
        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null) adapter.Owner = null;
            adapter = value;
            if (adapter != null) adapter.Owner = this;
            Rebuild();
        }

        void Rebuild()
        {
            RemoveAllViews();
            for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
            {
                // The view type is always 0 and every row is built at once here, whereas the
                // support RecyclerView asks GetItemViewType and builds and reuses holders only for
                // visible rows.
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.AdapterPosition = i;
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner;
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() => Owner?.Rebuild();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }
    }
}
