// Stand-in for the FTDI USB cable driver: connects only to a listed FTDI device (vendor 1027) with permission, then carries bytes to the car over TCP.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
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

        private static TcpClient _client;

        public static bool InterfaceConnect(string port, ConnectParameterType parameter)
        {
            InterfaceDisconnect();
            var manager = parameter.UsbManager;
            if (manager == null || !manager.DeviceList.Values.Any(d => d.VendorId == 1027 && manager.HasPermission(d)))
            {
                return false;
            }
            var car = (Environment.GetEnvironmentVariable("SYREFEN_CABLE") ?? "127.0.0.1:35000").Split(':');
            var client = new TcpClient { NoDelay = true };
            try
            {
                using var cancel = new CancellationTokenSource(2000);
                client.ConnectAsync(car[0], int.Parse(car[1]), cancel.Token).AsTask().GetAwaiter().GetResult();
                _client = client;
                return true;
            }
            catch (Exception)
            {
                client.Dispose();
                return false;
            }
        }

        public static bool InterfaceDisconnect()
        {
            _client?.Dispose();
            _client = null;
            return true;
        }

        public static bool CableReset() => _client != null;
        public static bool FlushBuffers() => _client != null;
        public static bool InterfaceSetConfig(int baudRate, int dataBits, nordaNo.Cable.CableInterfaceBase.SerialParity parity) => _client != null;

        public static bool InterfaceReceiveData(byte[] receiveData, int offset, int length, int timeout, int timeoutTelEnd)
        {
            try
            {
                long end = Environment.TickCount64 + timeout;
                while (length > 0)
                {
                    long left = end - Environment.TickCount64;
                    int read = left > 0 && _client.Client.Poll((int)left * 1000, SelectMode.SelectRead) ? _client.Client.Receive(receiveData, offset, length, SocketFlags.None) : 0;
                    if (read == 0)
                    {
                        return false;
                    }
                    offset += read;
                    length -= read;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool InterfaceSendData(byte[] sendData, int length, bool setDtr, double dtrTimeCorr)
        {
            try
            {
                return _client.Client.Send(sendData, 0, length, SocketFlags.None) == length;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
