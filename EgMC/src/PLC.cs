/*
 * Manages one PLC link over an MCConnecton: a timer-driven cycle connects when needed, then asks
 * the owning EdgeService to read inputs and write outputs for this PLC. Connection state is kept
 * in Connecting and Connected and published as a Status tag (0 disconnected, 1 connecting, 2
 * connected). That tag is named after the PLC's position among the service's PLCs. RefleshInit
 * must run before RefleshStart or RefleshStop, and the timer lock ties RefleshRun to the restart
 * at the end of each cycle.
 */
using System;
using System.Collections.Generic;

namespace EgMC
{
    public class PLC
    {
        public byte _Status;
        public byte Status
        {
            get { return _Status;  }
            // The tag is written only when the value changes, so repeated IndicatorUpdate calls
            // with the same state cost no write.
            set { if (value != _Status)
                {
                    string s = String.Format("SERVICE.{0}.PLC#{1}.Status", container.GetServiceName(), this.GetPlcNo());
                    _Status = value;
                    container.EGAPI.EgTagWrite(s, _Status);
                }
            }
        }

        public ushort _LastError;
        public ushort LastError
        {
            get { return _LastError; }
            set
            {
                if (value != _LastError)
                {
                    string s = String.Format("SERVICE.{0}.PLC#{1}.LastError", container.GetServiceName(), this.GetPlcNo());
                    _LastError = value;
                    container.EGAPI.EgTagWrite(s, _LastError);
                }
            }
        }

        /// <summary>
        /// Ip also serves as this PLC's identity: GetPlcNo finds the PLC by comparing it with each
        /// entry of the service's PLCs.
        /// </summary>
        public string Ip;
        public ushort port;
        public ushort frame;
        public ushort timer;

        public MCConnecton MC;

        public List<TagPair> tagRefIn;
        public List<TagPair> tagRefOut;

        public List<TagOutput> tagAllOutput;
        public List<TagOutput> tagOrderOutput;

        /// <summary>
        /// Interval in milliseconds; RefleshInit overwrites it with its own argument before
        /// building the timer.
        /// </summary>
        private UInt32 CycleTime = 100;

        public bool Connected = false;
        public bool Connecting = false;

        private EdgeService container;

        public PLC(EdgeService mom, UInt32 _CycleTime)
        {
            this.container = mom;
            this.CycleTime = _CycleTime;
        }

        public int Connect()
        {
            // Both tags are created on every connect, not only the first.
            this.IndicatorCreate();

            this.Connecting = true;
            this.Connected = false;
            this.IndicatorUpdate();

            int ret = this.MC.TcpConnect();

            this.Connecting = false;
            this.Connected = (ret == 0);
            this.IndicatorUpdate();

            // Outputs are cleared whatever the connect result, so each tag's last value is dropped
            // before the next PlcOutput.
            this.ForceOutput();

            if (ret == 0)
            {
                return 0;
            }
            else
            {
                RTedge.edge_FW._PrintSysLog(this.container.GetServiceName(), "ERR", String.Format("PLC#{0} {1} Connection refused.", this.GetPlcNo(), this.Ip));
                return -1;
            }
        }

        public int GetPlcNo()
        {
            int no = 0;
            foreach (var kv in this.container.PLCs)
            {
                if (kv.Value.Ip == this.Ip)
                    break;
                no++;
            }
            // Counts the entries before the first one whose Ip matches, in the enumeration order
            // of PLCs, then counts from the end. With 3 PLCs and a match at the first entry, no is
            // 0 and the result is 2. With no match, no equals Count and the result is -1.
            return (this.container.PLCs.Count - no - 1);
        }

        public int Disconnect()
        {
            RTedge.edge_FW._PrintSysLog(this.container.GetServiceName(), "OPE", String.Format("PLC#{0} {1} Disconnected.", this.GetPlcNo(), this.Ip));
            this.Connecting = false;
            this.Connected = false;
            this.IndicatorUpdate();

            this.MC.Disconnect();
            return 0;
        }

        private int IndicatorCreate()
        {
            string s = String.Format("SERVICE.{0}.PLC#{1}.Status", this.container.GetServiceName(), this.GetPlcNo());
            this.container.EGAPI.EgTagCreate(s, (ushort)RTedge.eg_var_type.UINT, (ushort)RTedge.eg_syn_mode.SYN_EDGE, "", String.Format("PLC#{0} connection status", this.GetPlcNo()));
            s = String.Format("SERVICE.{0}.PLC#{1}.LastError", this.container.GetServiceName(), this.GetPlcNo());
            // Only the LastError create result is returned; the Status create result is dropped.
            int ret = this.container.EGAPI.EgTagCreate(s, (ushort)RTedge.eg_var_type.WORD, (ushort)RTedge.eg_syn_mode.SYN_CLOUD, "", String.Format("PLC#{0} communication lasterror code", this.GetPlcNo()));
            return ret;
        }

        private int IndicatorUpdate()
        {
            if (this.Connecting)
            {
                // Connecting
                this.Status = 1;
            }
            else if (this.Connected)
            {
                // Connected
                this.Status = 2;
            }
            else
            {
                // Disconnected
                this.Status = 0;
            }
            return 0;
        }

        public int RefleshInit(UInt32 _CycleTime)
        {
            // The timer is built once; later calls keep the first timer and its interval.
            if (this.MCCycleTimer == null)
            {
                this.CycleTime = _CycleTime;
                this.MCCycleTimer = new System.Timers.Timer(this.CycleTime);
                this.MCCycleTimer.Elapsed += RefleshEvent;
            }
            return 0;
        }

        public int RefleshStart()
        {
            // Locking on the timer means RefleshInit must have run first, since locking on null
            // throws.
            lock (this.MCCycleTimer)
            {
                this.RefleshRun = true;
                if (this.MCCycleTimer.Enabled == false)
                    this.MCCycleTimer.Start();
            }
            return 0;
        }

        public int RefleshStop()
        {
            // A cycle that is running now ends without restarting the timer.
            lock (this.MCCycleTimer)
            {
                this.RefleshRun = false;
                if (this.MCCycleTimer.Enabled == true)
                    this.MCCycleTimer.Stop();
            }
            return 0;
        }

        private void RefleshEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer t = (System.Timers.Timer)source;
            // Stopping at once makes the next interval count from the end of this cycle instead of
            // overlapping it.
            t.Stop();

            int ret = 0;
            if (this.Connected == false)
            {
                ret = this.Connect();
            }

            // Data moves only when connected and the service's run flag is set; outputs are
            // written only after a successful input read.
            if (ret == 0 && container.ServiceIndRun)
            {
                ret = container.PlcInput(this);
                if (ret != 0)
                {
                    // Marking the PLC disconnected makes the next cycle call Connect; the Status
                    // tag keeps its old value until that Connect updates it.
                    this.Connected = false;
                    this.Connecting = false;
                }
                else
                {
                    ret = container.PlcOutput(this);
                    if (ret != 0)
                    {
                        this.Connected = false;
                        this.Connecting = false;
                    }
                }
            }

            // Restarting here keeps the cycle going even after a failed connect, until RefleshStop.
            lock (this.MCCycleTimer)
            {
                if (this.RefleshRun)
                    this.MCCycleTimer.Start();
            }

            return;
        }

        private System.Timers.Timer MCCycleTimer;
        private bool RefleshRun = false;

        public int ForceOutput()
        {
            // Setting each value to null clears the last written value of every output tag.
            foreach(TagOutput tag in tagAllOutput)
            {
                tag.value = null;
            }
            return 0;
        }
    }
}
