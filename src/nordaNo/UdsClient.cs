/*
 * Talks UDS to the engine ECU through any cable adapter. Request wraps service bytes in a
 * length-prefixed frame, sends it, reads the 4-byte header and then the body, and turns a negative
 * reply into UdsException. The identifier reads, fault memory calls, keep-alive and flash routine
 * all go through Request, whose lock allows one exchange at a time so replies from different
 * threads cannot interleave. Disposing the client disposes the adapter it was given.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using nordaNo.CustomCable;

namespace nordaNo.Flashing
{
    public static class Did
    {
        public const ushort VIN = 0xF190, Variant = 0xF101, Software = 0xF102, Coding = 0xF103,
            Fingerprint = 0xF104, DriveMode = 0xF105, PartNo = 0xF187, SerialNo = 0xF18C;
    }

    public class UdsException : Exception
    {
        public byte Nrc;

        public UdsException(byte sid, byte nrc) : base($"ECU refused service 0x{sid:X2}: NRC 0x{nrc:X2}")
        {
            Nrc = nrc;
        }
    }

    // UDS (ISO 14229) to the engine ECU; frame: length (4, big-endian), control 0x0001, source, target, UDS bytes
    public class UdsClient : IDisposable
    {
        private const byte Tester = 0xF4, Ecu = 0x12;
        private const int Timeout = 3000;
        private readonly ICustomCableInterfaceAdapter _adapter;
        private readonly object _lock = new object();

        public UdsClient(ICustomCableInterfaceAdapter adapter)
        {
            _adapter = adapter;
        }

        public byte[] Request(params byte[] uds)
        {
            lock (_lock)
            {
                var frame = new byte[8 + uds.Length];
                // The length counts everything after itself: 4 header bytes (control 0x0001 in
                // bytes 4-5, tester, ECU) plus the UDS bytes, so a 3-byte request gives length 7
                // in an 11-byte frame.
                BinaryPrimitives.WriteInt32BigEndian(frame, 4 + uds.Length);
                frame[5] = 0x01;
                frame[6] = Tester;
                frame[7] = Ecu;
                uds.CopyTo(frame, 8);
                if (!_adapter.InterfaceSendData(frame, frame.Length, false, 0))
                {
                    throw new IOException("Sending to the ECU failed");
                }
                var head = new byte[4];
                if (!_adapter.InterfaceReceiveData(head, 0, 4, Timeout, Timeout))
                {
                    throw new TimeoutException("No answer from the ECU");
                }
                int length = BinaryPrimitives.ReadInt32BigEndian(head);
                // At least 5 bytes are needed to reach the response service byte at rest[4];
                // lengths above 0x10000 are refused before the buffer is allocated.
                if (length < 5 || length > 0x10000)
                {
                    throw new IOException("Bad frame from the ECU");
                }
                var rest = new byte[length];
                if (!_adapter.InterfaceReceiveData(rest, 0, length, Timeout, Timeout))
                {
                    throw new TimeoutException("Incomplete answer from the ECU");
                }
                // rest[5] echoes the refused service and rest[6] holds the NRC; a reply too short
                // for it reports NRC 0.
                if (rest[4] == 0x7F)
                {
                    throw new UdsException(uds[0], length > 6 ? rest[6] : (byte)0);
                }
                // Strips the header and the response service byte, so callers index from the byte
                // after it.
                return rest[5..];
            }
        }

        private byte[] ReadDid(ushort did) => Request(0x22, (byte)(did >> 8), (byte)did);

        /// <summary>
        /// The data starts with the 2-byte echoed DID, so the text begins at index 2.
        /// </summary>
        public string ReadString(ushort did) => Encoding.ASCII.GetString(ReadDid(did)[2..]);

        public byte ReadByte(ushort did) => ReadDid(did)[2];

        public bool Alive()
        {
            try
            {
                Request(0x3E, 0x00);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public List<string> ReadFaultCodes()
        {
            // Subfunction 0x02 with mask 0xFF reports codes of any status. The data is the echoed
            // subfunction and availability mask, then 4-byte records of a 3-byte code and a status
            // byte; only the code becomes hex, e.g. 1A 2B 3C gives "1A2B3C", and a trailing
            // partial record is dropped.
            var data = Request(0x19, 0x02, 0xFF);
            var codes = new List<string>();
            for (int i = 2; i + 4 <= data.Length; i += 4)
            {
                codes.Add(Convert.ToHexString(data, i, 3));
            }
            return codes;
        }

        public void ClearFaultCodes()
        {
            Request(0x14, 0xFF, 0xFF, 0xFF);
        }

        public void Flash(byte mode, bool update, Action<double> progress)
        {
            // Starts routine 0xFF00 with mode and the update flag as arguments, then polls its
            // results every 100 ms.
            Request(0x31, 0x01, 0xFF, 0x00, mode, (byte)(update ? 1 : 0));
            while (true)
            {
                // The data is subfunction, routine id high and low bytes, then the percentage; 45
                // reports 0.45, any value of 100 or more ends the loop, and a negative reply or
                // timeout throws out of it.
                int percent = Request(0x31, 0x03, 0xFF, 0x00)[3];
                progress?.Invoke(percent / 100.0);
                if (percent >= 100)
                {
                    return;
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            _adapter.Dispose();
        }
    }
}
