/*
 * Defines the adapter contract the flashing code talks through, and one implementation that
 * carries the same byte stream over TCP instead of a serial line. Init must run first: it parses
 * "host:port", connects within two seconds and keeps the TcpClient that every later call uses.
 * Serial-only calls report success without doing anything, and send and receive return false on
 * any exception instead of throwing.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace nordaNo.CustomCable
{
    public interface ICustomCableInterfaceAdapter : IDisposable
    {
        void Init(string port);
        bool CablePresent();
        bool CableReset();
        bool FlushBuffers();
        bool InterfaceReceiveData(byte[] receiveData, int offset, int length, int timeout, int timeoutTelEnd);
        bool InterfaceSendData(byte[] sendData, int length, bool setDtr, double dtrTimeCorr);
        bool InterfaceSetConfig(int baudRate, int dataBits, nordaNo.Cable.CableInterfaceBase.SerialParity parity);
    }
}

namespace nordaNo.Cable
{
    public class CableInterfaceBase
    {
        public enum SerialParity { None, Odd, Even }
    }

    // Wi-Fi adapter / ENET link: the same bytes a cable carries, over TCP ("host:port").
    public class TcpCableAdapter : nordaNo.CustomCable.ICustomCableInterfaceAdapter
    {
        private TcpClient _client;

        public void Init(string port)
        {
            int colon = port.LastIndexOf(':');
            _client = new TcpClient { NoDelay = true };
            // The token cancels after 2000 ms; that surfaces as OperationCanceledException, which
            // becomes a TimeoutException naming the target, and every failure path disposes the
            // client first.
            using var cancel = new CancellationTokenSource(2000);
            try
            {
                _client.ConnectAsync(port.Substring(0, colon), int.Parse(port.Substring(colon + 1)), cancel.Token).AsTask().GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                _client.Dispose();
                throw new TimeoutException("No answer from " + port);
            }
            catch
            {
                _client.Dispose();
                throw;
            }
        }

        public bool CablePresent() => _client?.Connected == true;
        public bool CableReset() => true;
        public bool FlushBuffers() => true;
        public bool InterfaceSetConfig(int baudRate, int dataBits, CableInterfaceBase.SerialParity parity) => true;

        public bool InterfaceReceiveData(byte[] receiveData, int offset, int length, int timeout, int timeoutTelEnd)
        {
            // Any exception, including the NullReferenceException when Init never ran, yields
            // false.
            try
            {
                var socket = _client.Client;
                // timeout is one deadline in milliseconds for the whole read, not a limit per
                // chunk.
                long end = Environment.TickCount64 + timeout;
                while (length > 0)
                {
                    long left = end - Environment.TickCount64;
                    // Poll takes microseconds, so 2500 ms left waits up to 2,500,000 µs for data.
                    if (left <= 0 || !socket.Poll((int)left * 1000, SelectMode.SelectRead))
                    {
                        return false;
                    }
                    int read = socket.Receive(receiveData, offset, length, SocketFlags.None);
                    // A zero-byte read means the peer closed the connection, so the read fails
                    // instead of looping.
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

        public bool InterfaceSendData(byte[] sendData, int length, bool setDtr, double dtrTimeCorr)
        {
            try
            {
                _client.Client.Send(sendData, 0, length, SocketFlags.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
