// Stand-in for the FTDI USB cable driver: connects only to a listed FTDI device (vendor 1027) with permission, then carries bytes to the car over TCP.
using System;
using System.Linq;
using Android.Hardware.Usb;

namespace syreFen.Droid
{
    public static class FtdiInterface
    {
        public class ConnectParameterType
        {
            public ConnectParameterType(UsbManager usbManager)
            {
                UsbManager = usbManager;
            }

            public UsbManager UsbManager { get; }
        }

        // The bytes go to the car as the Wi-Fi adapter's do.
        private static nordaNo.Cable.TcpCableAdapter _cable;

        public static bool InterfaceConnect(string port, ConnectParameterType parameter)
        {
            InterfaceDisconnect();
            var manager = parameter.UsbManager;
            if (manager == null || !manager.DeviceList.Values.Any(d => d.VendorId == 1027 && manager.HasPermission(d)))
            {
                return false;
            }
            var cable = new nordaNo.Cable.TcpCableAdapter();
            try
            {
                cable.Init(Environment.GetEnvironmentVariable("SYREFEN_CABLE") ?? "127.0.0.1:35000");
                _cable = cable;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool InterfaceDisconnect()
        {
            _cable?.Dispose();
            _cable = null;
            return true;
        }

        public static bool CableReset() => _cable != null;
        public static bool FlushBuffers() => _cable != null;
        /// <summary>
        /// Baud rate, data bits and parity are ignored here because the bytes go over TCP, while a
        /// real FTDI cable would be set to them.
        /// </summary>
        public static bool InterfaceSetConfig(int baudRate, int dataBits, nordaNo.Cable.CableInterfaceBase.SerialParity parity) => _cable != null;

        public static bool InterfaceReceiveData(byte[] receiveData, int offset, int length, int timeout, int timeoutTelEnd) =>
            _cable != null && _cable.InterfaceReceiveData(receiveData, offset, length, timeout, timeoutTelEnd);

        public static bool InterfaceSendData(byte[] sendData, int length, bool setDtr, double dtrTimeCorr) =>
            _cable != null && _cable.InterfaceSendData(sendData, length, setDtr, dtrTimeCorr);
    }
}
