/*
 * Exercises edge_API against the per-process store that Store sets up. It covers a dataset of
 * three tags read and written as one binary block, a collector's properties, the timestamp clock,
 * address parsing with decode and encode, a tag trigger fired from another process, and a dataset
 * limit. The trigger test needs EgInit before EgFW_AddTagTrigger and EgFinalize afterwards. The
 * limit test switches to a store of its own with EgSetRTCD and switches back before it ends.
 */
using System;
using System.Collections.Concurrent;
using RTedge;
using Xunit;

namespace Tests
{
    /// <summary>
    /// edge_API on the runtime stand-in: datasets, collectors, time, addresses, triggers and
    /// the store's limits.
    /// </summary>
    public class RuntimeMoreTests
    {
        [Fact]
        public void DatasetIsItsTagsEndToEnd()
        {
            edge_API api = Store.Api();
            // Store.Set creates each tag only if it is missing, then writes it. By the layout
            // checked below, the three tags take 2, 4 and 1 bytes, which add up to the dataset
            // size of 7.
            Store.Set("DS.A", 5, (ushort)0x0102);
            Store.Set("DS.B", 6, 0x03040506);
            Store.Set("DS.C", 3, (byte)7);
            Assert.Equal(0, api.EgDatasetCreate("DSone"));
            foreach (string t in new[] { "DS.A", "DS.B", "DS.C" })
            {
                Assert.Equal(0, api.EgDatasetAddTag("DSone", t));
            }
            Assert.Equal(7, api.EgDatasetGetSize("DSone"));
            byte[] bin = new byte[7];
            Assert.Equal(0, api.EgDatasetGetBinary("DSone", bin, 7));
            // Tags are laid out in the order they were added, each little-endian: 0x0102 gives
            // 2,1, 0x03040506 gives 6,5,4,3, and 7 ends the block.
            Assert.Equal(new byte[] { 2, 1, 6, 5, 4, 3, 7 }, bin);
            // Writing the block splits it the same way: bytes 1,0 set DS.A to 1, bytes 2,0,0,0 set
            // DS.B to 2, and the last byte sets DS.C to 3.
            Assert.Equal(0, api.EgDatasetSetBinary("DSone", new byte[] { 1, 0, 2, 0, 0, 0, 3 }, 7));
            Assert.Equal("1 2 3", Store.Read("DS.A") + " " + Store.Read("DS.B") + " " + Store.Read("DS.C"));

            edge_API.TDSLINK link = new edge_API.TDSLINK();
            Assert.Equal(0, api.EgDatasetGetFirst("DSone", ref link));
            Assert.Equal(0, api.EgDatasetGetNext(ref link));
            Assert.Equal(0, api.EgDatasetGetNext(ref link));
            // After the first entry and two steps, the link is on the third tag: instance 2 counts
            // from zero, and offset 6 is the 2 + 4 bytes of the tags before it.
            Assert.Equal("DS.C 2 6", link.pTagName + " " + link.inst + " " + link.offset);
            Assert.NotEqual(0, api.EgDatasetGetNext(ref link));

            uint count = 0;
            Assert.Equal(0, api.EgDatasetGetCount(ref count));
            edge_API.EGOBJINDEX[] index = new edge_API.EGOBJINDEX[count];
            Assert.Equal(0, api.EgDatasetGetEnum(ref index, ref count));
            object name = null, items = null;
            // The test expects the dataset created last to be the last entry of the enum.
            Assert.Equal(0, api.EgDatasetGetPropertyByIndex(index[count - 1], "Name", ref name));
            Assert.Equal(0, api.EgDatasetGetPropertyByIndex(index[count - 1], "ItemNum", ref items));
            Assert.Equal("DSone 3", name + " " + items);
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgDatasetCreate(new string('d', 33)));
        }

