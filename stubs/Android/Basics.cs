// Stand-in for the Android host (Mono.Android / support libraries): small plain types, not the real thing.
using System;
using System.Collections.Generic;
using Android.App;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 28 here; on a device this is the running system's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public enum WakeLockFlags { Partial = 1, Full = 26 }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            /// <summary>
            /// Not reference-counted here: one Release clears IsHeld after any number of Acquire
            /// calls, where Android's default wake lock needs one Release per Acquire.
            /// </summary>
            public void Acquire() => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace Android.Text
{
    public enum BreakStrategy { Simple, HighQuality, Balanced }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public static Color White => new Color(-1);
        public int ToArgb() => argb;
        public static explicit operator int(Color c) => c.argb;

        public static Color ParseColor(string text)
        {
            var hex = text.Trim().TrimStart('#');
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }
            return new Color(unchecked((int)Convert.ToUInt32(hex, 16)));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int width, int height) { IntrinsicWidth = width; IntrinsicHeight = height; }
        public int IntrinsicWidth { get; }
        public int IntrinsicHeight { get; }
    }
}

namespace Android.Hardware.Usb
{
    public class UsbDevice : Java.Lang.Object
    {
        internal UsbDevice(string name, int vendorId, int productId) { DeviceName = name; VendorId = vendorId; ProductId = productId; }
        public string DeviceName { get; }
        public int VendorId { get; }
        public int ProductId { get; }
    }

    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        internal readonly Dictionary<string, UsbDevice> Devices = new();
        internal readonly HashSet<string> Granted = new();

        internal UsbManager() { }

        public IDictionary<string, UsbDevice> DeviceList
        {
            get { lock (Devices) return new Dictionary<string, UsbDevice>(Devices); }
        }

        public bool HasPermission(UsbDevice device)
        {
            lock (Devices) return Granted.Contains(device.DeviceName);
        }

        // The host answers the permission prompt as a user would: yes, after the current UI work.
        public void RequestPermission(UsbDevice device, PendingIntent pi) => HostRuntime.Post(() =>
        {
            lock (Devices)
            {
                if (Devices.ContainsKey(device.DeviceName))
                {
                    Granted.Add(device.DeviceName);
                }
            }
            pi.Send();
        });
    }
}
