/*
 * Talks FINS over TCP to a PLC. TcpConnect opens the socket and performs the node-address
 * handshake, storing the node addresses that Command writes into every FINS header. ReadMultiple
 * and the typed write methods turn text addresses into area codes through ParseAddress, build the
 * command parameters, and hand them to Command. Command adds the FINS header and a rising service
 * ID, and Exchange wraps the result in a FINS/TCP message and reads the reply. The public methods
 * return 0, a FINS end code or -1, catching exceptions along the way, and TcpConnect must succeed
 * before any read or write.
 */
namespace EgFINS
{
    using System;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using WinSock = EgMC.WinSock;

    /// <summary>
    /// FINS/TCP client. Addresses are area+word[.bit] with the areas D, CIO, W, H and A.
    /// </summary>
    public class FinsConnecton
    {
        /// <summary>
        /// One multiple-read item: the address, the read type and the raw data, low word first.
        /// </summary>
        public struct fins_multidata_tp
        {
            /// <summary>
            /// Text address in the form ParseAddress accepts, such as D100 or CIO0.5.
            /// </summary>
            public string address;
            /// <summary>
            /// TYPE_BIT reads one bit; any other value reads the number of words that WordCount
            /// gives.
            /// </summary>
            public ushort type;
            /// <summary>
            /// Filled by ReadMultiple: a two-word item at D100 gets D100 in bits 0–15 and D101 in
            /// bits 16–31.
            /// </summary>
            public UInt64 value;
        }

        /// <summary>
        /// Passed to WinSock.Connect as both the connect and the receive time-out, in milliseconds.
        /// </summary>
        private const int TimeoutMs = 3000;
        private const ushort TYPE_BIT = 17;

        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// Node addresses are set by TcpConnect and copied into every FINS header. sid is raised
        /// before each command, wraps from 255 to 0, and must be echoed by the reply.
        /// </summary>
        private byte dna, da1, da2, sna, sa1, sa2, sid;

        /// <summary>
        /// Connects and runs the node address handshake. A client node (SA1) of 0 takes the one
        /// that the PLC assigns.
        /// </summary>
        public int TcpConnect(string ip, ushort port, byte SNA, byte SA1, byte SA2, byte DNA, byte DA1, byte DA2)
        {
            // Closes any earlier connection so that a reconnect starts from a fresh socket.
            Disconnect();
            try
            {
                client = WinSock.Connect(ip, port, TimeoutMs, TimeoutMs);
                // A null client from WinSock.Connect counts as a failed connect.
                if (client == null)
                {
                    return -1;
                }
                stream = client.GetStream();

                // Command 0 carries the client node in the last of four bytes, and a 0 there asks
                // the PLC to assign one.
                byte[] reply = Exchange(0, new byte[] { 0, 0, 0, SA1 });
                // The reply's first field must be command 1 and its error-code field 0; anything
                // else closes the socket.
                if (BigEndian(reply, 0) != 1 || BigEndian(reply, 4) != 0)
                {
                    Disconnect();
                    return -1;
                }
                // The reply holds the client node at offsets 8 to 11, so its low byte at offset 11
                // is the node the PLC assigned.
                sa1 = (SA1 != 0) ? SA1 : reply[11];
                sna = SNA;
                sa2 = SA2;
                dna = DNA;
                da1 = DA1;
                da2 = DA2;
                return 0;
            }
            catch
            {
                Disconnect();
                return -1;
            }
        }