        [Fact]
        public void CollectorReadsBackAsCreated()
        {
            edge_API api = Store.Api();
            Assert.Equal(0, api.EgCollectorCreate("COL1", "EgMC", 500, 3, 64, 16, "DSone"));
            object v = null;
            string all = "";
            foreach (string prop in new[] { "Name", "OwnerName", "Interval", "Priority", "ColSize", "RowSize", "DataSetName" })
            {
                Assert.Equal(0, api.EgCollectorGetProperty("COL1", prop, ref v));
                all += v + " ";
            }
            Assert.Equal("COL1 EgMC 500 3 64 16 DSone ", all);
            // NINECHARS is nine characters long, and the test expects it to be refused as an
            // invalid parameter.
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgCollectorCreate("NINECHARS", "EgMC", 1, 1, 1, 1, ""));
        }

        [Fact]
        public void TimeGoesForward()
        {
            edge_API api = Store.Api();
            edge_API.EG_TIME_STAMP a = new edge_API.EG_TIME_STAMP(), b = new edge_API.EG_TIME_STAMP();
            Assert.Equal(0, api.EgGetTimeStamp(ref a));
            System.Threading.Thread.Sleep(20);
            Assert.Equal(0, api.EgGetTimeStamp(ref b));
            // Both stamps are turned into milliseconds (seconds times 1000 plus the millisecond
            // part), so the 20 ms sleep must show as a later value.
            Assert.True(b.time * 1000 + b.millisecond > a.time * 1000 + a.millisecond);
            Assert.InRange((long)a.time, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        [Fact]
        public void AddressDecodesAndEncodesFourBytes()
        {
            edge_API api = Store.Api();
            string address = api.EgMakeAddress(2, 4);
            int offset = 0;
            uint size = 0, actual = 0;
            short bit = 0;
            byte mode = 9;
            Assert.Equal(0, api.EgParseAddress(address, ref offset, ref size, ref bit, ref mode));
            // EgMakeAddress(2, 4) parses back to offset 2, size 4, bit -1 and mode 0. Mode starts
            // at 9, so the 0 shows the call wrote it.
            Assert.Equal("2 4 -1 0", offset + " " + size + " " + bit + " " + mode);
            byte[] dst = new byte[4];
            Assert.Equal(0, api.EgDecode(ref dst, new byte[] { 0, 1, 2, 3, 4, 5, 6 }, address, ref actual));
            Assert.Equal(new byte[] { 2, 3, 4, 5 }, dst);
            byte[] frame = new byte[6];
            Assert.Equal(0, api.EgEncode(ref frame, new byte[] { 9, 8, 7, 6 }, address, ref actual));
            // Encoding writes the 4 bytes at offset 2 of the frame and leaves the two bytes before
            // it at 0.
            Assert.Equal(new byte[] { 0, 0, 9, 8, 7, 6 }, frame);
            Assert.Equal(4u, actual);
            // A 5-byte source is shorter than offset 2 plus size 4, so decoding fails.
            Assert.NotEqual(0, api.EgDecode(ref dst, new byte[5], address, ref actual));
        }

        [Fact]
        public void TriggerTagWrittenElsewhereReachesTheHandler()
        {
            edge_API api = Store.Api();
            var got = new BlockingCollection<string>();
            edge_API.EDGECONFIG config = api.EDGE_CONFIG_DEFAULT;
            config.bReadXmlF = 0;
            // The handler reads the triggered tag's name as a string at offset 0 of its data and
            // hands it to the test thread through the blocking collection.
            config.mInstMessFunc = (sender, no, param) => { got.Add((string)egCommonFunc.GetTagAnyData(param, EGDEFINE.egTagDataType.String, 0)); return 0; };
            Assert.Equal(0, api.EgInit(config));
            try
            {
                Store.Set("TR.Go", 4, (short)0);
                Assert.Equal(0, api.EgFW_AddTagTrigger("TR.Go"));
                // The write comes from a separate RTedgeExample process, so the trigger must
                // notice a change made outside this process.
                Store.Example("set TR.Go 5");
                string tag;
                Assert.True(got.TryTake(out tag, 5000));
                Assert.Equal("TR.Go", tag);
                Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgFW_AddTagTrigger(""));
            }
            finally
            {
                api.EgFinalize();
            }
        }

        [Fact]
        public void StoreLimitRefusesOneTooMany()
        {
            edge_API api = Store.Api();
            string name = "eghg_limits_" + System.Diagnostics.Process.GetCurrentProcess().Id;
            Assert.Equal(0, api.EgSetRTCD(name));
            try
            {
                edge_API.EDGESYSTEMCONFIG config = api.EDGE_SYSTEMCONFIG_DEFAULT;
                config.MaxDsetEntry = 2;
                // The limit of 2 is set before any dataset is created in this store, so L3 is the
                // third and must be refused.
                Assert.Equal(0, api._EgSysDefSetting(config));
                Assert.Equal(0, api.EgDatasetCreate("L1"));
                Assert.Equal(0, api.EgDatasetCreate("L2"));
                Assert.NotEqual(0, api.EgDatasetCreate("L3"));
            }
            finally
            {
                // Switching back to Store.Name restores the store the other tests use; the
                // temporary file named after the limit store is then deleted.
                Assert.Equal(0, api.EgSetRTCD(Store.Name));
                System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name));
            }
        }
    }
}
