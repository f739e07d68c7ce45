/*
 * Runs EgMC's EdgeService against a local MC Plc and the tag store. The tests cover settings and
 * indicators at startup, input of each type, output of changed values, live and error indicators,
 * reconnection, 4E frames, mailbox messages, the refresh-stop hold, end codes and out-of-range
 * settings. Start writes PLC#0's Cycle, Port, Frame and Timer tags and the scan list before
 * Startup reads them. Each test stops the service through Store.Stop in finally, even when an
 * assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using EgMC;
using Xunit;

namespace Tests
{
    /// <summary>
    /// EgMC's EdgeService as Form1 starts it, on the runtime and PLC stand-ins.
    /// </summary>
    public class EgMCTests
    {
        /// <summary>
        /// (Id % 500) * 20 added to 20000. Pid 1234 gives 4680, so the first test uses 24681, ten
        /// ports below the FINS tests' range in the same block.
        /// </summary>
        static int port = 20000 + Process.GetCurrentProcess().Id % 500 * 20;
        static readonly string Svc = "SERVICE." + Store.Service;

        static string Tag(string name, int addr, string dev, int type, string ip = "127.0.0.1")
        {
            return String.Format("<IN Name=\"{0}\" Address=\"{1}/0:FF:3FF:0/{2}:{3}\" Type=\"{4}\" />", name, ip, addr, dev, type);
        }

        static string Out(string name, int addr, string dev, int type)
        {
            return Tag(name, addr, dev, type).Replace("<IN", "<OUT");
        }

        /// <summary>Settings of PLC#0, the scan list and its tags, then Startup.</summary>
        static EdgeService Start(int plcPort, string tags, int cycle = 100, int frame = 3, string notCreated = "")
        {
            // All four settings are stored as type 7 (uint). Timer is always 10 here, and Frame is
            // 3 unless a test asks for another.
            Store.Set(Svc + ".PLC#0.Cycle", 7, (uint)cycle);
            Store.Set(Svc + ".PLC#0.Port", 7, (uint)plcPort);
            Store.Set(Svc + ".PLC#0.Frame", 7, (uint)frame);
            Store.Set(Svc + ".PLC#0.Timer", 7, 10u);
            Store.ScanList(tags, notCreated);
            EdgeService service = new EdgeService();
            Assert.Equal(0, service.Startup());
            service.ServiceIndRun = true;
            return service;
        }

        [Fact]
        public void StartupMakesIndicatorsAndSettingsAndConnects()
        {
            int p = ++port;
            using (Plc plc = new Plc("mc", p, ""))
            {
                // The second PLC's settings are new: they are made with their defaults.
                EdgeService service = Start(p, Tag("MCs.D0", 0, "D", 5) + Tag("MCs.D1", 1, "D", 5, "127.0.0.2"));
                try
                {
                    Assert.Equal((byte)2, Store.Read(Svc + ".PLC#0.Status"));
                    // Two PLC objects are expected, one per IP, even though nothing listens at
                    // 127.0.0.2.
                    Assert.Equal(2, service.PLCs.Count);
                    // 1000, 6000, 3 and 10 are the values expected for PLC#1's new settings tags.
                    Assert.Equal(1000u, Store.Read(Svc + ".PLC#1.Cycle"));
                    Assert.Equal(6000u, Store.Read(Svc + ".PLC#1.Port"));
                    Assert.Equal(3u, Store.Read(Svc + ".PLC#1.Frame"));
                    Assert.Equal(10u, Store.Read(Svc + ".PLC#1.Timer"));
                    Assert.NotNull(Store.Read(Svc + ".Run"));
                    Assert.NotNull(Store.Read(Svc + ".Status"));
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
            using (Plc plc = new Plc("mc", p, "M5=1 D1=-5 D2=65000 D3:l=-70000 D5:l=3000000000 D7:f=1.5 D9:d=2.25"))
            {
                // The eight IN entries cover a bit and each numeric width, plus one with device
                // QQ.
                string tags = Tag("MCi.M5", 5, "M", 1) + Tag("MCi.D1", 1, "D", 4) + Tag("MCi.D2", 2, "D", 5) + Tag("MCi.D3", 3, "D", 6)
                    + Tag("MCi.D5", 5, "D", 7) + Tag("MCi.D7", 7, "D", 10) + Tag("MCi.D9", 9, "D", 11)
                    + Tag("MCi.Bad", 1, "QQ", 4);
                EdgeService service = Start(p, tags, 100, 3, Tag("MCi.NoTag", 1, "D", 4));
                try
                {
                    // The first entry is written last.
                    Assert.True(Store.Until(() => Equals(true, Store.Read("MCi.M5"))));
                    Assert.Equal(2.25, Store.Read("MCi.D9"));
                    Assert.Equal((short)-5, Store.Read("MCi.D1"));
                    Assert.Equal((ushort)65000, Store.Read("MCi.D2"));
                    Assert.Equal(-70000, Store.Read("MCi.D3"));
                    Assert.Equal(3000000000u, Store.Read("MCi.D5"));
                    Assert.Equal(1.5f, Store.Read("MCi.D7"));
                    // The bad address and the missing tag are left out.
                    Assert.Equal(7, service.PLCs["127.0.0.1"].tagRefIn.Count);
                    plc.Send("D1=42");
                    Assert.True(Store.Until(() => Equals((short)42, Store.Read("MCi.D1"))));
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
            using (Plc plc = new Plc("mc", p, ""))
            {
                // As in the FINS test: a bit, one word, two words, a double and a float.
                EdgeService service = Start(p, Out("MCo.M3", 3, "M", 1) + Out("MCo.D20", 20, "D", 4) + Out("MCo.D22", 22, "D", 7) + Out("MCo.D30", 30, "D", 11) + Out("MCo.D40", 40, "D", 10));
                try
                {
                    // Every output goes once after connecting.
                    Assert.True(Store.Until(() => plc.Has("write D30 (4 words)") && plc.Has("write M3 (1 bits)")));
                    Store.Set("MCo.D20", 4, (short)-2);
                    Store.Set("MCo.D22", 7, 0x12345678u);
                    Store.Set("MCo.D30", 11, -1.25);
                    Store.Set("MCo.M3", 1, true);
                    Store.Set("MCo.D40", 10, 2.5f);
                    // 2.5f is 0x40200000, so D40 goes as 0x0000 0x4020. The other words follow the
                    // low-word-first order, and -1.25 gives 0xBFF4 in its top word.
                    Assert.True(Store.Until(() => plc.Has("write D20 (1 words): 0xFFFE") && plc.Has("write D22 (2 words): 0x5678 0x1234")
                        && plc.Has("write D30 (4 words): 0x0000 0x0000 0x0000 0xBFF4") && plc.Has("write M3 (1 bits): 1") && plc.Has("write D40 (2 words): 0x0000 0x4020")));
                    // A change of less than one is a change too.
                    Store.Set("MCo.D40", 10, 2.25f);
                    // 2.25f is 0x40100000. A change of only 0.25 is expected to send 0x0000
                    // 0x4010.
                    Assert.True(Store.Until(() => plc.Has("write D40 (2 words): 0x0000 0x4010")));
                    System.Threading.Thread.Sleep(500);
                    // After 500 ms, D20 must still show only the write after connecting and the
                    // one for -2.
                    Assert.Equal(2, plc.Count("write D20"));
                    // A write that fails (here: no connection) is sent again on the next cycle.
                    PLC target = service.PLCs["127.0.0.1"];
                    // The refresh is stopped and given 300 ms, so the direct PlcOutput calls below
                    // run without a cycle.
                    target.RefleshStop();
                    System.Threading.Thread.Sleep(300);
                    target.MC.Disconnect();
                    Store.Set("MCo.D20", 4, (short)5);
                    // The failed write still returns 0 and shows only as LastError 0xFFFF.
                    Assert.Equal(0, service.PlcOutput(target));
                    Assert.Equal((ushort)0xFFFF, Store.Read(Svc + ".PLC#0.LastError"));
                    Assert.Equal(0, target.MC.TcpConnect());
                    // After reconnecting, the pending 5 is expected to be written.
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
            using (Plc plc = new Plc("mc", p, ""))
            {
                service = Start(p, Tag("MCl.D0", 0, "D", 5));
                object live = Store.Read(Svc + ".Live");
                // Live rising by two or more shows that cycles are running.
                Assert.True(Store.Until(() => (uint)Store.Read(Svc + ".Live") >= (uint)live + 2));
                Assert.Equal(false, Store.Read(Svc + ".Error"));
            }
            try
            {
                Assert.True(Store.Until(() => Equals(true, Store.Read(Svc + ".Error"))));
                // Besides Error, PLC#0's status is expected to have left 2 once the PLC is gone.
                Assert.NotEqual((byte)2, Store.Read(Svc + ".PLC#0.Status"));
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
            using (Plc plc = new Plc("mc", p, "D0=1"))
            {
                service = Start(p, Tag("MCr.D0", 0, "D", 5));
                Assert.True(Store.Until(() => Equals((ushort)1, Store.Read("MCr.D0"))));
            }
            try
            {
                // The new PLC starts only after the status leaves 2, so the reconnect is a real
                // one.
                Assert.True(Store.Until(() => !Equals((byte)2, Store.Read(Svc + ".PLC#0.Status"))));
                using (Plc plc = new Plc("mc", p, "D0=2"))
                {
                    Assert.True(Store.Until(() => Equals((ushort)2, Store.Read("MCr.D0"))));
                    Assert.Equal((byte)2, Store.Read(Svc + ".PLC#0.Status"));
                }
            }
            finally
            {
                Store.Stop(service);
            }
        }

        [Fact]
        public void FourEFramesCarryTheExchange()
        {
            int p = ++port;
            using (Plc plc = new Plc("mc", p, "D0=44"))
            {
                // Frame 4 is passed, and both reading D0 and writing D1 are expected to work with
                // it.
                EdgeService service = Start(p, Tag("MC4.D0", 0, "D", 5) + Out("MC4.D1", 1, "D", 5), 100, 4);
                try
                {
                    Assert.True(Store.Until(() => Equals((ushort)44, Store.Read("MC4.D0"))));
                    Store.Set("MC4.D1", 5, (ushort)7);
                    Assert.True(Store.Until(() => plc.Has("write D1 (1 words): 0x0007")));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void MessagesRunStandbyAndUnknown()
        {
            int p = ++port;
            using (Plc plc = new Plc("mc", p, "D0=1"))
            {
                EdgeService service = Start(p, Tag("MCm.D0", 0, "D", 5));
                try
                {
                    Assert.True(Store.Until(() => Equals((ushort)1, Store.Read("MCm.D0"))));
                    // 103 should stop the run, so D0's change to 2 must stay unread for 400 ms.
                    Assert.Equal(0, service.MsgHandler("Tester", 103, new byte[0]));
                    Assert.Equal(false, Store.Read(Svc + ".Run"));
                    plc.Send("D0=2");
                    System.Threading.Thread.Sleep(400);
                    Assert.Equal((ushort)1, Store.Read("MCm.D0"));
                    // 102 through the service's mailbox, as the runtime sends it
                    Assert.Equal(0, Store.Api().EgMailboxSendSC(Store.Service, "Tester", 102));
                    Assert.True(Store.Until(() => Equals((ushort)2, Store.Read("MCm.D0"))));
                    // Here 102 alone is expected to set Run back to true.
                    Assert.Equal(true, Store.Read(Svc + ".Run"));
                    // An unknown message number returns -1.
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
            using (Plc plc = new Plc("mc", p, "D0=1"))
            {
                EdgeService service = Start(p, Tag("MCh.D0", 0, "D", 5));
                try
                {
                    Store.RefreshStopHolds(plc, "MCh.D0", service.PLCs["127.0.0.1"]);
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void StopMessageEndsEgMC()
        {
            Store.StopEndsTheProgram("EgMC");
        }

        [Fact]
        public void EndCodeReachesLastError()
        {
            int p = ++port;
            using (Plc plc = new Plc("mc", p, ""))
            {
                // Address 70000 is far past the others used. The test expects the PLC's end code
                // 0xC056 to reach LastError.
                EdgeService service = Start(p, Tag("MCe.D70000", 70000, "D", 5));
                try
                {
                    Assert.True(Store.Until(() => Equals((ushort)0xC056, Store.Read(Svc + ".PLC#0.LastError"))));
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }

        [Fact]
        public void SettingsOutOfRangeAreReset()
        {
            int p = ++port;
            using (Plc plc = new Plc("mc", p, ""))
            {
                // A cycle of 50 and a frame of 7 are expected to be reset to 1000 and 3. The frame
                // reset shows both in the tag and in the PLC object's frame field.
                EdgeService service = Start(p, Tag("MCx.D0", 0, "D", 5), 50, 7);
                try
                {
                    Assert.Equal(1000u, Store.Read(Svc + ".PLC#0.Cycle"));
                    Assert.Equal(3u, Store.Read(Svc + ".PLC#0.Frame"));
                    Assert.Equal((ushort)3, service.PLCs["127.0.0.1"].frame);
                }
                finally
                {
                    Store.Stop(service);
                }
            }
        }
    }
}
