/*
 * Runs EgFINS's EdgeService against a local FINS Plc and the tag store. The tests cover settings
 * at startup, input of each type, output of changed values, live and error indicators,
 * reconnection, mailbox messages, the refresh-stop hold, end codes and the cycle range. Start
 * writes the port and cycle tags and the scan list before Startup reads them. Each test then stops
 * the service through Store.Stop in finally, even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using EgFINS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// EgFINS's EdgeService as Form1 starts it, on the runtime and PLC stand-ins.
    /// </summary>
    public class EgFINSTests
    {
        /// <summary>
        /// The port range is picked from the process id: (Id % 500) * 20 added to 20010. Pid 1234
        /// gives 234 * 20 = 4680, so the first test uses 24691. EgMCTests uses base 20000 in the
        /// same 20-port block, so its ten tests take the ten ports just below these.
        /// </summary>
        static int port = 20010 + Process.GetCurrentProcess().Id % 500 * 20;
        static readonly string Svc = "SERVICE." + Store.Service;

        /// <summary>
        /// Builds one IN element of the scan list. Address is IP/node/address, with the node
        /// defaulting to "0:1:0". Type is the numeric tag type: 1 bool, 4 short, 5 ushort, 6 int, 7
        /// uint, 10 float and 11 double in the reads below.
        /// </summary>
        static string Tag(string name, string addr, int type, string node = "0:1:0")
        {
            return String.Format("<IN Name=\"{0}\" Address=\"127.0.0.1/{1}/{2}\" Type=\"{3}\" />", name, node, addr, type);
        }

        /// <summary>
        /// The same element with its tag name changed to OUT.
        /// </summary>
        static string Out(string name, string addr, int type)
        {
            return Tag(name, addr, type).Replace("<IN", "<OUT");
        }

        /// <summary>The settings, the scan list and its tags, then Startup.</summary>
        static EdgeService Start(int plcPort, string tags, int cycle = 100, string notCreated = "")
        {
            // Port is stored as type 5 (ushort) and Cycle as type 7 (uint) under the service's
            // prefix, and the scan list exists before EdgeService is made.
            Store.Set(Svc + ".Port", 5, (ushort)plcPort);
            Store.Set(Svc + ".PLC#0.Cycle", 7, (uint)cycle);
            Store.ScanList(tags, notCreated);
            EdgeService service = new EdgeService();
            Assert.Equal(0, service.Startup());
            service.ServiceIndRun = true;
            return service;
        }

        [Fact]
        public void StartupReadsItsSettingsAndConnects()
        {
            int p = ++port;
            using (Plc plc = new Plc("fins", p, ""))
            {
                // The port comes from its tag, written before the start.
                EdgeService service = Start(p, Tag("FNs.D0", "D0", 5));
                try
                {
                    Assert.Equal((ushort)p, service.ServiceFINS_PortNo);
                    // Status 2 is the value these tests treat as connected.
                    Assert.Equal((byte)2, Store.Read(Svc + ".PLC#0.Status"));
                    Assert.Equal(100u, Store.Read(Svc + ".PLC#0.Cycle"));
                    Assert.NotNull(Store.Read(Svc + ".SNA"));
                    Assert.NotNull(Store.Read(Svc + ".SA2"));
                    Assert.NotNull(Store.Read(Svc + ".Live"));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void InputOfEveryTypeAndOnlyGoodEntries()
        {
            int p = ++port;
            // The values set here are the ones asserted below. D3 and D5 carry :l, D7 :f and D9
            // :d, matching their 32-bit, float and double tags.
            using (Plc plc = new Plc("fins", p, "CIO0.03=1 D1=-5 D2=65000 D3:l=-70000 D5:l=3000000000 D7:f=1.5 D9:d=2.25"))
            {
                // The last three entries use network 128, node 17 and a two-field node part.
                // Together with the uncreated NoTag entry, the count of seven below expects all of
                // them to be left out.
                string tags = Tag("FNi.CIO0.03", "CIO0.03", 1) + Tag("FNi.D1", "D1", 4) + Tag("FNi.D2", "D2", 5) + Tag("FNi.D3", "D3", 6)
                    + Tag("FNi.D5", "D5", 7) + Tag("FNi.D7", "D7", 10) + Tag("FNi.D9", "D9", 11)
                    + Tag("FNi.Dna", "D1", 4, "128:1:0") + Tag("FNi.Da2", "D1", 4, "0:1:17") + Tag("FNi.Nomatch", "D1", 4, "0:1");
                EdgeService service = Start(p, tags, 100, Tag("FNi.NoTag", "D1", 4));
                try
                {
                    // The first entry is written last.
                    Assert.True(Store.Until(() => Equals(true, Store.Read("FNi.CIO0.03"))));
                    Assert.Equal((short)-5, Store.Read("FNi.D1"));
                    Assert.Equal((ushort)65000, Store.Read("FNi.D2"));
                    Assert.Equal(-70000, Store.Read("FNi.D3"));
                    Assert.Equal(3000000000u, Store.Read("FNi.D5"));
                    Assert.Equal(1.5f, Store.Read("FNi.D7"));
                    Assert.Equal(2.25, Store.Read("FNi.D9"));
                    Assert.Equal(7, service.PLCs["127.0.0.1"].tagRefIn.Count);
                    // D1 is changed in the PLC while the service runs, and the new value is
                    // expected on a later cycle.
                    plc.Send("D1=42");
                    Assert.True(Store.Until(() => Equals((short)42, Store.Read("FNi.D1"))));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void OutputOfAChangedValueOnly()
        {
            int p = ++port;
            using (Plc plc = new Plc("fins", p, ""))
            {
                // One output per width: a bit, one word, two words, a four-word double and a
                // float's two words.
                EdgeService service = Start(p, Out("FNo.W1.05", "W1.05", 1) + Out("FNo.D20", "D20", 4) + Out("FNo.D22", "D22", 7) + Out("FNo.D30", "D30", 11) + Out("FNo.D40", "D40", 10));
                try
                {
                    // Every output is expected to be written once after connecting, before any
                    // Set. This is why D20 is later counted twice.
                    Assert.True(Store.Until(() => plc.Has("write D30 (4 words)") && plc.Has("write W1.05 (1 bits)")));
                    Store.Set("FNo.D20", 4, (short)-2);
                    Store.Set("FNo.D22", 7, 0x12345678u);
                    Store.Set("FNo.D30", 11, -1.25);
                    Store.Set("FNo.W1.05", 1, true);
                    Store.Set("FNo.D40", 10, 0.5f);
                    // Words go low word first: 0x12345678 goes as 0x5678 then 0x1234. -1.25 as a
                    // double is 0xBFF4000000000000, so three zero words come before 0xBFF4.
                    Assert.True(Store.Until(() => plc.Has("write D20 (1 words): 0xFFFE") && plc.Has("write D22 (2 words): 0x5678 0x1234")
                        && plc.Has("write D30 (4 words): 0x0000 0x0000 0x0000 0xBFF4") && plc.Has("write W1.05 (1 bits): 1")));
                    // A change of less than one is a change too.
                    Assert.True(Store.Until(() => plc.Has("write D40 (2 words): 0x0000 0x3F00")));
                    System.Threading.Thread.Sleep(500);
                    // After 500 ms of cycles with an unchanged value, D20 must still show only its
                    // two writes: the first one and the -2.
                    Assert.Equal(2, plc.Count("write D20"));
                    // A write that fails (here: no connection) is sent again on the next cycle.
                    PLC target = service.PLCs["127.0.0.1"];
                    // The refresh is stopped and given 300 ms before disconnecting, so the direct
                    // PlcOutput calls below are not mixed with a cycle.
                    target.RefleshStop();
                    System.Threading.Thread.Sleep(300);
                    target.fins.Disconnect();
                    Store.Set("FNo.D20", 4, (short)5);
                    // The failed write still returns 0. The failure shows only as LastError
                    // 0xFFFF.
                    Assert.Equal(0, service.PlcOutput(target));
                    Assert.Equal((ushort)0xFFFF, Store.Read(Svc + ".PLC#0.LastError"));
                    Assert.Equal(0, target.fins.TcpConnect("127.0.0.1", (ushort)p, 0, 0, 0, 0, 1, 0));
                    // After reconnecting, the pending 5 is expected to go out because the failed
                    // write was not taken as done.
                    service.PlcOutput(target);
                    Assert.True(Store.Until(() => plc.Has("write D20 (1 words): 0x0005")));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void LiveCountsAndErrorFollowsThePlc()
        {
            int p = ++port;
            EdgeService service;
            using (Plc plc = new Plc("fins", p, ""))
            {
                service = Start(p, Tag("FNl.D0", "D0", 5));
                object live = Store.Read(Svc + ".Live");
                // Live rising by two or more shows that cycles are running.
                Assert.True(Store.Until(() => (uint)Store.Read(Svc + ".Live") >= (uint)live + 2));
                Assert.Equal(false, Store.Read(Svc + ".Error"));
                Assert.Equal((byte)2, Store.Read(Svc + ".Status"));
            }
            try
            {
                // Once the using block has disposed the PLC, Error is expected to turn true.
                Assert.True(Store.Until(() => Equals(true, Store.Read(Svc + ".Error"))));
            }
            finally
            {
                Store.Stop(service);
            }
        }

        [Fact]
        public void ReconnectsAfterThePlcWentAway()
        {
            int p = ++port;
            EdgeService service;
            using (Plc plc = new Plc("fins", p, "D0=1"))
            {
                service = Start(p, Tag("FNr.D0", "D0", 5));
                Assert.True(Store.Until(() => Equals((ushort)1, Store.Read("FNr.D0"))));
            }
            try
            {
                // The new PLC is started only after the status leaves 2, so the test sees a real
                // reconnect on the same port.
                Assert.True(Store.Until(() => !Equals((byte)2, Store.Read(Svc + ".PLC#0.Status"))));
                using (Plc plc = new Plc("fins", p, "D0=2"))
                {
                    Assert.True(Store.Until(() => Equals((ushort)2, Store.Read("FNr.D0"))));
                    Assert.Equal((byte)2, Store.Read(Svc + ".PLC#0.Status"));
                }
            }
            finally
            {
                Store.Stop(service);
            }
        }

        [Fact]
        public void MessagesRunStandbyAcceptedAndUnknown()
        {
            int p = ++port;
            using (Plc plc = new Plc("fins", p, "D0=1"))
            {
                EdgeService service = Start(p, Tag("FNm.D0", "D0", 5));
                try
                {
                    Assert.True(Store.Until(() => Equals((ushort)1, Store.Read("FNm.D0"))));
                    // Message 103 should set Run false. The PLC's change to 2 must then stay
                    // unread for 400 ms.
                    Assert.Equal(0, service.MsgHandler("Tester", 103, new byte[0]));
                    Assert.Equal(false, Store.Read(Svc + ".Run"));
                    plc.Send("D0=2");
                    System.Threading.Thread.Sleep(400);
                    Assert.Equal((ushort)1, Store.Read("FNm.D0"));
                    // 102 goes through the mailbox, as the runtime would send it, and reading is
                    // expected to resume.
                    Assert.Equal(0, Store.Api().EgMailboxSendSC(Store.Service, "Tester", 102));
                    Assert.True(Store.Until(() => Equals((ushort)2, Store.Read("FNm.D0"))));
                    // 104 should set Run true again, and an unknown number such as 999 returns -1.
                    Assert.Equal(0, service.MsgHandler("Tester", 104, new byte[0]));
                    Assert.Equal(true, Store.Read(Svc + ".Run"));
                    Assert.Equal(-1, service.MsgHandler("Tester", 999, new byte[0]));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void RefreshStopHoldsWhileACycleRuns()
        {
            int p = ++port;
            using (Plc plc = new Plc("fins", p, "D0=1"))
            {
                EdgeService service = Start(p, Tag("FNh.D0", "D0", 5));
                try
                {
                    Store.RefreshStopHolds(plc, "FNh.D0", service.PLCs["127.0.0.1"]);
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void StopMessageEndsEgFINS()
        {
            Store.StopEndsTheProgram("EgFINS");
        }

        [Fact]
        public void EndCodeReachesLastError()
        {
            int p = ++port;
            using (Plc plc = new Plc("fins", p, ""))
            {
                // D0.20 names bit 20 of a word. The test expects the PLC's end code 0x1103 for it
                // to show up in LastError.
                EdgeService service = Start(p, Tag("FNe.D0.20", "D0.20", 1));
                try
                {
                    Assert.True(Store.Until(() => Equals((ushort)0x1103, Store.Read(Svc + ".PLC#0.LastError"))));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void CycleOutOfRangeIsReset()
        {
            int p = ++port;
            using (Plc plc = new Plc("fins", p, ""))
            {
                EdgeService service = Start(p, Tag("FNx.D0", "D0", 5), 50);
                try
                {
                    // The cycle of 50 written by Start is expected to be rewritten as 1000.
                    Assert.Equal(1000u, Store.Read(Svc + ".PLC#0.Cycle"));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }
    }
}
