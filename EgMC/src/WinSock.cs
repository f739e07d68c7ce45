using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace EgMC
{
    /// <summary>
    /// Calls WSAStartup and WSACleanup directly; the two calls must be balanced, once each per run.
    /// </summary>
    public class WinSock
    {
        /// <summary>
        /// The fixed string sizes of 257 and 129 and the pointer lpVendorInfo give the native
        /// WSADATA size in a 32-bit and in a 64-bit process, so the native call fills the structure
        /// without overrunning it. (A 64-bit WSADATA puts the strings last; no field is read here.)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct WSAData
        {
            public Int16 wVersion;
            public Int16 wHighVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string szDescription;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string szSystemStatus;

            public UInt16 iMaxSockets;
            public UInt16 iMaxUdpDg;
            public IntPtr lpVendorInfo;
        }

        [DllImport("wsock32.dll")]
        private static extern int WSAStartup([In] Int16 wVersionRequested, out WSAData lpWSAData);

        [DllImport("wsock32.dll")]
        private static extern int WSACleanup();

        public static void Startup()
        {
            WSAData wsaData = new WSAData();
            // Requests Winsock version 2.2. The return value is ignored, so a startup failure only
            // shows up later when a socket call fails.
            WSAStartup(0x202, out wsaData);
        }

        public static void Cleanup()
        {
            WSACleanup();
        }

        /// <summary>
        /// Opens a TCP connection within the connect time-out, or gives null. Reads and writes on
        /// it time out after the receive time-out.
        /// </summary>
        public static TcpClient Connect(string ip, int port, int connectTimeoutMs, int receiveTimeoutMs)
        {
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(ip, port, null, null);
                if (ar.AsyncWaitHandle.WaitOne(connectTimeoutMs) && client.Connected)
                {
                    client.EndConnect(ar);
                    client.ReceiveTimeout = receiveTimeoutMs;
                    client.SendTimeout = receiveTimeoutMs;
                    return client;
                }
            }
            catch (Exception)
            {
            }
            client.Close();
            return null;
        }

        /// <summary>
        /// Reads exactly size bytes; a closed connection or a time-out throws.
        /// </summary>
        public static byte[] Receive(NetworkStream stream, int size)
        {
            byte[] buf = new byte[size];
            int got = 0;
            while (got < size)
            {
                int n = stream.Read(buf, got, size - got);
                if (n <= 0)
                {
                    throw new SocketException();
                }
                got += n;
            }
            return buf;
        }
    }
}
