using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using RTedge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every test process works on a store of its own, shared with the programs it starts.
    /// </summary>
    static class Store
    {
        public static readonly string Name = "eghg_test_" + Process.GetCurrentProcess().Id;
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(Bin, "../../../../stubs/bin"));
        /// <summary>The name under which the runtime stand-in registers this process.</summary>
        public static readonly string Service = new edge_FW().ServiceRealName;

        static Store()
        {
            Environment.SetEnvironmentVariable("EGHG_RTCD", Name);
            File.Delete(Path.Combine(Path.GetTempPath(), Name));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(Path.Combine(Path.GetTempPath(), Name));
        }

        public static edge_API Api()
        {
            return new edge_API();
        }

        public static object Read(string tag)
        {
            object value = null;
            return Api().EgTagRead(tag, ref value) == 0 ? value : null;
        }

        /// <summary>Creates a tag when missing and writes it.</summary>
        public static void Set(string tag, ushort type, object value)
        {
            edge_API api = Api();
            api.EgTagCreateEx(tag, type, "", "");
            Assert.Equal(0, api.EgTagWrite(tag, value));
        }

        public static bool Until(Func<bool> done, int ms = 8000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Runs a program of the test folder under Mono (or a stand-in directly).</summary>
        public static Process Start(string file, string args, bool mono = true)
        {
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : file, mono ? "\"" + file + "\" " + args : args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardInput = true;
            info.WorkingDirectory = Path.GetDirectoryName(file);
            return Process.Start(info);
        }

        public static string Example(string args)
        {
            using (Process p = Start(Path.Combine(Bin, "RTedgeExample.exe"), args))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>
        /// Writes the scan list (with entries whose tags are not made) under this process's service name beside the test assembly,
        /// where a service's edge_FW reads it, and creates its tags.
        /// </summary>
        public static void ScanList(string tags, string notCreated = "")
        {
            string path = Path.Combine(Bin, Service + ".xml");
            File.WriteAllText(path, "<TagRefs>" + tags + "</TagRefs>");
            Example("create \"" + path + "\"");
            File.WriteAllText(path, "<TagRefs>" + tags + notCreated + "</TagRefs>");
        }

        /// <summary>
        /// Starts a program of the test folder, waits for its live counter and sends it 101,
        /// which must end the process.
        /// </summary>
        public static void StopEndsTheProgram(string name)
        {
            using (Process program = Start(Path.Combine(Bin, name + ".exe"), ""))
            {
                string live = "SERVICE." + name + ".Live";
                program.BeginOutputReadLine();
                Assert.True(Until(() => Read(live) != null && (uint)Read(live) > 0, 15000));
                Assert.Equal(0, Api().EgMailboxSendSC(name, "Tester", 101));
                Assert.True(program.WaitForExit(10000));
            }
        }

        /// <summary>
        /// With the PLC's D0 at 1 in the tag, a refresh cycle waits for the PLC's answer while the
        /// refresh of the PLC object is stopped (as Cleanup does): no cycle may run after that, until
        /// RefleshStart.
        /// </summary>
        public static void RefreshStopHolds(Plc plc, string tag, dynamic target)
        {
            Assert.True(Until(() => Equals((ushort)1, Read(tag))));
            plc.Signal("STOP");
            Thread.Sleep(500);
            target.RefleshStop();
            plc.Signal("CONT");
            Thread.Sleep(300);
            plc.Send("D0=2");
            Thread.Sleep(1000);
            Assert.Equal((ushort)1, Read(tag));
            target.RefleshStart();
            Assert.True(Until(() => Equals((ushort)2, Read(tag))));
        }

        /// <summary>
        /// Stops what a service started in the test host (Cleanup would end the process under
        /// Mono): its refresh timers, connections, live timer and messages.
        /// </summary>
        public static void Stop(object service)
        {
            BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (dynamic plc in ((IDictionary)service.GetType().GetField("PLCs").GetValue(service)).Values)
            {
                plc.RefleshStop();
                plc.Disconnect();
            }
            System.Timers.Timer live = (System.Timers.Timer)service.GetType().GetField("ServiceIndLiveTimer", all).GetValue(service);
            lock (live)
            {
                service.GetType().GetField("ServiceIndLiveStopped", all).SetValue(service, true);
                live.Stop();
            }
            ((edge_API)service.GetType().GetField("EGAPI").GetValue(service)).EgFinalize();
        }
    }

    /// <summary>The PLC stand-in, with the writes it prints.</summary>
    sealed class Plc : IDisposable
    {
        readonly Process process;
        public readonly List<string> Lines = new List<string>();

        public Plc(string protocol, int port, string values)
        {
            process = Store.Start(Path.Combine(Store.Stubs, "plcsim"), protocol + " 127.0.0.1 " + port + " " + values, false);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.True(Store.Until(() => Has("PLC on")));
        }

        public bool Has(string text)
        {
            lock (Lines)
            {
                return Lines.Exists(l => l.Contains(text));
            }
        }

        public int Count(string text)
        {
            lock (Lines)
            {
                return Lines.FindAll(l => l.Contains(text)).Count;
            }
        }

        /// <summary>Holds (STOP) or lets go of (CONT) the stand-in: a PLC that stops answering for a while.</summary>
        public void Signal(string signal)
        {
            using (Process kill = Process.Start("kill", "-" + signal + " " + process.Id))
            {
                kill.WaitForExit();
            }
        }

        public void Send(string values)
        {
            process.StandardInput.WriteLine(values);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }
}
