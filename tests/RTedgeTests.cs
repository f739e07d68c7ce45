/*
 * Checks egCommonFunc's decoding and struct-to-bytes conversion, and edge_FW's scan-list reading
 * and message forwarding, without any PLC. The scan-list test writes its XML into a fresh temp
 * folder and calls Initialize with a default config changed only in path and read flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using RTedge;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RTedge's own logic: data conversion, the scan list and the message bridge.
    /// </summary>
    public class RTedgeTests
    {
        [Fact]
        public void GetTagAnyDataGivesEachTypeAtItsOffset()
        {
            byte[] b = new byte[9];
            // at1 clears the buffer and puts a case's bytes at index 1. Each read is therefore off
            // index 0, and nothing is left over from an earlier case. Nine bytes fit an eight-byte
            // value at offset 1.
            Action<byte[]> at1 = v => { Array.Clear(b, 0, b.Length); Array.Copy(v, 0, b, 1, v.Length); };
            var cases = new List<Tuple<EGDEFINE.egTagDataType, byte[], object>>
            {
                Tuple.Create(EGDEFINE.egTagDataType.Boolean, new byte[] { 1 }, (object)true),
                Tuple.Create(EGDEFINE.egTagDataType.SByte, new byte[] { 0xFE }, (object)(sbyte)-2),
                Tuple.Create(EGDEFINE.egTagDataType.Byte, new byte[] { 0xFE }, (object)(byte)254),
                Tuple.Create(EGDEFINE.egTagDataType.Int16, BitConverter.GetBytes((short)-3), (object)(short)-3),
                Tuple.Create(EGDEFINE.egTagDataType.UInt16, BitConverter.GetBytes((ushort)65000), (object)(ushort)65000),
                Tuple.Create(EGDEFINE.egTagDataType.Int32, BitConverter.GetBytes(-70000), (object)(-70000)),
                Tuple.Create(EGDEFINE.egTagDataType.UInt32, BitConverter.GetBytes(3000000000u), (object)3000000000u),
                Tuple.Create(EGDEFINE.egTagDataType.Int64, BitConverter.GetBytes(-5L), (object)(-5L)),
                Tuple.Create(EGDEFINE.egTagDataType.Single, BitConverter.GetBytes(1.5f), (object)1.5f),
                Tuple.Create(EGDEFINE.egTagDataType.Double, BitConverter.GetBytes(-2.25), (object)(-2.25)),
            };
            foreach (var c in cases)
            {
                at1(c.Item2);
                Assert.Equal(c.Item3, egCommonFunc.GetTagAnyData(b, c.Item1, 1));
            }
            // Single's value of 10 is the number used as Type for float tags in the scan lists.
            Assert.Equal((ushort)10, (ushort)EGDEFINE.egTagDataType.Single);
            byte[] s = { (byte)'x', (byte)'A', (byte)'B', 0, (byte)'C' };
            Assert.Equal("AB", egCommonFunc.GetTagAnyData(s, EGDEFINE.egTagDataType.String, 1));
        }

        [Fact]
        public void FnObjToByLaysOutTwoStringsOf130Bytes()
        {
            EGDEFINE.RGMSPRAMTSTRING2 p = new EGDEFINE.RGMSPRAMTSTRING2 { stParam1 = "one", stParam2 = "two" };
            // The array's starting size does not matter, because fnObjToBy replaces it.
            byte[] bytes = new byte[Marshal.SizeOf(typeof(EGDEFINE.RGMSPRAMTSTRING2))];
            Assert.Equal(0, egCommonFunc.fnObjToBy(p, ref bytes));
            // 260 is two strings of 130 bytes each, so the second one starts at offset 130.
            Assert.Equal(260, bytes.Length);
            Assert.Equal("one", egCommonFunc.GetTagAnyData(bytes, EGDEFINE.egTagDataType.String, 0));
            Assert.Equal("two", egCommonFunc.GetTagAnyData(bytes, EGDEFINE.egTagDataType.String, 130));
        }

        static edge_API._EDGECONFIG Config(string dir, byte readXml)
        {
            edge_API._EDGECONFIG config = new edge_API()._EDGE_CONFIG_DEFAULT;
            config.Path = dir;
            config.bReadXmlF = readXml;
            return config;
        }

        [Fact]
        public void InitializeReadsTheScanListInOrder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "scan_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            edge_FW fw = new edge_FW();
            File.WriteAllText(Path.Combine(dir, fw.ServiceRealName + ".xml"),
                "<TagRefs><IN Name=\"A\" Address=\"a1\" Type=\"5\" /><OUT Name=\"B\" Address=\"b1\" Type=\"1\" /><IN Name=\"C\" Address=\"c1\" Type=\"11\" /></TagRefs>");
            Assert.Equal(0, fw.Initialize(Config(dir, 1)));
            // IN and OUT elements go to separate lists that keep file order, so C stays after A
            // even though B came between them.
            Assert.Equal(new[] { "A:a1:5", "C:c1:11" }, fw.tagRef_IN_List.ConvertAll(t => t.Name + ":" + t.Address + ":" + t.Type));
            Assert.Equal(new[] { "B:b1:1" }, fw.tagRef_OUT_List.ConvertAll(t => t.Name + ":" + t.Address + ":" + t.Type));

            // Not read when bReadXmlF is 0; an error when the file is missing.
            Assert.Equal(0, fw.Initialize(Config(dir, 0)));
            // The IN list from the first call is gone, so Initialize clears it even when it does
            // not read the file.
            Assert.Empty(fw.tagRef_IN_List);
            File.Delete(Path.Combine(dir, fw.ServiceRealName + ".xml"));
            Assert.NotEqual(0, fw.Initialize(Config(dir, 1)));
            // After the failed read, the OUT list is also expected to be empty.
            Assert.Empty(fw.tagRef_OUT_List);
        }

        [Fact]
        public void UserMessageWrapHandsTheMessageOn()
        {
            edge_FW fw = new edge_FW();
            string got = null;
            // The handler records its arguments and returns 7. This lets the test check that the
            // sender, number and bytes are passed on, and that the handler's result is returned.
            fw.mInstMessFunc = (sender, no, param) => { got = sender + "/" + no + "/" + BitConverter.ToString(param); return 7; };
            // An unmanaged block of three bytes stands for message data given as pointer and
            // length, and it is freed in finally.
            IntPtr data = Marshal.AllocCoTaskMem(3);
            try
            {
                Marshal.Copy(new byte[] { 1, 2, 3 }, 0, data, 3);
                Assert.Equal(7, fw.UserMessageWrap("Sender", 102, data, 3));
                Assert.Equal("Sender/102/01-02-03", got);
            }
            finally
            {
                Marshal.FreeCoTaskMem(data);
            }
        }
    }
}