        /// <summary>
        /// Can be called when not connected, in which case it only clears the fields; it always
        /// returns 0.
        /// </summary>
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
        /// Multiple memory area read. Type 17 reads a bit; 1 and 3 one word, 2, 4 and 15 two, 16
        /// four.
        /// </summary>
        public int ReadMultiple(ref fins_multidata_tp[] items, int count)
        {
            try
            {
                // Sixteen bytes per item covers the largest type: four words, each entry being
                // four bytes (area, word high, word low, bit).
                byte[] req = new byte[count * 4 * 4];
                int n = 0;
                for (int i = 0; i < count; i++)
                {
                    int word, bit;
                    byte wordArea, bitArea;
                    ParseAddress(items[i].address, out wordArea, out bitArea, out word, out bit);
                    // A bit item takes one entry, while word types expand into consecutive words;
                    // for example, type 16 at D100 lists D100 to D103.
                    int words = (items[i].type == TYPE_BIT) ? 1 : WordCount(items[i].type);
                    for (int k = 0; k < words; k++)
                    {
                        req[n++] = (items[i].type == TYPE_BIT) ? bitArea : wordArea;
                        req[n++] = (byte)((word + k) >> 8);
                        req[n++] = (byte)(word + k);
                        // Word entries send bit position 0, and bit entries send the bit number
                        // from the address together with the bit area code.
                        req[n++] = (byte)((items[i].type == TYPE_BIT) ? bit : 0);
                    }
                }
                byte[] data;
                // 0x0104 is the multiple memory area read. A nonzero end code or -1 is returned
                // unchanged, and the items keep their old values.
                int ret = Command(0x0104, req, n, out data);
                if (ret != 0)
                {
                    return ret;
                }
                int pos = 0;
                for (int i = 0; i < count; i++)
                {
                    UInt64 value = 0;
                    // The reply repeats each entry's area code before its data, so a bit takes two
                    // bytes and each word three.
                    if (items[i].type == TYPE_BIT)
                    {
                        value = data[pos + 1];
                        pos += 2;
                    }
                    else
                    {
                        for (int k = 0; k < WordCount(items[i].type); k++)
                        {
                            // Each word is big-endian on the wire and fills the next 16 bits up;
                            // for example, D100=0x0001 and D101=0x0002 give 0x00020001.
                            value |= (UInt64)(data[pos + 1] << 8 | data[pos + 2]) << (16 * k);
                            pos += 3;
                        }
                    }
                    items[i].value = value;
                }
                return 0;
            }
            catch
            {
                // Any exception, including a bad address or a reply shorter than expected, gives
                // -1.
                return -1;
            }
        }

        public int WriteBit(string address, ref byte[] values, int count)
        {
            return Write(address, true, values, count);
        }

        public int WriteInt16(string address, ref short[] values, int count)
        {
            return Write(address, false, values, count);
        }

        public int WriteUInt16(string address, ref ushort[] values, int count)
        {
            return Write(address, false, values, count);
        }

        public int WriteInt32(string address, ref int[] values, int count)
        {
            // Each 32-bit value is two words, so the count doubles.
            return Write(address, false, values, count * 2);
        }

        public int WriteUInt32(string address, ref uint[] values, int count)
        {
            return Write(address, false, values, count * 2);
        }

