// Stand-in for the Android host (Mono.Android): the text-mode runtime doing the system's part (UI thread,
// activity stack, broadcasts, resources, screen dump); not the real thing.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class HostRuntime
    {
        const string FtdiName = "/dev/bus/usb/001/002";
        public static readonly List<Exception> Errors = new();
        static readonly Queue<Action> queue = new();
        static readonly List<Activity> stack = new();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new();
        static readonly Dictionary<Type, BroadcastReceiver> declared = new();
        static Thread ui;
        static bool busy, stopped = true;
        static long last;
        static OptionsMenu menu = new();
        internal static volatile AlertDialog Dialog;
        internal static Assembly AppAssembly;
        internal static Application App;
        internal static string AppDir;
        internal static UsbManager Usb;
        internal static PowerManager Power;

        public static Activity Current { get { lock (stack) return stack.Count > 0 ? stack[^1] : null; } }
        public static bool Running => !stopped && Current != null;
        // Android touches views on its UI thread only.
        internal static bool OffUiThread => !stopped && Thread.CurrentThread != ui;

        // The phone's network, switched by the user (the host's network on|off); on at start.
        public static bool Network { get; set; } = true;

        public static void Start(Assembly app)
        {
            Stop();
            AppAssembly = app;
            AppDir = Path.GetDirectoryName(app.Location);
            AppRes.Load(app);
            Application.Context = App = new Application();
            Usb = new UsbManager();
            Power = new PowerManager();
            lock (Errors) Errors.Clear();
            Network = true;
            var main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException($"no [Activity(MainLauncher = true)] in {app.GetName().Name}");
            stopped = false;
            ui = new Thread(Loop) { IsBackground = true, Name = "ui" };
            ui.Start();
            StartActivity(new Intent(App, main));
        }

        public static void Stop()
        {
            lock (queue)
            {
                stopped = true;
                queue.Clear();
                Monitor.PulseAll(queue);
            }
            if (ui != null && ui != Thread.CurrentThread) ui.Join(2000);
            lock (stack) stack.Clear();
            lock (receivers) receivers.Clear();
            declared.Clear();
            Dialog = null;
            menu = new OptionsMenu();
        }

        static void Loop()
        {
            while (true)
            {
                Action work;
                lock (queue)
                {
                    while (queue.Count == 0 && !stopped && ui == Thread.CurrentThread) Monitor.Wait(queue);
                    if (stopped || ui != Thread.CurrentThread) return;
                    work = queue.Dequeue();
                    busy = true;
                }
                try { work(); }
                catch (Exception e) { Crash(e); }
                lock (queue) (busy, last) = (false, Environment.TickCount64);
            }
        }

        static void Crash(Exception e)
        {
            if (e is TargetInvocationException { InnerException: { } inner }) e = inner;
            lock (Errors) Errors.Add(e);
            Console.Error.WriteLine("crash: " + e);
        }

        public static void Post(Action action)
        {
            lock (queue)
            {
                if (stopped) return;
                queue.Enqueue(action);
                last = Environment.TickCount64;
                Monitor.Pulse(queue);
            }
        }

        internal static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == ui) action();
            else Post(action);
        }

        // Runs on the UI thread and waits (30 s at most); exceptions come back to the caller.
        public static void Run(Action action) => Get(() => { action(); return 0; });

        static T Get<T>(Func<T> f)
        {
            if (Thread.CurrentThread == ui) return f();
            if (stopped) throw new InvalidOperationException("the host is not running");
            var task = new Task<T>(f);
            Post(task.RunSynchronously);
            return task.WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
        }

        public static bool WaitIdle(int quietMs = 300, int timeoutMs = 15000) => WaitFor(() =>
        {
            lock (queue) return queue.Count == 0 && !busy && Environment.TickCount64 - last >= quietMs;
        }, timeoutMs);

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var end = Environment.TickCount64 + timeoutMs;
            while (!condition())
            {
                if (Environment.TickCount64 > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        // Activity stack: StartActivity pushes (the one below pauses, then stops), Finish pops.
        internal static void StartActivity(Intent intent)
        {
            if (intent.Component == null) throw new InvalidOperationException($"no activity found to handle intent {intent.Action}");
            Post(() =>
            {
                var previous = Current;
                if (previous != null) Move(previous, 1);
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                lock (stack) stack.Add(activity);
                // OnCreate always gets a null Bundle here, so no saved state is ever restored.
                activity.OnCreate(null);
                if (!activity.Finishing) Move(activity, 2);
                if (previous == null) return;
                Move(previous, 0);
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) previous.Finish();
            });
        }

        internal static void Remove(Activity activity)
        {
            lock (stack)
            {
                if (!stack.Contains(activity)) return;
            }
            // A stopped activity is only destroyed; a running one pauses first.
            if (activity.State > 0) Move(activity, 1);
            lock (stack) stack.Remove(activity);
            if (Current is Activity below) Move(below, 2);
            else menu = new OptionsMenu();
            Move(activity, 0);
            activity.OnDestroy();
        }

        // Moves an activity between the states created (0), started (1) and resumed (2).
        static void Move(Activity a, int state)
        {
            if (a.State < 1 && state > 0) { a.State = 1; a.OnStart(); }
            if (a.State < 2 && state > 1) { a.State = 2; a.OnResume(); BuildMenu(a); }
            if (a.State > 1 && state < 2) { a.State = 1; a.OnPause(); }
            if (a.State > 0 && state < 1) { a.State = 0; a.OnStop(); }
        }

        internal static void BuildMenu(Activity a)
        {
            if (a != Current) return;
            var m = new OptionsMenu();
            menu = a.OnCreateOptionsMenu(m) ? m : new OptionsMenu();
        }

        // Broadcasts go to receivers registered in code and to the app's [BroadcastReceiver] + [IntentFilter] types.
        internal static void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter));
        }

        internal static void Broadcast(Intent intent) => Post(() =>
        {
            List<BroadcastReceiver> targets;
            lock (receivers) targets = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var type in AppAssembly.GetTypes().Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute))
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
            {
                // One cached instance per receiver type serves every broadcast; Android creates a
                // new object for each broadcast to a manifest-declared receiver.
                if (!declared.TryGetValue(type, out var r)) declared[type] = r = (BroadcastReceiver)Activator.CreateInstance(type);
                targets.Add(r);
            }
            foreach (var r in targets)
            {
                // A throwing receiver is recorded and the others still run; on Android it would
                // crash the process.
                try { r.OnReceive(App, intent); }
                catch (Exception e) { Crash(e); }
            }
        });

        public static void UsbAttach()
        {
            lock (Usb.Devices) Usb.Devices[FtdiName] = new UsbDevice(FtdiName, 1027, 0x6001);
            // These intents carry no extras; Android's attach and detach broadcasts carry the
            // UsbDevice in UsbManager.ExtraDevice.
            App.SendBroadcast(new Intent(UsbManager.ActionUsbDeviceAttached));
        }

        public static void UsbDetach()
        {
            lock (Usb.Devices)
            {
                Usb.Devices.Remove(FtdiName);
                Usb.Granted.Remove(FtdiName);
            }
            App.SendBroadcast(new Intent(UsbManager.ActionUsbDeviceDetached));
        }

        // The user's side: views are named by their Resource.Id name; a row is a RecyclerView child.
        // Find gives null for a view not on screen; Tap and Type throw.
        public static View Find(string id, int row = -1) => Get(() => Locate(id, row, false));

        static View Locate(string id, int row, bool required = true)
        {
            int n = AppRes.Id("Id", id);
            var root = Current?.Content ?? throw new InvalidOperationException("no activity");
            var view = row < 0
                ? Search(root, n, true) ?? Search(root, n, false)
                : Shown(root).OfType<RecyclerView>().Where(r => row < r.ChildCount).Select(r => r.GetChildAt(row).FindViewById(n)).FirstOrDefault(v => v != null);
            return view != null || !required ? view : throw new InvalidOperationException(row < 0 ? $"no view '{id}' on screen" : $"no view '{id}' in row {row}");
        }

        static View Search(View v, int id, bool shownOnly) => shownOnly && v.Visibility != ViewStates.Visible ? null : v.Id == id ? v
            : v is ViewGroup g && v is not RecyclerView ? Kids(g).Select(c => Search(c, id, shownOnly)).FirstOrDefault(x => x != null) : null;

        static IEnumerable<View> Kids(ViewGroup g) => Enumerable.Range(0, g.ChildCount).Select(g.GetChildAt).ToList();

        static IEnumerable<View> Shown(View v) => v.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { v }.Concat(v is ViewGroup g ? Kids(g).SelectMany(Shown) : Enumerable.Empty<View>());

        public static void Tap(string id, int row = -1) => Run(() =>
        {
            var view = Locate(id, row);
            for (var p = view; p != null; p = p.Parent)
            {
                if (p.Visibility != ViewStates.Visible) throw new InvalidOperationException($"'{id}' is not visible");
            }
            Post(() => view.PerformClick());
        });

        public static void Type(string id, string text) => Run(() =>
        {
            if (Locate(id, -1) is not EditText edit) throw new InvalidOperationException($"'{id}' is not an EditText");
            edit.Text = text;
        });

        public static void Menu(string title) => Run(() =>
        {
            var item = menu.Items.FirstOrDefault(i => string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"no menu item '{title}'");
            var activity = Current;
            Post(() => activity.OnOptionsItemSelected(item));
        });

        public static void DialogButton(string text) => Run(() =>
        {
            var dialog = Dialog ?? throw new InvalidOperationException("no dialog is open");
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button.Text == null) throw new InvalidOperationException($"the dialog has no button '{text}'");
            Dialog = null;
            Post(() => button.Handler?.Invoke(dialog, new DialogClickEventArgs(button.Which)));
        });

        // Back closes an open dialog, else goes to the activity's OnBackPressed.
        public static void Back() => Post(() =>
        {
            // Android runs a cancelable dialog's cancel and dismiss listeners on Back and ignores
            // Back on one that is not cancelable; this host just forgets the dialog either way.
            if (Dialog != null) Dialog = null;
            else Current?.OnBackPressed();
        });

        public static string Screen() => Get(() =>
        {
            var sb = new StringBuilder("== " + (Current?.GetType().Name ?? "(no activity)"));
            if (menu.Items.Count > 0) sb.Append(" [menu: " + string.Join(" | ", menu.Items.Select(i => i.Title)) + "]");
            sb.AppendLine();
            if (Current != null) Dump(Current.Content, 0, sb);
            if (Dialog is AlertDialog d) sb.AppendLine($"dialog \"{d.Title}\": {d.Message} " + string.Join(" ", d.Buttons.OrderBy(b => b.Which).Select(b => $"[{b.Text}]")));
            return sb.ToString().TrimEnd();
        });

        static void Dump(View v, int depth, StringBuilder sb)
        {
            var shown = v.Visibility == ViewStates.Visible;
            if (AppRes.IdName(v.Id) is string name)
            {
                sb.Append(' ', depth * 2).Append(name).Append(' ').Append(v.GetType().Name);
                if (v is TextView t) sb.Append($" \"{t.Text.Replace("\n", "\\n")}\"");
                if (v is Toolbar bar) sb.Append($" \"{bar.Title}\"");
                if (v is ProgressBar p) sb.Append($" {p.Progress}/{p.Max}");
                sb.AppendLine(!shown ? $" ({v.Visibility.ToString().ToLowerInvariant()})" : v.Enabled ? "" : " (disabled)");
                depth++;
            }
            if (!shown || v is not ViewGroup g) return;
            var rows = v is RecyclerView;
            foreach (var (c, i) in Kids(g).Select((c, i) => (c, i)))
            {
                if (rows) sb.Append(' ', depth * 2).AppendLine($"[{i}]");
                Dump(c, rows ? depth + 1 : depth, sb);
            }
        }
    }

    // The app's resources: names and ids through its Resource class, files in Resources/ next to its assembly.
    static class AppRes
    {
        static Dictionary<string, Dictionary<string, int>> ids;
        static Dictionary<string, Dictionary<int, string>> names;
        static Dictionary<string, string> strings, colors;
        static string dir;

        internal static void Load(Assembly app)
        {
            dir = Path.Combine(HostRuntime.AppDir, "Resources");
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>()
                ?? throw new InvalidOperationException($"{app.GetName().Name} has no [assembly: Android.Runtime.ResourceDesigner]");
            ids = app.GetType(designer.FullName, true).GetNestedTypes().ToDictionary(t => t.Name, t => t.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null)));
            names = ids.ToDictionary(k => k.Key, k => k.Value.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key));
            strings = new();
            colors = new();
            foreach (var e in Directory.GetFiles(Path.Combine(dir, "values"), "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
            {
                var n = (string)e.Attribute("name");
                // Only \', \" and \n are unescaped, and whitespace stays as written; Android also
                // collapses runs of whitespace and handles other escapes such as \t.
                if (e.Name == "string") strings[n] = e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
                else if (e.Name == "color") colors[n] = e.Value.Trim();
            }
        }

        internal static int Id(string kind, string name) => ids.TryGetValue(kind, out var d) && d.TryGetValue(name, out var v) ? v
            : throw new KeyNotFoundException($"Resource.{kind}.{name} does not exist");

        internal static string Name(string kind, int id) => names.TryGetValue(kind, out var d) && d.TryGetValue(id, out var n) ? n
            : throw new KeyNotFoundException($"no Resource.{kind} has the value 0x{id:x}");

        internal static string IdName(int id) => names != null && names.TryGetValue("Id", out var d) && d.TryGetValue(id, out var n) ? n : null;

        // "@+id/x", "@drawable/x", "@string/x", "@attr/x" -> the Resource.Kind.x value
        internal static int Ref(string value)
        {
            var parts = value.TrimStart('@', '+').Split('/');
            return Id(parts[0] == "attr" ? "Attribute" : char.ToUpperInvariant(parts[0][0]) + parts[0][1..], parts[1]);
        }

        static string Value(Dictionary<string, string> values, string kind, string name) => values.TryGetValue(name, out var s) ? s
            : throw new KeyNotFoundException($"{kind} '{name}' is missing from Resources/values");

        internal static string String(int id) => Value(strings, "string", Name("String", id));
        internal static string Text(string value) => value.StartsWith("@string/") ? String(Ref(value)) : value;
        internal static Graphics.Color Color(string value) => Graphics.Color.ParseColor(value.StartsWith("@color/") ? Value(colors, "color", value[7..]) : value);

        static string File(string folder, string name, params string[] extensions) => extensions.Select(x => Path.Combine(dir, folder, name + x)).FirstOrDefault(System.IO.File.Exists)
            ?? throw new FileNotFoundException($"{folder} '{name}' not found in {Path.Combine(dir, folder)}");

        // Intrinsic size from the PNG header.
        internal static Drawable Drawable(int id)
        {
            var head = new byte[24];
            using (var s = System.IO.File.OpenRead(File("drawable", Name("Drawable", id), ".png"))) s.ReadExactly(head);
            // Raw pixel size from the file; Android scales drawable resources by the screen
            // density.
            return new Drawable(BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(20)));
        }

        internal static View Inflate(Context context, int layout)
        {
            var name = Name("Layout", layout);
            return Build(context, XElement.Load(File("layout", name, ".axml", ".xml")), name);
        }

        // Short tags are Android.Widget / Android.Views types; dotted tags match any type's full name, ignoring case.
        static View Build(Context context, XElement e, string layout)
        {
            var tag = e.Name.LocalName;
            var mono = typeof(View).Assembly;
            var type = tag.Contains('.')
                ? new[] { mono, HostRuntime.AppAssembly }.SelectMany(a => a.GetTypes()).FirstOrDefault(t => string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase))
                : mono.GetType("Android.Widget." + tag) ?? mono.GetType("Android.Views." + tag);
            if (type == null) throw new InvalidOperationException($"layout '{layout}': unknown view <{tag}>");
            View view = null;
            try
            {
                var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                view = (View)(withAttrs != null ? withAttrs.Invoke(new object[] { context, new AttributeSet(e) }) : Activator.CreateInstance(type, context));
            }
            catch (TargetInvocationException x)
            {
                ExceptionDispatchInfo.Throw(x.InnerException);
            }
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration)) Apply(view, a.Name.LocalName, a.Value);
            foreach (var child in e.Elements()) ((ViewGroup)view).AddView(Build(context, child, layout));
            return view;
        }

        static void Apply(View v, string name, string value)
        {
            // Attributes not listed here, such as sizes, margins and padding, are ignored; Android
            // would apply them.
            switch (name)
            {
                case "id": v.Id = Ref(value); break;
                case "visibility": v.Visibility = Enum.Parse<ViewStates>(value, true); break;
                case "enabled": v.Enabled = value != "false"; break;
                case "backgroundTint": v.BackgroundTintList = ColorStateList.ValueOf(Color(value)); break;
                case "text" when v is TextView t: t.Text = Text(value); break;
                case "hint" when v is TextView t: t.Hint = Text(value); break;
                case "title" when v is Toolbar t: t.Title = Text(value); break;
            }
        }

        class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XElement element;
            public AttributeSet(XElement element) { this.element = element; }

            public string GetAttributeValue(string namespaceUri, string name) => element.Attributes()
                .FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
        }
    }
}
