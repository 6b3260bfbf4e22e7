// Stand-in for the car's engine ECU (UDS target 0x12) behind the Wi-Fi adapter / ENET, one TCP client at a time.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace CarStandIn
{
    public class CarServer
    {
        private const ushort VIN = 0xF190, Variant = 0xF101, Software = 0xF102, Coding = 0xF103,
            Fingerprint = 0xF104, Mode = 0xF105, PartNo = 0xF187, SerialNo = 0xF18C;
        private static readonly string[] Modes = { "None", "AWD", "RWD", "Track", "Snow" };

        private class CarData
        {
            public string VIN = "", Series = "E", Variant = "", ZB = "", Coding = "", Fingerprint = "", PartNo = "", SerialNo = "", DriveMode = "None";
            public List<string> XWE = new List<string>(), FaultCodes = new List<string>();
        }

        private readonly CarData _car;
        private readonly TcpListener _listener;
        private TcpClient _client;
        private int _flashMode, _progress = -1;

        public CarServer(string jsonFile, int port)
        {
            _car = JsonConvert.DeserializeObject<CarData>(File.ReadAllText(jsonFile));
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string DriveMode => _car.DriveMode;
        public List<string> FaultCodes => _car.FaultCodes;

        public void Start()
        {
            _listener.Start();
            Console.WriteLine($"car {_car.VIN} listening on {_listener.LocalEndpoint}");
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            _client?.Dispose();
        }

        private void Serve()
        {
            while (true)
            {
                try
                {
                    _client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (_client)
                {
                    try
                    {
                        var stream = _client.GetStream();
                        while (true)
                        {
                            var request = Read(stream, BinaryPrimitives.ReadInt32BigEndian(Read(stream, 4)))[4..];
                            var answer = Answer(request);
                            Console.WriteLine($"car {Convert.ToHexString(request)} -> {Convert.ToHexString(answer)}");
                            var reply = new byte[8 + answer.Length];
                            BinaryPrimitives.WriteInt32BigEndian(reply, 4 + answer.Length);
                            reply[5] = 0x01;
                            reply[6] = 0x12;
                            reply[7] = 0xF4;
                            answer.CopyTo(reply, 8);
                            stream.Write(reply);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static byte[] Read(Stream stream, int length)
        {
            var data = new byte[length];
            stream.ReadExactly(data);
            return data;
        }

        private byte[] Answer(byte[] r)
        {
            switch (r[0])
            {
                case 0x22:
                    var value = Did((ushort)((r[1] << 8) | r[2]));
                    return value == null ? new byte[] { 0x7F, 0x22, 0x31 } : new byte[] { 0x62, r[1], r[2] }.Concat(value).ToArray();
                case 0x3E:
                    return new byte[] { 0x7E, 0x00 };
                case 0x19:
                    // Answers with subfunction 0x02 and mask 0xFF whatever was asked, where a UDS
                    // ECU echoes the requested subfunction; each stored code is followed by the
                    // byte 0x08.
                    return new byte[] { 0x59, 0x02, 0xFF }.Concat(_car.FaultCodes.SelectMany(c => Convert.FromHexString(c).Append((byte)0x08))).ToArray();
                case 0x14:
                    // Clears every stored code whatever group the request names, where UDS clears
                    // only the requested group.
                    _car.FaultCodes.Clear();
                    return new byte[] { 0x54 };
                // The routine identifier in bytes 2 and 3 is not checked here, so any routine
                // starts the flash, where a UDS ECU answers an unknown routine with a negative
                // response.
                case 0x31 when r[1] == 0x01:
                    _flashMode = r[4];
                    _progress = 0;
                    return new byte[] { 0x71, 0x01, 0xFF, 0x00 };
                case 0x31 when r[1] == 0x03 && _progress >= 0:
                    _progress = Math.Min(100, _progress + 20);
                    if (_progress == 100)
                    {
                        _car.DriveMode = Modes[_flashMode];
                    }
                    return new byte[] { 0x71, 0x03, 0xFF, 0x00, (byte)_progress };
                case 0x31:
                    return new byte[] { 0x7F, 0x31, 0x24 };
                default:
                    return new byte[] { 0x7F, r[0], 0x11 };
            }
        }

        private byte[] Did(ushort did)
        {
            switch (did)
            {
                case VIN: return Encoding.ASCII.GetBytes(_car.VIN);
                case Variant: return Encoding.ASCII.GetBytes(_car.Variant);
                case Software: return Encoding.ASCII.GetBytes(_car.Series == "F" ? string.Join(";", _car.XWE) : _car.ZB);
                case Coding: return Encoding.ASCII.GetBytes(_car.Coding);
                case Fingerprint: return Encoding.ASCII.GetBytes(_car.Fingerprint);
                case Mode: return new[] { (byte)Math.Max(0, Array.IndexOf(Modes, _car.DriveMode)) };
                case PartNo: return Encoding.ASCII.GetBytes(_car.PartNo);
                case SerialNo: return Encoding.ASCII.GetBytes(_car.SerialNo);
                default: return null;
            }
        }
    }
}
