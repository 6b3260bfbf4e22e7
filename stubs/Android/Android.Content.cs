// Stand-in for the Android host (Mono.Android): Android.Content and Android.Content.Res, not the real thing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string UsbService = "usb";
        public const string PowerService = "power";

        public Resources Resources => new Resources();
        public AssetManager Assets => new AssetManager();
        public PackageManager PackageManager => new PackageManager();
        public string PackageName => PackageManager.Manifest().Attribute("package")?.Value;

        /// <summary>
        /// Names other than usb and power give null here, though Android serves many more.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            UsbService => HostRuntime.Usb,
            PowerService => HostRuntime.Power,
            _ => null
        };

        /// <summary>
        /// Always null in this stub; Android returns a matching sticky broadcast when there is one.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            HostRuntime.Register(receiver, filter);
            return null;
        }

        public void SendBroadcast(Intent intent) => HostRuntime.Broadcast(intent);
        public void StartActivity(Intent intent) => HostRuntime.StartActivity(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);
    }

    public class Intent : Java.Lang.Object
    {
        internal Type Component;
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public string Action { get; set; }
        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags { ExcludeFromRecents = 0x800000 }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new();
        public IntentFilter(params string[] actions) { Actions.AddRange(actions); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled;
        public bool Exported;
        public string Permission;
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public int VersionCode;
        public string VersionName;
    }

    public class PackageManager : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest() => XElement.Load(System.IO.Path.Combine(HostRuntime.AppDir, "AndroidManifest.xml"));

        /// <summary>
        /// packageName and flags are ignored and the manifest file is read on each call; Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var m = Manifest();
            return new PackageInfo
            {
                PackageName = m.Attribute("package")?.Value,
                VersionCode = int.Parse(m.Attribute(XName.Get("versionCode", AndroidNs))?.Value ?? "0"),
                VersionName = m.Attribute(XName.Get("versionName", AndroidNs))?.Value
            };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        public string GetString(int id) => AppRes.String(id);
    }

    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
        public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(HostRuntime.AppDir, "Assets", fileName));
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Color color) { DefaultColor = (int)color; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }

    // Index -> styleable attr id -> attr name (Resource.Attribute) -> the element's attribute value.
    public class TypedArray : Java.Lang.Object
    {
        readonly IAttributeSet set;
        readonly int[] attrs;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            this.set = set;
            this.attrs = attrs;
        }

        string Raw(int index) => set?.GetAttributeValue(null, AppRes.Name("Attribute", attrs[index]));

        public int GetResourceId(int index, int defValue) => Raw(index) is string s ? AppRes.Ref(s) : defValue;
        public Color GetColor(int index, int defValue) => Raw(index) is string s ? AppRes.Color(s) : new Color(defValue);
        public string GetString(int index) => Raw(index) is string s ? AppRes.Text(s) : null;
        public void Recycle() { }

        /// <summary>
        /// Takes the leading number and drops the unit, so "16dp" gives 16 at any density, while
        /// Android converts dp and sp to pixels by screen density.
        /// </summary>
        public int GetDimensionPixelSize(int index, int defValue) => Raw(index) is string s
            ? (int)double.Parse(new string(s.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()), CultureInfo.InvariantCulture)
            : defValue;
    }
}
