/*
 * Exercises edge_API's device-problem scan, disk SMART reading, performance counters, file
 * gathering, duplicate-process check and the RTEDGE folder setting. Each test feeds its input
 * through an environment variable, a file in a fresh temp folder, the working directory or a
 * copied process, then checks return codes and the values returned. The static constructor puts
 * the folder of Store.Stubs at the front of PATH before any test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RTedge;
using Xunit;

namespace Tests
{
    /// <summary>
    /// edge_API's machine diagnosis, log gathering and start checks, on the stand-ins of stubs/.
    /// </summary>
    public class DiagTests
    {
        /// <summary>
        /// Each call makes a new, uniquely named folder under the temp path, so tests never share
        /// files.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "diag_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static DiagTests()
        {
            // The tool stand-ins are found on the PATH, as the README's commands set it.
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(Store.Stubs) + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        [Fact]
        public void DeviceWithProblemFlagsIsReported()
        {
            string list = Path.Combine(TempDir(), "devices.txt");
            // Of the two lines, only the first has a nonzero value (0x16). The test expects
            // exactly one error entry, named by the text before that value.
            File.WriteAllText(list, "Serial Port (COM1) 0x16\nUSB Root Hub 0\n");
            Environment.SetEnvironmentVariable("SETUPAPI_DEVICES", list);
            List<edge_API.MDiagDeviceMgr.DevErrST> errors = new List<edge_API.MDiagDeviceMgr.DevErrST>();
            // errors is passed by ref and is expected to come back holding the found problems,
            // with true as the success result.
            Assert.True(new edge_API.MDiagDeviceMgr().GetDiEnumDeviceInfoErr(ref errors));
            Assert.Single(errors);
            Assert.Equal("Serial Port (COM1)", errors[0].DeviceName);
            Assert.Equal(0x16u, errors[0].problemCode);
        }

        [Fact]
        public void DiskInfoGivesModelAndSmartValues()
        {
            string dir = TempDir();
            string source = Path.Combine(dir, "disk.txt");
            // One disk (No : 0) with two SMART rows. The columns are ID, status, current, worst,
            // threshold, raw value and name, so row C2 should give current 36 and status 1, and
            // row 05 should give 100 and 0.
            File.WriteAllText(source, "#ModelStart\nNo : 0\nModel : TESTDISK 256G\n#SMART_START\nID Status Cur Wor Thr RawValues AttributeName\n"
                + "05 0 100 100 10 000000000000 Reallocated Sectors Count\nC2 1 36 50 0 000000240024 Temperature\n#SMART_END\n#ModelEnd\n");
            Environment.SetEnvironmentVariable("DISKINFO_SOURCE", source);
            string cwd = Environment.CurrentDirectory;
            // The working directory is switched to the temp folder only for these calls and is
            // restored in finally, so later tests see the original one.
            Environment.CurrentDirectory = dir;
            try
            {
                edge_API api = Store.Api();
                edge_API.DiskExecInfo info = new edge_API.DiskExecInfo();
                Assert.Equal(0, api.EgMDiagExecute_DiskInfo(ref info));
                string model = "";
                byte value = 0, status = 0;
                Assert.True(api.EgMDiagGetSMARTDiskName(info, 0, ref model));
                Assert.Equal("TESTDISK 256G", model);
                Assert.True(api.EgMDiagGetSMARTValue(info, 0, 0xC2, ref value, ref status));
                Assert.Equal("36 1", value + " " + status);
                Assert.True(api.EgMDiagGetSMARTValue(info, 0, 0x05, ref value, ref status));
                Assert.Equal("100 0", value + " " + status);
                // Disk 1 and attribute 0x09 do not appear in the text, so both lookups are
                // expected to report false.
                Assert.False(api.EgMDiagGetSMARTDiskName(info, 1, ref model));
                Assert.False(api.EgMDiagGetSMARTValue(info, 0, 0x09, ref value, ref status));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void PerformanceCounterAddedThenRead()
        {
            edge_API api = Store.Api();
            float value = -1;
            // The add passes the path with a leading backslash and the get passes it without one.
            // The test expects both to name the same counter.
            Assert.Equal(0, api.EgMDiagExecute_PfmCntAdd("\\Processor(_Total)\\% Processor Time"));
            Assert.Equal(0, api.EgMDiagExecute_PfmCntGet("Processor(_Total)\\% Processor Time", ref value));
            Assert.True(value >= 0);
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgMDiagExecute_PfmCntGet("Memory\\Unknown", ref value));
            // The three-part overload rejects an empty object name as a parameter error.
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgMDiagExecute_PfmCntAdd("", "% Processor Time", "_Total"));
            // After clearing, the counter added above is expected to be unknown again.
            api.EgMDiagExecute_PfmCntClear();
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgMDiagExecute_PfmCntGet("Processor(_Total)\\% Processor Time", ref value));
        }

        [Fact]
        public void GatherCopiesTheListedFiles()
        {
            // The output folder's name contains a space, so the gather must handle such paths.
            string dir = TempDir(), output = Path.Combine(dir, "out dir");
            File.WriteAllText(Path.Combine(dir, "a.log"), "a");
            File.WriteAllText(Path.Combine(dir, "b.log"), "b");
            File.WriteAllText(Path.Combine(dir, "list.txt"), Path.Combine(dir, "a.log") + "\n" + Path.Combine(dir, "b.log") + "\n");
            edge_API api = Store.Api();
            Assert.Equal(0, api.EgGatherExecute(output, Path.Combine(dir, "list.txt")));
            // The copies are checked through Store.Until rather than right after the call, since
            // they may appear after EgGatherExecute returns.
            Assert.True(Store.Until(() => File.Exists(Path.Combine(output, "a.log")) && File.Exists(Path.Combine(output, "b.log"))));
            Assert.Equal(EGDEFINE.EDGE_WRAP_PARAM_INVALID, api.EgGatherExecute(output, ""));
        }

        [Fact]
        public void BootCheckSeesASecondInstance()
        {
            Assert.True(edge_API.fnBootCheck());
            // A second process under this program's name
            string twin = Path.Combine(TempDir(), Process.GetCurrentProcess().ProcessName);
            // /bin/sleep, copied under this process's own name and run for 30 seconds, gives a
            // second process with the same name.
            File.Copy("/bin/sleep", twin);
            using (Process p = Process.Start(twin, "30"))
            {
                try
                {
                    Assert.True(Store.Until(() => !edge_API.fnBootCheck()));
                }
                finally
                {
                    // The copy is killed and awaited in finally, so the final check, which expects
                    // no twin, is not disturbed.
                    p.Kill();
                    p.WaitForExit();
                }
            }
            Assert.True(edge_API.fnBootCheck());
        }

        [Fact]
        public void RtedgeFolderSetsTheDllDirectory()
        {
            Environment.SetEnvironmentVariable("RTEDGE", TempDir());
            try
            {
                edge_API api = new edge_API();
                Assert.Equal(0, api.EgTagCreateEx("DG.Rtedge", 4, "", ""));
            }
            finally
            {
                // RTEDGE is cleared even on failure, so other tests do not run with this folder
                // set.
                Environment.SetEnvironmentVariable("RTEDGE", null);
            }
        }
    }
}
