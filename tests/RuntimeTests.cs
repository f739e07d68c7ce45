/*
 * Exercises edge_API against the per-process store that Store sets up. It covers message delivery
 * to the EgInit handler, tag creation and properties, the three ways to reach a tag, tag errors, a
 * mailbox queue of string messages, a started service, and the RTedgeExample program's create, set
 * and get commands. Each test takes a fresh edge_API from Store.Api and checks API writes with
 * Store.Read, while Store.Example runs the example program as a separate process. The EgInit test
 * ends with EgFinalize in a finally block, and the service test kills the process it starts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using RTedge;
using Xunit;

namespace Tests
{
    /// <summary>
    /// edge_API on the runtime stand-in: messages, tags, mailboxes and services.
    /// </summary>
    public class RuntimeTests
    {
        [Fact]
        public void EgInitDeliversAMessageToTheHandler()
        {
            edge_API api = Store.Api();
            var got = new BlockingCollection<string>();
            edge_API.EDGECONFIG config = api.EDGE_CONFIG_DEFAULT;
            config.bReadXmlF = 0;
            // The handler reports sender, message number and data length, so the expected text
            // checks all three.
            config.mInstMessFunc = (sender, no, param) => { got.Add(sender + "/" + no + "/" + param.Length); return 0; };
            Assert.Equal(0, api.EgInit(config));
            try
            {
                // The message goes to this process's own service name, where EgInit installed the
                // handler.
                Assert.Equal(0, api.EgMailboxSendSC(api.EGFW.ServiceRealName, "Tester", 102, new byte[] { 1, 2, 3 }));
                string msg;
                Assert.True(got.TryTake(out msg, 5000));
                Assert.Equal("Tester/102/3", msg);
            }
            finally
            {
                Assert.Equal(0, api.EgFinalize());
                // A second EgFinalize is expected to return 0 as well.
                Assert.Equal(0, api.EgFinalize());
            }
        }

        [Fact]
        public void TagsByNameIndexAndEntry()
        {
            edge_API api = Store.Api();
            Assert.Equal(0, api.EgTagCreate("RT.Word", 5, 2, "src", "a comment"));
            Assert.Equal(0, api.EgTagCreateEx("RT.Real", 11, "", ""));
            // The ushort written is read back unchanged through a separate edge_API.
            Assert.Equal(0, api.EgTagWrite("RT.Word", (ushort)0xBEEF));
            Assert.Equal((ushort)0xBEEF, Store.Read("RT.Word"));

            object comment = null, source = null, entry = null;
            Assert.Equal(0, api.EgTagGetProperty("RT.Word", "Comment", ref comment));
            Assert.Equal(0, api.EgTagGetProperty("RT.Word", "Source", ref source));
            Assert.Equal("a comment", comment);
            Assert.Equal("src", source);

            // The enum gives every tag's index; by index and by entry reach the same data.
            uint count = 0;
            Assert.Equal(0, api.EgTagGetCount(ref count));
            edge_API.EGOBJINDEX[] index = new edge_API.EGOBJINDEX[count];
            Assert.Equal(0, api.EgTagGetEnum(ref index, ref count));
            // Array.Find picks the enum entry whose Name property is RT.Real.
            edge_API.EGOBJINDEX real = Array.Find(index, i => { object n = null; api.EgTagGetPropertyByIndex(i, "Name", ref n); return "RT.Real".Equals(n); });
            Assert.Equal(0, api.EgTagWriteByIndex(real, 6.5));
            Assert.Equal(6.5, Store.Read("RT.Real"));
            Assert.Equal(0, api.EgTagGetPropertyByIndex(real, "Entry", ref entry));
            object value = null;
            // The Entry property is used as an IntPtr handle. Writing through it, then reading by
            // entry and by index, all give -1.0, so the three paths reach the same tag.
            Assert.Equal(0, api.EgTagWriteByEntry((IntPtr)entry, -1.0));
            Assert.Equal(0, api.EgTagReadByEntry((IntPtr)entry, ref value));
            Assert.Equal(-1.0, value);
            Assert.Equal(0, api.EgTagReadByIndex(real, ref value));
            Assert.Equal(-1.0, value);
        }

        [Fact]
        public void TagErrors()
        {
            edge_API api = Store.Api();
            Assert.Equal(0, api.EgTagCreateEx("RT.Once", 4, "", ""));
            Assert.Equal(0, api.EgTagWrite("RT.Once", (short)9));
            // Creating an existing tag again fails and leaves its value 9 in place.
            Assert.NotEqual(0, api.EgTagCreateEx("RT.Once", 4, "", ""));
            Assert.Equal((short)9, Store.Read("RT.Once"));
            object value = null;
            Assert.NotEqual(0, api.EgTagRead("RT.Nothing", ref value));
            // A 49-character name is refused as an invalid parameter.
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgTagCreateEx(new string('n', 49), 4, "", ""));
        }

        [Fact]
        public void MailboxRoundTripWithStrings()
        {
            edge_API api = Store.Api();
            edge_API.RTCDMEMINFO info = new edge_API.RTCDMEMINFO();
            Assert.Equal(0, api.EgMailboxCreateEx("RTmb", 300, 4, ref info));
            string sender = "", text;
            int no = 0;
            byte[] data = null;
            Assert.Equal(0, api.EgMailboxSend("RTmb", "Me", 11, "one"));
            Assert.Equal(0, api.EgMailboxSend("RTmb", "Me", 12, "a", "b"));
            Assert.Equal(0, api.EgMailboxSend("RTmb", "Me", 14, "1", "2", "3", "4"));
            // Messages come out in the order they were sent: 11, then 12, then 14.
            Assert.Equal(0, api.EgMailboxReceive("RTmb", ref sender, ref no, ref data, 100));
            text = (string)egCommonFunc.GetTagAnyData(data, EGDEFINE.egTagDataType.String, 0);
            Assert.Equal("Me/11/one", sender + "/" + no + "/" + text);
            Assert.Equal(0, api.EgMailboxReceive("RTmb", ref sender, ref no, ref data, 100));
            // The test reads the second string of a two-string message at offset 130, and the
            // fourth of four at offset 195.
            Assert.Equal("b", egCommonFunc.GetTagAnyData(data, EGDEFINE.egTagDataType.String, 130));
            Assert.Equal(0, api.EgMailboxReceive("RTmb", ref sender, ref no, ref data, 100));
            Assert.Equal(14, no);
            Assert.Equal("4", egCommonFunc.GetTagAnyData(data, EGDEFINE.egTagDataType.String, 195));
            // Once all three messages are taken, a receive on the empty mailbox returns
            // EDGE_RTCD_NO_UPDATE.
            Assert.Equal(EGDEFINE.EDGE_RTCD_NO_UPDATE, api.EgMailboxReceive("RTmb", ref sender, ref no, ref data, 100));
            // A 260-character string is refused with -2.
            Assert.Equal(-2, api.EgMailboxSend("RTmb", "Me", 1, new string('x', 260)));
        }

        [Fact]
        public void ServiceIsStartedAndFoundByEnum()
        {
            edge_API api = Store.Api();
            long pid = 0;
            edge_API.EDGESERVICECONFIG config = api.EDGE_SERVICECONFIG_DEFAULT;
            config.NodeName = "node1";
            // EgServiceCreateEx starts /bin/sleep with argument 30 and returns its process id
            // through pid.
            Assert.Equal(0, api.EgServiceCreateEx("RTsleeper", "/bin/sleep", "30", ref pid, config));
            using (Process p = Process.GetProcessById((int)pid))
            {
                try
                {
                    Assert.False(p.HasExited);
                    uint count = 0;
                    Assert.Equal(0, api.EgServiceGetCount(ref count));
                    edge_API.EGOBJINDEX[] index = new edge_API.EGOBJINDEX[count];
                    Assert.Equal(0, api.EgServiceGetEnum(ref index, ref count));
                    edge_API.EGOBJINDEX found = Array.Find(index, i => { object n = null; api.EgServiceGetPropertyByIndex(i, "Name", ref n); return "RTsleeper".Equals(n); });
                    object path = null, arg = null, node = null, mbox = null;
                    Assert.Equal(0, api.EgServiceGetPropertyByIndex(found, "Path", ref path));
                    Assert.Equal(0, api.EgServiceGetPropertyByIndex(found, "Arg", ref arg));
                    Assert.Equal(0, api.EgServiceGetPropertyByIndex(found, "NodeName", ref node));
                    Assert.Equal(0, api.EgServiceGetPropertyByIndex(found, "MailboxName", ref mbox));
                    Assert.Equal("/bin/sleep 30 node1", path + " " + arg + " " + node);
                    // The test checks only that a mailbox name of 1 to 4 characters was assigned.
                    Assert.InRange(((string)mbox).Length, 1, 4);
                }
                finally
                {
                    // Killing the process in finally keeps the 30-second sleep from outliving the
                    // test.
                    p.Kill();
                }
            }
            // A program path that does not exist gives EDGE_FAILED_TO_START_PROCESS.
            Assert.Equal(EGDEFINE.EDGE_FAILED_TO_START_PROCESS, api.EgServiceCreate("RTnone", "/no/such/program", "", ref pid));
        }

        [Fact]
        public void ExampleCreatesSetsAndGetsTags()
        {
            // A GUID in the file name keeps each run's tag list apart in the temp folder.
            string xml = Path.Combine(Path.GetTempPath(), "example_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(xml, "<TagRefs><IN Name=\"EX.B\" Address=\"x\" Type=\"1\" /><IN Name=\"EX.S\" Address=\"x\" Type=\"4\" />"
                + "<OUT Name=\"EX.U\" Address=\"x\" Type=\"7\" /><OUT Name=\"EX.F\" Address=\"x\" Type=\"10\" /></TagRefs>");
            // The create command reads the IN and OUT entries, and its output is expected to
            // include the last tag made.
            Assert.Contains("EX.F created", Store.Example("create " + xml));
            Store.Example("set EX.B true");
            Store.Example("set EX.S -7");
            // 4000000000 is above Int32.MaxValue (2147483647), and the get below must print it
            // back whole.
            Store.Example("set EX.U 4000000000");
            Store.Example("set EX.F 0.5");
            // Each get runs as its own process, and its trimmed output is compared.
            Assert.Equal("True -7 4000000000 0.5", Store.Example("get EX.B") + " " + Store.Example("get EX.S") + " " + Store.Example("get EX.U") + " " + Store.Example("get EX.F"));
        }
    }
}
