/* PLC to edge service program */

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Timers;
using System.Windows.Forms;
using RTedge;

namespace EgMC
{
    /// <summary>
    /// Links edge runtime tags to controllers reached over MC connections. Startup parses every
    /// input and output tag reference and groups the tags into PLC objects keyed by IP address. It
    /// then reads four setting tags per controller by its number, and connects and starts each
    /// controller's refresh. PlcInput copies one batch read from a controller into edge tags;
    /// PlcOutput sends only the output tags whose edge value changed. A one-second timer publishes
    /// a live counter and the lowest controller status as indicator tags, and Cleanup stops the
    /// timer and the controllers.
    /// </summary>
    public class EdgeService
    {
        /// <summary>
        /// Created in Startup. Every tag read, write and create goes through it, so the indicator
        /// properties and the listup methods work only after Startup has run.
        /// </summary>
        public edge_API EGAPI;

        /// <summary>
        /// Every indicator and setting tag name starts with "SERVICE.{name}.". Startup replaces
        /// this value with the framework's name when that name is non-empty, before any tag is
        /// created.
        /// </summary>
        public string ServiceRealName = "EgMC";

        /// <summary>
        /// Fires once a second from Startup on; its handler stops and restarts it on each tick.
        /// </summary>
        System.Timers.Timer ServiceIndLiveTimer;
        /// <summary>
        /// Cleanup sets this under a lock on the timer, and the handler checks it under the same
        /// lock, so once it is set the handler no longer restarts the timer.
        /// </summary>
        bool ServiceIndLiveStopped;

        /// <summary>
        /// Keyed by the IP part of the tag address, so all tags with the same IP share one
        /// controller even when their network, PC, I/O or station numbers differ. The controller
        /// number in log lines is the key's position in PLCs.Keys.
        /// </summary>
        public Dictionary<string, PLC> PLCs = new Dictionary<string, PLC>();

        public const byte MAX_PLC = 64;

        /// <summary>
        /// Used when a Cycle setting tag is missing or outside 100 to 65535 ms; it is also the
        /// cycle every PLC is constructed with.
        /// </summary>
        public const UInt32 PlcCycleMsDefault = 1000;
        /// <summary>
        /// Used when a Port setting tag is missing or outside 1 to 65535.
        /// </summary>
        public const UInt32 PlcPortDefault = 6000;
        /// <summary>
        /// Used when a Frame setting tag is missing or is neither 3 nor 4.
        /// </summary>
        public const UInt32 PlcFrameDefault = 3;
        /// <summary>
        /// Used when a Timer setting tag is missing or above 65535.
        /// </summary>
        public const UInt32 PlcTimerDefault = 10;

        /// <summary>
        /// These four lists hold one entry per controller, appended in order 0, 1, 2 and so on by
        /// GetPlcCycleProperty, so a list index is the controller number that Startup looks entries
        /// up by.
        /// </summary>
        public List<UInt32> ServiceMC_PLC_Cycle = new List<uint>();
        public List<UInt32> ServiceMC_PLC_Port = new List<uint>();
        public List<UInt32> ServiceMC_PLC_Timer = new List<uint>();
        public List<UInt32> ServiceMC_PLC_Frame = new List<uint>();

