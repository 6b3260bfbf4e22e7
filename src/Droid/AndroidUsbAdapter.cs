/*
 * Adapts the shared cable interface to the Android USB stack by forwarding each call except
 * CablePresent to the static FtdiInterface. Init opens the connection through the activity's
 * UsbManager, so it has to run before configuring, sending or receiving, and Dispose closes that
 * same static connection.
 */
using Android.Content;
using Android.Hardware.Usb;

namespace syreFen.Droid
{
    public class AndroidUsbAdapter : nordaNo.CustomCable.ICustomCableInterfaceAdapter
    {
        public static string ACTION_USB_PERMISSION = "nordaNo.USB";
        private readonly Android.App.Activity _activity;

        public AndroidUsbAdapter(Android.App.Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// The port argument is not used; the connection is always opened under the fixed name
        /// "FTDI0" with the activity's USB service.
        /// </summary>
        public void Init(string port)
        {
            FtdiInterface.InterfaceConnect("FTDI0", new FtdiInterface.ConnectParameterType((UsbManager)_activity.GetSystemService(Context.UsbService)));
        }

        public bool CablePresent()
        {
			// Reports a cable on every call without asking the hardware.
			return true;
        }

        public bool CableReset()
        {
            return FtdiInterface.CableReset();
        }

        public void Dispose()
        {
            FtdiInterface.InterfaceDisconnect();
		}    

        public bool FlushBuffers()
        {
            return FtdiInterface.FlushBuffers();
        }

        public bool InterfaceReceiveData(byte[] receiveData, int offset, int length, int timeout, int timeoutTelEnd)
        {
            return FtdiInterface.InterfaceReceiveData(receiveData, offset, length, timeout, timeoutTelEnd);
        }

        public bool InterfaceSendData(byte[] sendData, int length, bool setDtr, double dtrTimeCorr)
        {
            return FtdiInterface.InterfaceSendData(sendData, length, setDtr, dtrTimeCorr);
        }

        public bool InterfaceSetConfig(int baudRate, int dataBits, nordaNo.Cable.CableInterfaceBase.SerialParity parity)
        {
            return FtdiInterface.InterfaceSetConfig(baudRate, dataBits, parity);
        }
    }
}
