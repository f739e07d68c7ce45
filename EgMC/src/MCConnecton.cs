using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace EgMC
{
    /// <summary>
    /// MC protocol client (binary 3E and 4E frames) over TCP. Every request carries the whole
    /// tag address: network, PC, request I/O and station numbers go into the frame header and the
    /// device into its binary code.
    /// </summary>
    public class MCConnecton
    {
        /// <summary>
        /// One batch read item: the tag address and type, and the raw data read, low word first.
        /// </summary>
        public struct MC_multidata_tp
        {
            public string address;
            public ushort type;
            public UInt64 value;
        }

        private const ushort CMD_BATCH_READ = 0x0401;
        private const ushort CMD_BATCH_WRITE = 0x1401;
        private const ushort SUB_WORD = 0x0000;
        private const ushort SUB_BIT = 0x0001;

        private string Ip;
        private int Port;
        private int ConnectTimeout;
        private int ReceiveTimeout;
        private TcpClient client;
        private NetworkStream stream;
        private ushort serial;

        public int SetConnectInfo(string ip, int port, int connectTimeoutMs, int receiveTimeoutMs)
        {
            this.Ip = ip;
            this.Port = port;
            this.ConnectTimeout = connectTimeoutMs;
            this.ReceiveTimeout = receiveTimeoutMs;
            return 0;
        }

        public int TcpConnect()
        {
            Disconnect();
            client = WinSock.Connect(Ip, Port, ConnectTimeout, ReceiveTimeout);
            if (client == null)
            {
                return -1;
            }
            stream = client.GetStream();
            return 0;
        }

        public int Disconnect()
        {
            if (client != null)
            {
                client.Close();
            }
            client = null;
            stream = null;
            return 0;
        }

        /// <summary>
        /// Reads each item in turn: type 1 in bit units, the others in words (2 to 5 one word,
        /// 6, 7 and 10 two, 11 four). Returns the first nonzero end code or error.
        /// </summary>
        public int ReadMCAll(ref MC_multidata_tp[] items, ushort frame, ushort timer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte[] data;
                int points = WordCount(items[i].type);
                int ret = Request(items[i].address, frame, timer, CMD_BATCH_READ, items[i].type == 1 ? SUB_BIT : SUB_WORD, (ushort)points, new byte[0], out data);
                if (ret != 0)
                {
                    return ret;
                }
                UInt64 value = 0;
                if (items[i].type == 1)
                {
                    value = (UInt64)((data[0] >> 4) & 1);
                }
                else
                {
                    for (int w = 0; w < points; w++)
                    {
                        value |= (UInt64)BitConverter.ToUInt16(data, w * 2) << (16 * w);
                    }
                }
                items[i].value = value;
            }
            return 0;
        }

        public int WriteBit(string address, ref byte[] values, int count, ushort frame, ushort timer)
        {
            // Two points a byte: the first in the high nibble.
            byte[] data = new byte[(count + 1) / 2];
            for (int i = 0; i < count; i++)
            {
                data[i / 2] |= (byte)((values[i] != 0 ? 1 : 0) << (i % 2 == 0 ? 4 : 0));
            }
            byte[] reply;
            return Request(address, frame, timer, CMD_BATCH_WRITE, SUB_BIT, (ushort)count, data, out reply);
        }

        public int WriteInt16(string address, ref Int16[] values, int count, ushort frame, ushort timer)
        {
            return WriteWords(address, values, count * 2, frame, timer);
        }

        public int WriteUInt16(string address, ref UInt16[] values, int count, ushort frame, ushort timer)
        {
            return WriteWords(address, values, count * 2, frame, timer);
        }

        public int WriteInt32(string address, ref Int32[] values, int count, ushort frame, ushort timer)
        {
            return WriteWords(address, values, count * 4, frame, timer);
        }

        public int WriteUInt32(string address, ref UInt32[] values, int count, ushort frame, ushort timer)
        {
            return WriteWords(address, values, count * 4, frame, timer);
        }

        private static int WordCount(ushort type)
        {
            switch (type)
            {
                case 6:
                case 7:
                case 10:
                    return 2;
                case 11:
                    return 4;
                default:
                    return 1;
            }
        }

        // 32-bit values go low word first, which is their little-endian byte order.
        private int WriteWords(string address, Array values, int bytes, ushort frame, ushort timer)
        {
            byte[] data = new byte[bytes];
            Buffer.BlockCopy(values, 0, data, 0, bytes);
            byte[] reply;
            return Request(address, frame, timer, CMD_BATCH_WRITE, SUB_WORD, (ushort)(bytes / 2), data, out reply);
        }

        /// <summary>
        /// Sends one batch command to the device of the address and returns the end code, or -1
        /// on a socket error, a time-out or a reply that does not fit.
        /// </summary>
        private int Request(string address, ushort frame, ushort timer, ushort command, ushort subcommand, ushort points, byte[] data, out byte[] reply)
        {
            reply = null;
            try
            {
                Match m = Regex.Match(address, @"^[^/]+/(?<NetNo>[0-9A-Fa-fh]+):(?<PCNo>[0-9A-Fa-fh]+):(?<IONo>[0-9A-Fa-fh]+):(?<Station>[0-9A-Fa-fh]+)/(?<Adress>\d+):(?<Device>.+)$");
                byte net = Byte.Parse(m.Groups["NetNo"].Value.Replace("h", ""), NumberStyles.HexNumber);
                byte pc = Byte.Parse(m.Groups["PCNo"].Value.Replace("h", ""), NumberStyles.HexNumber);
                ushort io = UInt16.Parse(m.Groups["IONo"].Value.Replace("h", ""), NumberStyles.HexNumber);
                byte station = Byte.Parse(m.Groups["Station"].Value.Replace("h", ""), NumberStyles.HexNumber);
                int head = Int32.Parse(m.Groups["Adress"].Value);
                byte device = (byte)(EDGE_MC_DEVTYPE)Enum.Parse(typeof(EDGE_MC_DEVTYPE), m.Groups["Device"].Value);

                // Request data: timer, command, subcommand, head device number (3 bytes), device
                // code, number of points, then the data to write.
                byte[] req = new byte[12 + data.Length];
                PutUInt16(req, 0, timer);
                PutUInt16(req, 2, command);
                PutUInt16(req, 4, subcommand);
                req[6] = (byte)head;
                req[7] = (byte)(head >> 8);
                req[8] = (byte)(head >> 16);
                req[9] = device;
                PutUInt16(req, 10, points);
                Buffer.BlockCopy(data, 0, req, 12, data.Length);

                // 3E: subheader 50 00; 4E: subheader 54 00, serial number and two zero bytes.
                int sub = (frame == 4) ? 6 : 2;
                byte[] msg = new byte[sub + 7 + req.Length];
                ushort no = ++serial;
                msg[0] = (byte)((frame == 4) ? 0x54 : 0x50);
                if (frame == 4)
                {
                    PutUInt16(msg, 2, no);
                }
                msg[sub] = net;
                msg[sub + 1] = pc;
                PutUInt16(msg, sub + 2, io);
                msg[sub + 4] = station;
                PutUInt16(msg, sub + 5, (ushort)req.Length);
                Buffer.BlockCopy(req, 0, msg, sub + 7, req.Length);
                stream.Write(msg, 0, msg.Length);

                byte[] head_ = WinSock.Receive(stream, sub + 7);
                if (head_[0] != (byte)(msg[0] | 0x80) || (frame == 4 && BitConverter.ToUInt16(head_, 2) != no))
                {
                    return -1;
                }
                byte[] body = WinSock.Receive(stream, BitConverter.ToUInt16(head_, sub + 5));
                ushort endcode = BitConverter.ToUInt16(body, 0);
                if (endcode != 0)
                {
                    return endcode;
                }
                reply = new byte[body.Length - 2];
                Buffer.BlockCopy(body, 2, reply, 0, reply.Length);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        private static void PutUInt16(byte[] buf, int offset, ushort value)
        {
            buf[offset] = (byte)value;
            buf[offset + 1] = (byte)(value >> 8);
        }
    }
}