        /// <summary>
        /// Walks the input reference list from its end, so RemoveAt(i) only shifts entries already
        /// visited. A tag missing from the runtime is dropped from the list; a tag with a bad
        /// address is logged and skipped but stays in the list. Each accepted tag is appended to
        /// the tagRefIn of the PLC for its IP, and that PLC is created the first time its IP
        /// appears. Always returns 0.
        /// </summary>
        private int TargetPlcInputListup()
        {
            // 対象PLC リストアップ
            for (int i = EGAPI.EGFW.tagRef_IN_List.Count - 1; i >= 0; i--)
            {
                EgHgTagRef tref = EGAPI.EGFW.tagRef_IN_List[i];
                object value = null;

                // アドレス解釈 : reference address compatible format(IP/NetNo : PCNo : IONo : Station / Address : Device)
                string address = tref.Address;
                // cmd is never assigned after this, so the TagPair and the log lines carry an
                // empty string.
                string cmd = "";

                string ip = "";
                // Port stays 0 here; Startup later overwrites each PLC's port from its Port
                // setting tag.
                ushort port = 0;
                int net = 0, pc = 0, io = 0, station = 0, addr = 0;
                string dev = "";
                try
                {
                    // 実在(Runtime内に存在)するか
                    if (EGAPI.EgTagRead(tref.Name, ref value, false) != 0)
                    {
                        edge_FW._PrintSysLog(this.GetServiceName(), "WARN", String.Format("TagRefs_IN Name='{0}' is not exist, Ignored", tref.Name));
                        // リストから除外
                        EGAPI.EGFW.tagRef_IN_List.RemoveAt(i);
                        continue;
                    }

                    var m = Regex.Match(address, @"^(?<IP>(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5]))/(?<NetNo>[0-9A-Fa-fh]+):(?<PCNo>[0-9A-Fa-fh]+):(?<IONo>[0-9A-Fa-fh]+):(?<Station>[0-9A-Fa-fh]+)/(?<Adress>\d+):(?<Device>.+)");
                    ip = m.Groups["IP"].Value;
                    net = Int32.Parse(m.Groups["NetNo"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    pc = Int32.Parse(m.Groups["PCNo"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    io = Int32.Parse(m.Groups["IONo"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    station = Int32.Parse(m.Groups["Station"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    addr = Int32.Parse(m.Groups["Adress"].Value);
                    dev = m.Groups["Device"].Value;

                    // Each failed range check throws so that the shared catch handles it. The
                    // address limit is 16*1024*1024-1 = 16777215, and a decimal address too long
                    // for an int already throws OverflowException in Parse.
                    if (net < 0 || net > 255) throw new Exception();
                    if (pc < 0 || pc > 255) throw new Exception();
                    if (io < 0 || io > 65535) throw new Exception();
                    if (station < 0 || station > 255) throw new Exception();
                    if (addr < 0 || addr > (16 * 1024 * 1024 - 1)) throw new Exception();
                    // Device is everything after the colon that follows the address, so it must
                    // equal a ChkDevType case exactly, including letter case; anything ChkDevType
                    // maps to 0 is rejected.
                    if (ChkDevType(dev) == 0) throw new Exception();

                    // The PLC's tag lists are created here; the code below appends to them without
                    // a null check.
                    if (!PLCs.ContainsKey(ip))
                    {
                        // 新規PLC
                        PLC p = new PLC(this, PlcCycleMsDefault);
                        p.MC = new MCConnecton();
                        // 通信情報
                        p.Ip = ip;
                        p.port = port;
                        p.tagRefIn = new List<TagPair>();
                        p.tagRefOut = new List<TagPair>();
                        p.tagAllOutput = new List<TagOutput>();
                        p.tagOrderOutput = new List<TagOutput>();

                        // リストに追加
                        PLCs.Add(ip, p);

                        // PLCs.Count - 1 is the newest controller's number; the linkage log lines
                        // below name the controller of the tag by that same number.
                        edge_FW._PrintSysLog(this.GetServiceName(), "OPE", String.Format("PLC#{0} Defined IP={1} Port={2} ", (PLCs.Count - 1), p.Ip, p.port));
                    }
                }
                catch (Exception)
                {
                    edge_FW._PrintSysLog(this.GetServiceName(), "WARN", String.Format("Incompatible address format '{0}', Ignored.", tref.Address));
                    continue;
                }

                // 通信対象TAG登録
                try
                {
                    // PLCs[ip] exists at this point because the try above either found the IP or
                    // added it.
                    TagPair t = new TagPair();
                    t.cmd = cmd;
                    t.EdgeTag = tref;
                    PLCs[ip].tagRefIn.Add(t);
                }
                catch
                {
                    edge_FW._PrintSysLog(this.GetServiceName(), "WARN", String.Format("PLC#{0} Input tag linkage failed {1} << {2}", new List<string>(PLCs.Keys).IndexOf(ip), tref.Name, cmd));
                    continue;
                }

                edge_FW._PrintSysLog(this.GetServiceName(), "OPE", String.Format("PLC#{0} Input tag linkaged {1} << {2}", new List<string>(PLCs.Keys).IndexOf(ip), tref.Name, cmd));
            }

            return 0;
        }

        /// <summary>
        /// Reads all input tags of one controller in a single ReadMCAll call and writes each result
        /// to its edge tag. Values are matched to tags by position in tagRefIn order, both when
        /// building the request and when reading it back. Returns -1 when the batch read fails,
        /// without touching any edge tag, and 0 otherwise, including when there are no input tags.
        /// </summary>
        public int PlcInput(PLC targetplc)
        {
            int ret;

            MCConnecton mc = targetplc.MC;

            int tagRefIn_num = targetplc.tagRefIn.Count;
            if (tagRefIn_num == 0) return 0;

            // The request array has the same length and order as tagRefIn; i ends equal to
            // tagRefIn_num and is passed as the element count.
            MCConnecton.MC_multidata_tp[] data_in = new MCConnecton.MC_multidata_tp[tagRefIn_num];
            int i = 0;
            foreach (TagPair tag in targetplc.tagRefIn)
            {
                data_in[i].address = tag.EdgeTag.Address;
                data_in[i].type = tag.EdgeTag.Type;
                i++;
            }
            ret = mc.ReadMCAll(ref data_in, targetplc.frame, targetplc.timer, i);

            // LastError keeps the most recent nonzero code, and a success leaves the previous code
            // in place. A negative code is cast to UInt16, so in the default unchecked context -1
            // is stored as 65535.
            targetplc.LastError = (ret == 0 ? targetplc.LastError : (UInt16)ret);

            if (ret == 0)
            {
                // 成功したので値をEdgerefer.refferdタグに反映

                i = 0;
                foreach (TagPair p in targetplc.tagRefIn)
                {
                    object _d = null;
                    // Each case reinterprets the leading bytes of the read value in the host's
                    // byte order: types 1 to 3 use the first byte, types 4 and 5 use two bytes,
                    // types 6, 7 and 10 use four, and type 11 uses eight. For example, with first
                    // bytes 0xFF 0x00, type 2 gives -1, type 3 gives 255 and type 5 gives 255. A
                    // type with no case writes nothing, but i still advances so later tags stay
                    // aligned.
                    switch (p.EdgeTag.Type)
                    {
                        case 1:
                            _d = (BitConverter.GetBytes(data_in[i].value)[0] != 0); // bool
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 2:
                            _d = unchecked((sbyte)(BitConverter.GetBytes(data_in[i].value))[0]); // int8
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 3:
                            _d = BitConverter.GetBytes(data_in[i].value)[0]; // uint8
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 4:
                            _d = BitConverter.ToInt16(BitConverter.GetBytes(data_in[i].value), 0); // int16
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 5:
                            _d = BitConverter.ToUInt16(BitConverter.GetBytes(data_in[i].value), 0); // uint16
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 6:
                            _d = BitConverter.ToInt32(BitConverter.GetBytes(data_in[i].value), 0); // int32
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 7:
                            _d = BitConverter.ToUInt32(BitConverter.GetBytes(data_in[i].value), 0); // uint32
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 10: // Float
                            _d = BitConverter.ToSingle(BitConverter.GetBytes(data_in[i].value), 0); // Float
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;

                        case 11: // Double
                            _d = BitConverter.ToDouble(BitConverter.GetBytes(data_in[i].value), 0);      // Double                                  
                            ret = EGAPI.EgTagWrite(p.EdgeTag.Name, _d);
                            break;
                    }
                    i++;
                }
            }
            else
            {
                return -1;
            }
            return 0;
        }

        // ----------------------
        private int TargetPlcOutputListup()
        {
            // 対象PLC リストアップ
            for (int i = EGAPI.EGFW.tagRef_OUT_List.Count - 1; i >= 0; i--)
            {
                EgHgTagRef tref = EGAPI.EGFW.tagRef_OUT_List[i];
                object value = null;

                // アドレス解釈 
                string address = tref.Address;
                string cmd = "";

                string ip = "";
                ushort port = 0;
                int net = 0, pc = 0, io = 0, station = 0, addr = 0;
                string dev = "";
                try
                {
                    // 実在(Runtime内に存在)するか
                    if (EGAPI.EgTagRead(tref.Name, ref value, false) != 0)
                    {
                        edge_FW._PrintSysLog(this.GetServiceName(), "WARN", String.Format("TagRefs_OUT Name='{0}' is not exist, Ignored", tref.Name));
                        // リストから除外
                        EGAPI.EGFW.tagRef_OUT_List.RemoveAt(i);
                        continue;
                    }

                    var m = Regex.Match(address, @"^(?<IP>(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5]))/(?<NetNo>[0-9A-Fa-fh]+):(?<PCNo>[0-9A-Fa-fh]+):(?<IONo>[0-9A-Fa-fh]+):(?<Station>[0-9A-Fa-fh]+)/(?<Adress>\d+):(?<Device>.+)");
                    ip = m.Groups["IP"].Value;
                    net = Int32.Parse(m.Groups["NetNo"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    pc = Int32.Parse(m.Groups["PCNo"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    io = Int32.Parse(m.Groups["IONo"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    station = Int32.Parse(m.Groups["Station"].Value.Replace("h", ""), System.Globalization.NumberStyles.HexNumber);
                    addr = Int32.Parse(m.Groups["Adress"].Value);
                    dev = m.Groups["Device"].Value;

                    if (net < 0 || net > 255) throw new Exception();
                    if (pc < 0 || pc > 255) throw new Exception();
                    if (io < 0 || io > 65535) throw new Exception();
                    if (station < 0 || station > 255) throw new Exception();
                    if (addr < 0 || addr > (16 * 1024 * 1024 - 1)) throw new Exception();
                    if (ChkDevType(dev) == 0) throw new Exception();

                    if (!PLCs.ContainsKey(ip))
                    {
                        // 新規PLC
                        PLC p = new PLC(this, PlcCycleMsDefault);
                        p.MC = new MCConnecton();
                        // 通信情報
                        p.Ip = ip;
                        p.port = port;
                        p.tagRefIn = new List<TagPair>();
                        p.tagRefOut = new List<TagPair>();
                        p.tagAllOutput = new List<TagOutput>();
                        p.tagOrderOutput = new List<TagOutput>();

                        // リストに追加
                        PLCs.Add(ip, p);

                        edge_FW._PrintSysLog(this.GetServiceName(), "OPE", String.Format("PLC#{0} Defined IP={1} DNA={2}", (PLCs.Count - 1), p.Ip, p.port));
                    }
                }
                catch (Exception)
                {
                    edge_FW._PrintSysLog(this.GetServiceName(), "WARN", String.Format("Incompatible address format '{0}', Ignored.", tref.Address));
                    continue;
                }

                // 通信対象TAG登録
                try
                {
                    TagOutput t = new TagOutput();
                    t.cmd = cmd;
                    t.EdgeTag = tref;

                    PLCs[ip].tagRefOut.Add(t);
                    PLCs[ip].tagAllOutput.Add(t);
                }
                catch
                {
                    edge_FW._PrintSysLog(this.GetServiceName(), "WARN", String.Format("PLC#{0} Output tag linkage failed {1} >> {2}", new List<string>(PLCs.Keys).IndexOf(ip), tref.Name, cmd));
                    continue;
                }

                edge_FW._PrintSysLog(this.GetServiceName(), "OPE", String.Format("PLC#{0} Output tag linkaged {1} >> {2}", new List<string>(PLCs.Keys).IndexOf(ip), tref.Name, cmd));
            }

            return 0;
        }

        /// <summary>
        /// Sends one controller only the output tags whose edge value changed since the last
        /// successful send, with one write per tag. tagOrderOutput is rebuilt from tagAllOutput on
        /// each call. Always returns 0; a failed write shows only in LastError and in a cleared
        /// cached value.
        /// </summary>
        public int PlcOutput(PLC targetplc)
        {
            int ret = 0;

            MCConnecton mc = targetplc.MC;

            if (targetplc.tagAllOutput.Count == 0) return 0;

            // 前回値とことなる出力タグをリストアップします
            targetplc.tagOrderOutput.Clear();
            foreach (TagOutput p in targetplc.tagAllOutput)
            {
                string tagname = p.EdgeTag.Name;

                //  EDGE refferd read 
                object _val = 0;
                // A tag whose edge read fails is left out of this cycle and keeps its cached
                // value.
                ret = EGAPI.EgTagRead(tagname, ref _val, false);
                if (ret == 0)
                {
                    // A null cache means the tag was never sent or its last write failed, so the
                    // value is sent whatever it is.
                    if (p.value == null)
                    {
                        p.value = _val;
                        targetplc.tagOrderOutput.Add(p);
                    }
                    else
                    {
                        // Equals on boxed values needs both type and value to match, so a boxed
                        // int 5 and a boxed short 5 count as a change.
                        if (!_val.Equals(p.value))
                        {
                            // The cached value is updated before the write. If the write then
                            // fails, it is cleared below and the tag is sent again next cycle.
                            p.value = _val;
                            targetplc.tagOrderOutput.Add(p);
                        }
                    }
                }
            }

            // リストアップされたもののみ、PLCに伝送(WriteMC)
            foreach (TagOutput p in targetplc.tagOrderOutput)
            {
                switch (p.EdgeTag.Type)
                {
                    case 1:
                        // A bool goes as one byte, with true as 1; the int8 and uint8 types go as
                        // a full 16-bit word. Convert throws OverflowException for a value outside
                        // the target range, and that exception propagates out of PlcOutput.
                        byte[] _val_bool = { Convert.ToByte(p.value) };
                        ret = mc.WriteBit(p.EdgeTag.Address, ref _val_bool, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 2:
                        Int16[] _val_int8 = { Convert.ToInt16(p.value) };
                        ret = mc.WriteInt16(p.EdgeTag.Address, ref _val_int8, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 3:
                        UInt16[] _val_uint8 = { Convert.ToUInt16(p.value) };
                        ret = mc.WriteUInt16(p.EdgeTag.Address, ref _val_uint8, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 4:
                        Int16[] _val_int16 = { Convert.ToInt16(p.value) };
                        ret = mc.WriteInt16(p.EdgeTag.Address, ref _val_int16, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 5:
                        UInt16[] _val_uint16 = { Convert.ToUInt16(p.value) };
                        ret = mc.WriteUInt16(p.EdgeTag.Address, ref _val_uint16, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 6:
                        Int32[] _val_int32 = { Convert.ToInt32(p.value) };
                        ret = mc.WriteInt32(p.EdgeTag.Address, ref _val_int32, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 7:
                        UInt32[] _val_uint32 = { Convert.ToUInt32(p.value) };
                        ret = mc.WriteUInt32(p.EdgeTag.Address, ref _val_uint32, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 10: // Float
                        UInt32[] _val_float = new UInt32[1];
                        // The float's IEEE bits are copied unchanged into a UInt32, so 1.0f is
                        // sent as 0x3F800000. The unboxing cast needs the cached value to be a
                        // boxed float.
                        Buffer.BlockCopy(BitConverter.GetBytes((float)p.value), 0, _val_float, 0, 4);
                        ret = mc.WriteUInt32(p.EdgeTag.Address, ref _val_float, 1, targetplc.frame, targetplc.timer);
                        break;
                    case 11:  // Double
                        // The double's eight bytes fill two words: bytes 0-3 go to word 0 and
                        // bytes 4-7 to word 1. On a little-endian host, 1.0 (0x3FF0000000000000)
                        // is sent as word 0 = 0x00000000 and word 1 = 0x3FF00000, which is why the
                        // count is 2.
                        UInt32[] _val_double = new UInt32[2];
                        var v = BitConverter.GetBytes((double)p.value);
                        Buffer.BlockCopy(v, 4, _val_double, 4, 4);
                        Buffer.BlockCopy(v, 0, _val_double, 0, 4);

                        ret = mc.WriteUInt32(p.EdgeTag.Address, ref _val_double, 2, targetplc.frame, targetplc.timer);
                        break;
                }

                // Same LastError rule as in PlcInput: only a nonzero code replaces the stored one.
                targetplc.LastError = (ret == 0 ? targetplc.LastError : (UInt16)ret);
                if (ret != 0)
                {
                    p.value = null;
                }
            }

            return 0;
        }
        // ------

        public bool ServiceIndRun
        {
            get { return _ServiceIndRun; }
            set
            {
                _ServiceIndRun = value;
                string ind_tag = string.Format("SERVICE.{0}.Run", GetServiceName());
                EGAPI.EgTagWrite(ind_tag, value);
            }
        }
        bool _ServiceIndRun;

        /// <summary>
        /// Set once a second by the live timer handler to the lowest controller status; the setter
        /// mirrors it into the Status tag.
        /// </summary>
        byte ServiceIndStatus
        {
            get { return _ServiceIndStatus; }
            set
            {
                _ServiceIndStatus = value;
                string ind_tag = string.Format("SERVICE.{0}.Status", GetServiceName());
                EGAPI.EgTagWrite(ind_tag, value);
            }
        }
        byte _ServiceIndStatus;

        /// <summary>
        /// True when any controller's status is not 2; the setter mirrors it into the Error tag.
        /// </summary>
        bool ServiceIndError
        {
            get { return _ServiceIndError; }
            set
            {
                _ServiceIndError = value;
                string ind_tag = string.Format("SERVICE.{0}.Error", GetServiceName());
                EGAPI.EgTagWrite(ind_tag, value);
            }
        }
        bool _ServiceIndError;

        /// <summary>
        /// Incremented on each timer tick and mirrored into the Live tag; as a UInt32 it wraps from
        /// 4294967295 to 0 in the default unchecked context.
        /// </summary>
        UInt32 ServiceIndLive
        {
            get { return _ServiceIndLive; }
            set
            {
                _ServiceIndLive = value;
                string ind_tag = string.Format("SERVICE.{0}.Live", GetServiceName());
                EGAPI.EgTagWrite(ind_tag, value);
            }
        }
        UInt32 _ServiceIndLive;

        public string GetServiceName()
        {
            return ServiceRealName;
        }

        public int GetProperty()
        {
            return 0;
        }

        /// <summary>
        /// For each controller number from 0 to numplc-1, reads that controller's Cycle, Port,
        /// Frame and Timer setting tags and appends one value to each ServiceMC_PLC_ list. An
        /// existing tag whose value is out of range is reset to the default, which is written back.
        /// A missing tag is created and given the default. Example: a Cycle tag holding 50 is below
        /// 100, so 1000 is written back and appended. Each call appends again, so it must run once,
        /// after the PLC count is final.
        /// </summary>
        private void GetPlcCycleProperty(byte numplc)
        {
            // value is reused by every read in the loop; each successful read overwrites it before
            // Convert uses it.
            object value = 0;
            for (int i = 0; i < numplc; i++)
            {
                // PLC#ncCycletime
                string tagname = string.Format("SERVICE.{0}.PLC#{1}.Cycle", GetServiceName(), i);
                UInt32 plc_cycle;
                if (EGAPI.EgTagRead(tagname, ref value, false) == 0)
                {
                    plc_cycle = Convert.ToUInt32(value);
                    if (plc_cycle < 100 || plc_cycle > 65535) // out of range
                    {
                        plc_cycle = PlcCycleMsDefault;
                        EGAPI.EgTagWrite(tagname, plc_cycle);
                    }
                    ServiceMC_PLC_Cycle.Add(plc_cycle);
                }
                else
                {
                    // 初期設定
                    plc_cycle = PlcCycleMsDefault;
                    ServiceMC_PLC_Cycle.Add(plc_cycle);

                    EGAPI.EgTagCreate(tagname, (ushort)TagType.DINT, (ushort)DataCodeType.int32, "", string.Format("PLC#{0} reflesh Cycletime in ms", i));
                    EGAPI.EgTagWrite(tagname, plc_cycle);
                }

                // PLC#xx.McapiPort
                tagname = string.Format("SERVICE.{0}.PLC#{1}.Port", GetServiceName(), i);
                if (EGAPI.EgTagRead(tagname, ref value, false) == 0)
                {
                    plc_cycle = Convert.ToUInt32(value);
                    if (plc_cycle < 1 || plc_cycle > 65535) // out of range
                    {
                        plc_cycle = PlcPortDefault;
                        EGAPI.EgTagWrite(tagname, plc_cycle);
                    }
                    ServiceMC_PLC_Port.Add(plc_cycle);
                }
                else
                {
                    // 初期設定
                    plc_cycle = PlcPortDefault;
                    ServiceMC_PLC_Port.Add(plc_cycle);

                    EGAPI.EgTagCreate(tagname, (ushort)TagType.DINT, (ushort)DataCodeType.int32, "", string.Format("PLC#{0} reflesh Port", i));
                    EGAPI.EgTagWrite(tagname, plc_cycle);
                }

                // PLC#xx.Frame
                tagname = string.Format("SERVICE.{0}.PLC#{1}.Frame", GetServiceName(), i);
                if (EGAPI.EgTagRead(tagname, ref value, false) == 0)
                {
                    plc_cycle = Convert.ToUInt32(value);
                    if (plc_cycle < 3 || plc_cycle > 4) // out of range
                    {
                        plc_cycle = PlcFrameDefault;
                        EGAPI.EgTagWrite(tagname, plc_cycle);
                    }
                    ServiceMC_PLC_Frame.Add(plc_cycle);
                }
                else
                {
                    // 初期設定
                    plc_cycle = PlcFrameDefault;
                    ServiceMC_PLC_Frame.Add(plc_cycle);

                    EGAPI.EgTagCreate(tagname, (ushort)TagType.DINT, (ushort)DataCodeType.int32, "", string.Format("PLC#{0} reflesh Frame", i));
                    EGAPI.EgTagWrite(tagname, plc_cycle);
                }

                // PLC#xx.Timer
                tagname = string.Format("SERVICE.{0}.PLC#{1}.Timer", GetServiceName(), i);
                if (EGAPI.EgTagRead(tagname, ref value, false) == 0)
                {
                    plc_cycle = Convert.ToUInt32(value);
                    if (plc_cycle < 0 || plc_cycle > 65535) // out of range
                    {
                        plc_cycle = PlcTimerDefault;
                        EGAPI.EgTagWrite(tagname, plc_cycle);
                    }
                    ServiceMC_PLC_Timer.Add(plc_cycle);
                }
                else
                {
                    // 初期設定
                    plc_cycle = PlcTimerDefault;
                    ServiceMC_PLC_Timer.Add(plc_cycle);

                    EGAPI.EgTagCreate(tagname, (ushort)TagType.DINT, (ushort)DataCodeType.int32, "", string.Format("PLC#{0} reflesh Timer", i));
                    EGAPI.EgTagWrite(tagname, plc_cycle);
                }
            }

        }

        // サービスインジケータTag生成処理
        public int CreateIndicater()
        {
            // ORs the four create results, so the method returns nonzero if any create fails,
            // though combined codes cannot be told apart; for example, 1 | 2 gives 3. Startup does
            // not check this result.
            int ret = 0;
            // Int Status 2:Green 1:Yellow 0:Red
            ret |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Status", GetServiceName()), (ushort)TagType.BYTE, (ushort)DataCodeType.uint8, "", "service status");
            // Bool Error
            ret |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Error", GetServiceName()), (ushort)TagType.BOOL, (ushort)DataCodeType.uint8, "", "service last error");
            // Bool Run
            ret |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Run", GetServiceName()), (ushort)TagType.BOOL, (ushort)DataCodeType.uint8, "", "service runnning");
            // UInt32 Live
            ret |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Live", GetServiceName()), (ushort)TagType.DINT, (ushort)DataCodeType.int32, "", "service live counter");

            return ret;
        }

        // サービス前処理
        public int Startup()
        {
            // ライブラリ初期化
            EGAPI = new edge_API();
            // Order matters here. The service name is set before any tag name is built, both
            // listups run before the PLC count is taken, and the settings lists are filled before
            // the connect loop indexes them. Returns the EgInit result.
            edge_API.EDGECONFIG configuration = EGAPI.EDGE_CONFIG_DEFAULT;
            // From here on, MsgHandler receives the runtime's mode messages, including the one
            // that triggers Cleanup.
            configuration.mInstMessFunc = new edge_API.InstanceMessageHandler(MsgHandler);

            // Startup carries on even when initialization fails, so later tag calls can fail one
            // by one; the failure is returned at the end.
            int ret = EGAPI.EgInit(configuration);
            if (ret != 0)
            {
                edge_FW._PrintSysLog(GetServiceName(), "ERR", "Failed to initialize. Please check the environment.");
            }

            // EGCONFIG.exe で変更された場合、Serviceの実効時のファイル名(サービス名)を変数に変更する
            if (EGAPI.EGFW.ServiceRealName != null && EGAPI.EGFW.ServiceRealName.Length > 0)
            {
                ServiceRealName = EGAPI.EGFW.ServiceRealName;
            }

            // サービスインジケータTag生成処理
            CreateIndicater();

            // サービスオプション取得
            GetProperty();

            // 通信対象PLCリストアップ処理 INPUT
            TargetPlcInputListup();

            // 通信対象PLCリストアップ処理 OUTPUT
            TargetPlcOutputListup();

            // 各PLC Refresh Cycleの設定値取得
            byte numplc = System.Convert.ToByte(PLCs.Count);
            // numplc equals PLCs.Count, so GetPlcCycleProperty fills exactly one entry per
            // controller.
            GetPlcCycleProperty(numplc);

            // MC通信の初期化処理
            WinSock.Startup();

            // 各PLC 通信開始
            foreach (var m in PLCs)
            {
                // The settings lists are indexed by GetPlcNo(), so it must give a value from 0 to
                // PLCs.Count-1 that matches that controller's entries.
                int plcno = m.Value.GetPlcNo();
                UInt32 cycle_ms = ServiceMC_PLC_Cycle[plcno];

                // PlcProperty反映
                m.Value.port = (UInt16)ServiceMC_PLC_Port[plcno];
                // The UInt16 casts keep their values because GetPlcCycleProperty limits port,
                // frame and timer to 65535 or less.
                m.Value.frame = (UInt16)ServiceMC_PLC_Frame[plcno];
                m.Value.timer = (UInt16)ServiceMC_PLC_Timer[plcno];
                m.Value.MC.SetConnectInfo(m.Value.Ip, m.Value.port, 3000, 3000);  //接続先情報と時間

                // PLCネットワークの接続
                m.Value.Connect();

                // edgeとの双方向データ同期の初期化
                m.Value.RefleshInit(cycle_ms);

                // 双方向データ同期の開始
                m.Value.RefleshStart();
            }

            // Livecounterの起動
            ServiceIndLiveTimer = new System.Timers.Timer(1000);
            // Elapsed runs on a thread-pool thread, so the handler can run at the same time as
            // MsgHandler or Cleanup; the lock on the timer orders the stop flag against the
            // restart.
            ServiceIndLiveTimer.Elapsed += OnTimedLiveIndicaterEvent;
            ServiceIndLiveTimer.Start();

            return ret;
        }

        /// <summary>
        /// The timer is stopped while the handler runs and restarted in finally, so handler runs
        /// never overlap and the timer keeps ticking after an exception, until Cleanup stops it.
        /// </summary>
        private void OnTimedLiveIndicaterEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ((System.Timers.Timer)source).Stop();

                //liveカウントアップ
                ServiceIndLive += 1;

                int err_count = 0;
                // Starts at green. Any controller that is not green sets the error flag, and the
                // lowest status of them is the service status.
                byte status = 2; // PLCステータスの最小値を得る
                // Example: statuses 2, 1 and 0 give err_count 2, status 0 and Error true. With no
                // controllers, the status stays 2 and Error is false.
                foreach (var m in PLCs)
                {
                    if (m.Value.Status != 2)
                    {
                        err_count++;
                        status = Math.Min(status, m.Value.Status);
                    }
                }

                ServiceIndError = (err_count > 0);
                ServiceIndStatus = status;
            }
            finally
            {
                // source is the same timer object that Cleanup locks, so Cleanup's flag set and
                // Stop cannot fall between this check and Start.
                lock (source)
                {
                    if (!ServiceIndLiveStopped)
                        ((System.Timers.Timer)source).Start();
                }
            }
        }

        // サービス後処理
        public int Cleanup()
        {
            // Each controller's refresh is stopped before that controller is disconnected.
            // WinSock.Cleanup and EgFinalize run only after every controller is disconnected and
            // the live timer is stopped; then the process's main window is asked to close. Always
            // returns 0.
            foreach (var m in PLCs)
            {
                // 双方向データ同期の停止
                m.Value.RefleshStop();

                // 通信の切断
                m.Value.Disconnect();
            }

            // This lock pairs with the handler's lock(source): once the flag is set here, a tick
            // that is already running does not restart the timer.
            lock (ServiceIndLiveTimer)
            {
                ServiceIndLiveStopped = true;
                ServiceIndLiveTimer.Stop();
            }

            // MC通信の後処理
            WinSock.Cleanup();

            EGAPI.EgFinalize();

            Process.GetCurrentProcess().CloseMainWindow();

            return 0;
        }

        ///------
        /// メッセージハンドラ
        /// <param name="senderName">Sender name</param>
        /// <param name="messNo">Message number</param>
        /// <param name="paramArray">Arguments</param>
        /// <returns>Returned integer</returns>

        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            // Returns 0 for the three mode messages it handles, and -1 for any other number or
            // when handling throws. A thrown exception, for example from Cleanup, is logged with
            // this method's name.
            try
            {
                switch (messNo)
                {
                    // Service of EGEXCE has been changed to normal mode from maintenance mode.
                    // EgMC実行モード
                    case 102:
                        ServiceIndRun = true;
                        break;

                    // EGEXACT has been changed to maintenance mode from normal mode.
                    // EgMC停止モード
                    case 101:
                        ServiceIndRun = false;
                        Cleanup();
                        break;

                    // Service of EGEXCE has been changed to standby from normal mode.
                    // EgMC待機モード
                    case 103:
                        ServiceIndRun = false;
                        break;

                    default:
                        return -1;
                }

                return 0;
            }
            catch (Exception ex)
            {
                edge_FW._PrintSysLog(GetServiceName(), "ERR", "FATAL ERROR : {0}", System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "d" or "ZR " fall to the default. The listup
        /// methods treat a result of 0 as an unknown device.
        /// </summary>
        private byte ChkDevType(string stMemType)
        {
            switch (stMemType)
            {
                case "SM":
                    return (byte)EDGE_MC_DEVTYPE.SM;

                case "SD":
                    return (byte)EDGE_MC_DEVTYPE.SD;

                // I/Oデバイス
                case "X":
                    return (byte)EDGE_MC_DEVTYPE.X;

                case "Y":
                    return (byte)EDGE_MC_DEVTYPE.Y;

                // 内部リレー,ラッチリレー,アナンシエーターリレー,エッジリレー,ファイルレジスタ,標準デバイスレジスタ,リンクリレー,データレジスタ,リンクレジスタ
                // インデックスレジスタ,ファイルレジスタ(ファイル切り換え)
                case "M":
                    return (byte)EDGE_MC_DEVTYPE.M;

                case "L":
                    return (byte)EDGE_MC_DEVTYPE.L;

                case "F":
                    return (byte)EDGE_MC_DEVTYPE.F;

                case "V":
                    return (byte)EDGE_MC_DEVTYPE.V;

                case "B":
                    return (byte)EDGE_MC_DEVTYPE.B;

                case "D":
                    return (byte)EDGE_MC_DEVTYPE.D;

                case "W":
                    return (byte)EDGE_MC_DEVTYPE.W;

                case "TS":
                    return (byte)EDGE_MC_DEVTYPE.TS;

                case "TC":
                    return (byte)EDGE_MC_DEVTYPE.TC;

                case "TN":
                    return (byte)EDGE_MC_DEVTYPE.TN;

                case "STS":
                    return (byte)EDGE_MC_DEVTYPE.STS;

                case "STC":
                    return (byte)EDGE_MC_DEVTYPE.STC;

                case "STN":
                    return (byte)EDGE_MC_DEVTYPE.STN;

                case "CS":
                    return (byte)EDGE_MC_DEVTYPE.CS;

                case "CC":
                    return (byte)EDGE_MC_DEVTYPE.CC;

                case "CN":
                    return (byte)EDGE_MC_DEVTYPE.CN;

                case "SB":
                    return (byte)EDGE_MC_DEVTYPE.SB;

                case "SW":
                    return (byte)EDGE_MC_DEVTYPE.SW;

                case "S":
                    return (byte)EDGE_MC_DEVTYPE.S;

                case "DX":
                    return (byte)EDGE_MC_DEVTYPE.DX;

                case "DY":
                    return (byte)EDGE_MC_DEVTYPE.DY;

                case "Z":
                    return (byte)EDGE_MC_DEVTYPE.Z;

                case "R":
                    return (byte)EDGE_MC_DEVTYPE.R;

                case "ZR":
                    return (byte)EDGE_MC_DEVTYPE.ZR;

                default:
                    return (byte)EDGE_MC_DEVTYPE.NULL;
            }
        }
    }
}
