/*
 * Tracks the USB cable and its access permission through static state and events.
 * UsbBroadcastReceiver is declared for attach and detach broadcasts; it updates AndroidUsbStatus
 * and raises its connected or removed event. AndroidUsbPermission.Request finds the first matching
 * device and grants at once if access is already allowed. Otherwise it registers a receiver once
 * and asks the UsbManager, and its OnReceive later checks the stored device, raising the
 * permission event only when access is held.
 */
using Android.Content;
using Android.Hardware.Usb;

namespace syreFen.Droid
{
    internal class AndroidUsbPermission : BroadcastReceiver
    {
        private const string USB_PERMISSION = "nordaNo.USB_PERMISSION";
        /// <summary>
        /// This manager is fetched from the application context when the type initializes and is
        /// shared by Request and OnReceive.
        /// </summary>
        private static readonly UsbManager Manager = Android.App.Application.Context.GetSystemService(Context.UsbService) as UsbManager;
        /// <summary>
        /// Each Request call replaces this device, and OnReceive checks permission against it.
        /// </summary>
        private static UsbDevice Device;
        /// <summary>
        /// This flag keeps the permission receiver from being registered more than once, however
        /// often Request runs.
        /// </summary>
        private static bool Registered;

        public static void Request()
        {
            Device = GetUsbDevice(Manager);
            if (Device == null)
            {
                return;
            }

            if (Manager.HasPermission(Device))
            {
                AndroidUsbStatus.GrantPermission();
                return;
            }
            if (!Registered)
            {
                Android.App.Application.Context.RegisterReceiver(new AndroidUsbPermission(), new IntentFilter(USB_PERMISSION));
                Registered = true;
            }
            // The system answers with the USB_PERMISSION broadcast whether access was granted or
            // denied, which is why OnReceive checks permission again.
            Android.App.PendingIntent permissionIntent = Android.App.PendingIntent.GetBroadcast(Android.App.Application.Context, 0, new Intent(USB_PERMISSION), 0);
            Manager.RequestPermission(Device, permissionIntent);
        }

        private static UsbDevice GetUsbDevice(UsbManager usbManager)
        {
            // Returns the first device with vendor id 1027 and product id 0 or 0x6001; when
            // several match, enumeration order decides which one wins.
            foreach ((string deviceName, UsbDevice usbDevice) in usbManager.DeviceList)
            {
                if (usbDevice.VendorId != 1027)
                {
                    continue;
                }
                if (usbDevice.ProductId != 0 && usbDevice.ProductId != 0x6001)
                {
                    continue;
                }
                return usbDevice;
            }

            return null;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (!Manager.HasPermission(Device))
            {
                return;
            }
            AndroidUsbStatus.GrantPermission();
        }
    }

	public static class AndroidUsbStatus
    {
        public static bool DeviceConnected { get; private set; }
        public static bool PermissionGranted { get; private set; }

        /// <summary>
        /// A disconnect also clears PermissionGranted, so a replugged device has to be granted
        /// access again.
        /// </summary>
        public static void SetDeviceConnected(bool connected)
        {
            DeviceConnected = connected;
            if (!connected)
            {
                PermissionGranted = false;
            }
        }

        public static event System.EventHandler UsbConnected;
        public static event System.EventHandler UsbPermission;
        public static event System.EventHandler UsbRemoved;

        public static void Connected()
        {
            UsbConnected?.Invoke(null, System.EventArgs.Empty);
        }

        public static void GrantPermission()
        {
            // The flag is set before the event is raised, so handlers already read it as granted.
            PermissionGranted = true;
            UsbPermission?.Invoke(null, System.EventArgs.Empty);
        }

        public static void Removed()
        {
            UsbRemoved?.Invoke(null, System.EventArgs.Empty);
        }
    }

    [BroadcastReceiver(Exported = true, Enabled = true, Permission = "android.permission.USB_PERMISSION")]
    [Android.App.UsesFeature("android.hardware.usb.host", Required = true)]
	[Android.App.MetaData("android.hardware.usb.action.USB_DEVICE_ATTACHED", Resource = "@xml/device_filter")]
	[Android.App.MetaData("android.hardware.usb.action.USB_DEVICE_DETACHED", Resource = "@xml/device_filter")]
	[Android.App.IntentFilter(new[] { UsbManager.ActionUsbDeviceAttached, UsbManager.ActionUsbDeviceDetached })]
    public class UsbBroadcastReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			// The connection flag is updated before each event fires, so listeners read the new
			// state.
			if (intent.Action == UsbManager.ActionUsbDeviceAttached)
			{
                AndroidUsbStatus.SetDeviceConnected(true);
                AndroidUsbStatus.Connected();
			}
            else if (intent.Action == UsbManager.ActionUsbDeviceDetached)
			{
				AndroidUsbStatus.SetDeviceConnected(false);
				AndroidUsbStatus.Removed();
			}
		}
	}
}