        /// <summary>
        /// Unknown read types read one word.
        /// </summary>
        private static int WordCount(ushort type)
        {
            switch (type)
            {
                case 2:
                case 4:
                case 15:
                    return 2;
                case 16:
                    return 4;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Memory area write of count bits (one byte each) or count words, big-endian on the wire.
        /// 32-bit values go low word first.
        /// </summary>
        private int Write(string address, bool bits, Array values, int count)
        {
            try
            {
                int word, bit;
                byte wordArea, bitArea;
                ParseAddress(address, out wordArea, out bitArea, out word, out bit);
                byte[] raw = new byte[count * 2];
                // BlockCopy copies bytes in host order, so on a little-endian host each word's low
                // byte comes first, and the loop below swaps it; bit writes copy only count bytes.
                Buffer.BlockCopy(values, 0, raw, 0, bits ? count : count * 2);
                byte[] req = new byte[6 + (bits ? count : count * 2)];
                req[0] = bits ? bitArea : wordArea;
                req[1] = (byte)(word >> 8);
                req[2] = (byte)word;
                req[3] = (byte)(bits ? bit : 0);
                // The 16-bit count field holds the number of bits or words.
                req[4] = (byte)(count >> 8);
                req[5] = (byte)count;
                for (int i = 0; i < count; i++)
                {
                    if (bits)
                    {
                        // Any nonzero byte writes 1.
                        req[6 + i] = (byte)(raw[i] != 0 ? 1 : 0);
                    }
                    else
                    {
                        // Swaps each word to big-endian; for example, a UInt32 0x00010002 goes out
                        // as 00 02 00 01, low word first.
                        req[6 + 2 * i] = raw[2 * i + 1];
                        req[7 + 2 * i] = raw[2 * i];
                    }
                }
                byte[] data;
                // 0x0102 is the memory area write, and its reply has no data after the end code.
                return Command(0x0102, req, req.Length, out data);
            }
            catch
            {
                return -1;
            }
        }

        private static void ParseAddress(string address, out byte wordArea, out byte bitArea, out int word, out int bit)
        {
            // If the pattern does not match, Area is empty, IndexOf gives -1 and the array index
            // throws, which the callers turn into -1.
            Match m = Regex.Match(address, @"^(?<Area>D|CIO|W|H|A)(?<Word>\d+)(\.(?<Bit>\d+))?$");
            string[] areas = { "D", "CIO", "W", "H", "A" };
            // The code arrays run parallel to areas: D100.3 gives word area 0x82, bit area 0x02,
            // word 100 and bit 3.
            byte[] wordCodes = { 0x82, 0xB0, 0xB1, 0xB2, 0xB3 };
            byte[] bitCodes = { 0x02, 0x30, 0x31, 0x32, 0x33 };
            int a = Array.IndexOf(areas, m.Groups["Area"].Value);
            wordArea = wordCodes[a];
            bitArea = bitCodes[a];
            // Word numbers above 65535 and bit numbers above 255 make Parse throw.
            word = UInt16.Parse(m.Groups["Word"].Value);
            bit = m.Groups["Bit"].Success ? Byte.Parse(m.Groups["Bit"].Value) : 0;
        }

        /// <summary>
        /// Sends one FINS command and returns its end code (0 normal), or -1 on a socket error,
        /// a time-out or a reply that does not fit.
        /// </summary>
        private int Command(ushort mrcsrc, byte[] param, int length, out byte[] data)
        {
            data = null;
            byte[] frame = new byte[12 + length];
            frame[0] = 0x80;
            frame[2] = 0x02;
            frame[3] = dna;
            frame[4] = da1;
            frame[5] = da2;
            frame[6] = sna;
            frame[7] = sa1;
            frame[8] = sa2;
            frame[9] = ++sid;
            frame[10] = (byte)(mrcsrc >> 8);
            frame[11] = (byte)mrcsrc;
            Buffer.BlockCopy(param, 0, frame, 12, length);
            byte[] reply = Exchange(2, frame);
            // Exchange returns the reply from the command field on: 4 bytes of command, 4 of error
            // code, then the 10-byte FINS header with the SID at 17, MRC/SRC at 18–19 and the end
            // code at 20–21. The command must be 2 and the SID must match.
            if (BigEndian(reply, 0) != 2 || reply.Length < 22 || reply[17] != sid)
            {
                return -1;
            }
            int endcode = reply[20] << 8 | reply[21];
            if (endcode != 0)
            {
                return endcode;
            }
            // Holds the bytes after the end code, which are empty for a write.
            data = new byte[reply.Length - 22];
            Buffer.BlockCopy(reply, 22, data, 0, data.Length);
            return 0;
        }

        /// <summary>
        /// One FINS/TCP message: "FINS", length, command, error code, body. The reply is given
        /// back from its command field on.
        /// </summary>
        private byte[] Exchange(int command, byte[] body)
        {
            byte[] msg = new byte[16 + body.Length];
            msg[0] = (byte)'F';
            msg[1] = (byte)'I';
            msg[2] = (byte)'N';
            msg[3] = (byte)'S';
            // The length counts the command and error-code fields (8 bytes) plus the body; the
            // error code is left at 0.
            PutBigEndian(msg, 4, 8 + body.Length);
            PutBigEndian(msg, 8, command);
            Buffer.BlockCopy(body, 0, msg, 16, body.Length);
            stream.Write(msg, 0, msg.Length);

            // The 8-byte head is FINS plus the length. A wrong magic throws, and TcpConnect and
            // the public methods catch it.
            byte[] head = WinSock.Receive(stream, 8);
            if (head[0] != 'F' || head[1] != 'I' || head[2] != 'N' || head[3] != 'S')
            {
                throw new SocketException();
            }
            // The rest is read by that length, so the returned array starts at the command field.
            return WinSock.Receive(stream, BigEndian(head, 4));
        }

        private static int BigEndian(byte[] buf, int offset)
        {
            // Reads four bytes big-endian; for example, 00 00 00 02 gives 2.
            return buf[offset] << 24 | buf[offset + 1] << 16 | buf[offset + 2] << 8 | buf[offset + 3];
        }

        private static void PutBigEndian(byte[] buf, int offset, int value)
        {
            buf[offset] = (byte)(value >> 24);
            buf[offset + 1] = (byte)(value >> 16);
            buf[offset + 2] = (byte)(value >> 8);
            buf[offset + 3] = (byte)value;
        }
    }
}
