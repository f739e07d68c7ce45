/*
 * Bridges edge tags and PLCs reached over FINS/TCP. Startup initializes the edge API, creates and
 * reads the service's own SERVICE.<name>.* tags, and turns each IN and OUT tag reference address
 * into a PLC object keyed by IP. It then reads a cycle time for each PLC, connects it and starts
 * its refresh timer. Each PLC's timer calls back into PlcInput, which reads all of that PLC's
 * input devices in one call into tags, and PlcOutput, which writes only the output tags whose
 * value changed. A one-second timer mirrors the PLC states into the Live, Error and Status tags,
 * and MsgHandler switches Run on and off and reaches Cleanup to shut down.
 */
namespace EgFINS
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Timers;
    using RTedge;
    using WinSock = EgMC.WinSock;

    public class EdgeService
    {
        /// <summary>
        /// Used as the name in tags and log entries while ServiceRealName is empty, so before
        /// Startup copies the name from the edge framework.
        /// </summary>
        public string DefServiceName = "EgFINS";

	/// <summary>
	/// Keyed by the IP part of a tag address, so all tags for one IP share one PLC object and that
	/// PLC keeps the DNA, DA1 and DA2 of the first tag that created it; later tags for the same IP
	/// but with other node numbers are linked to it without changing them.
	/// </summary>
	public Dictionary<string, PLC> PLCs = new Dictionary<string, PLC>();

        public string ServiceRealName = "";

        /// <summary>
        /// GetProperty overwrites this from the SERVICE.&lt;name&gt;.Port tag, or creates that tag
        /// with this value when it cannot be read.
        /// </summary>
        public ushort ServiceFINS_PortNo = 9600; //FINS port number

        public const byte MAX_PLC = 8;

        /// <summary>
        /// These three source address bytes start at 0, are loaded or published by GetProperty, and
        /// are passed to TcpConnect on every PLC connect.
        /// </summary>
        public byte ServiceFINS_SNA; // LocalNet Number

        public byte ServiceFINS_SA1; // LocalNode Number

        public byte ServiceFINS_SA2; // Local EdgeFins Unit Number

        /// <summary>
        /// GetPlcCycleProperty fills this with one entry per PLC, indexed by the number GetPlcNo
        /// returns, each between 100 and 65535 ms.
        /// </summary>
        public List<uint> ServiceFINS_PLC_Cycle = new List<uint>();

        public const uint PlcCycleMsDefault = 1000; //PLC動作周期default:1000ms

        /// <summary>
        /// Created in Startup, so every tag read, write or create in this class needs Startup to
        /// have run first.
        /// </summary>
        public edge_API EGAPI;

        /// <summary>
        /// Ticks every second; ServiceIndLiveStopped is set by Cleanup under a lock on this timer
        /// and keeps the handler from restarting it.
        /// </summary>
        private Timer ServiceIndLiveTimer;
        private bool ServiceIndLiveStopped = false;

        /// <summary>
        /// Each backing field below is mirrored to a SERVICE.&lt;name&gt;.* tag by its property
        /// setter.
        /// </summary>
        private bool _ServiceIndRun = false;
        private byte _ServiceIndStatus = 0;
        private bool _ServiceIndError = false;
        private uint _ServiceIndLive = 0;

        /// <summary>
        /// Walks the shared IN list from its end, so RemoveAt(i) on an unreadable tag does not
        /// shift tags that are still to be visited. An address must look like IP/DNA:DA1:DA2/CMD;
        /// for example, for some IPv4 address A, the text A/0:10:0/D100 gives PLC key A, DNA 0, DA1
        /// 10, DA2 0 and command D100. Invalid addresses are logged and skipped but stay in the
        /// list. Always returns 0.
        /// </summary>
        private int TargetPlcInputListup()
        {
            int i;

            for (i = EGAPI.EGFW.tagRef_IN_List.Count - 1; i >= 0; i--)
            {
                EgHgTagRef inTag = EGAPI.EGFW.tagRef_IN_List[i];
                object rval = null;

                //Cut LinkAddress for Target PLC
                string addr = "";
                int dna = 0;
                int da1 = 0;
                int da2 = 0;
                string cmd = "";
                try
                {
                    // A tag whose value cannot be read is removed from the shared IN list itself,
                    // not just left out of this PLC.
                    if (EGAPI.EgTagRead(inTag.Name, ref rval, false) != 0)
                    {
                        edge_FW._PrintSysLog(GetServiceName(), "WARN", String.Format("TagRefs_IN Name='{0}' is not exist, Ignored", inTag.Name));
                        EGAPI.EGFW.tagRef_IN_List.RemoveAt(i);
                        continue;
                    }

                    // If the text does not match, every group value is empty and int.Parse throws,
                    // so the catch below logs the address as incompatible. Each IP octet must be 0
                    // to 255 without leading zeros, and CMD takes everything after the third
                    // field's slash, possibly empty.
                    Match m = Regex.Match(inTag.Address, @"^(?<IP>(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5]))/(?<DNA>\d+):(?<DA1>\d+):(?<DA2>\d+)/(?<CMD>.*)$");
                    addr = m.Groups["IP"].Value;
                    dna = int.Parse(m.Groups["DNA"].Value);
                    da1 = int.Parse(m.Groups["DA1"].Value);
                    da2 = int.Parse(m.Groups["DA2"].Value);
                    cmd = m.Groups["CMD"].Value;
                    // Numbers out of range throw into the same catch, as does int.Parse on a digit
                    // string too large for an int; DA2 may be 0 to 16.
                    if ((dna < 0) || (dna > 127)) throw new Exception();
                    if ((da1 < 0) || (da1 > 255)) throw new Exception();
                    if ((da2 < 0) || (da2 > 16)) throw new Exception();
                    // Only the first valid tag for an IP creates the PLC; its refresh timer is
                    // built later in Startup, using the cycle read for it.
                    if (!PLCs.ContainsKey(addr))
                    {
                        //addr is not a member of the list
                        PLC plcObj = new PLC(this, PlcCycleMsDefault);
                        plcObj.fins = new FinsConnecton();
                        plcObj.Ip = addr;
                        plcObj.DNA = (byte)dna;
                        plcObj.DA1 = (byte)da1;
                        plcObj.DA2 = (byte)da2;
                        plcObj.tagRefIn = new List<TagPair>();
                        plcObj.tagRefOut = new List<TagPair>();
                        plcObj.tagAllOutput = new List<TagOutput>();
                        plcObj.tagOrderOutput = new List<TagOutput>();
                        PLCs.Add(addr, plcObj);
                        // PLCs.Count - 1 is the insertion index, which is not the number GetPlcNo
                        // returns for the same PLC. The linkage log lines name the PLC of the tag by
                        // its insertion index too.
                        edge_FW._PrintSysLog(GetServiceName(), "OPE", String.Format("PLC#{0} Defined IP={1} PORT={2} DNA={3} DA1={4} DA2={5}",
                                PLCs.Count - 1, plcObj.Ip, ServiceFINS_PortNo, plcObj.DNA, plcObj.DA1, plcObj.DA2));
                    }
                }
                catch 
                {
                    edge_FW._PrintSysLog(GetServiceName(), "WARN",
                            String.Format("Incompatible address format '{0}', Ignored.", inTag.Address));
                    continue;
                }

                //Link EdgeTag and Target PLC
                try
                {
                    // The command text is what PlcInput later sends as the device address of this
                    // tag.
                    TagPair tp = new TagPair();
                    tp.cmd = cmd;
                    tp.EdgeTag = inTag;
                    PLCs[addr].tagRefIn.Add(tp);
                }
                catch
                {
                    edge_FW._PrintSysLog(GetServiceName(), "WARN",
                            String.Format("PLC#{0} Input tag linkage failed {1} << {2}", new List<string>(PLCs.Keys).IndexOf(addr), inTag.Name, cmd));
                    continue;
                }

                edge_FW._PrintSysLog(GetServiceName(), "OPE",
                        String.Format("PLC#{0} Input tag linkaged {1} << {2}", new List<string>(PLCs.Keys).IndexOf(addr), inTag.Name, cmd));
            }
            return 0;
        }

        /// <summary>
        /// Called from the PLC's refresh event. It reads every input tag of the PLC with one
        /// ReadMultiple call and writes each result into its edge tag. It returns 0 when there is
        /// nothing to read. A failed read stores the code in LastError and returns -1, and the
        /// refresh event then marks the PLC as disconnected. Otherwise it returns 0, even if single
        /// tag writes fail, since their results are not checked.
        /// </summary>
        public int PlcInput(PLC targetplc)
        {
            int iRet;
            FinsConnecton fins = targetplc.fins;
            int MaxItems = targetplc.tagRefIn.Count;

            if (MaxItems == 0)
            {
                return 0;
            }

            // Element ii of dataset belongs to the ii-th entry of tagRefIn; both loops walk the
            // list in the same order, so the list must not change between them.
            FinsConnecton.fins_multidata_tp[] dataset = new FinsConnecton.fins_multidata_tp[MaxItems];
            //Prepare List of commands to multiple data read
            int ii=0;
            foreach (TagPair tpp in targetplc.tagRefIn)
            {
                dataset[ii].address = tpp.cmd;
                // Maps the edge tag type code to the read type code sent in the request; tags with
                // any other type code get no type set here, and the second loop writes nothing for
                // them.
                switch (tpp.EdgeTag.Type)
                {
                    case 1: //bool
                        dataset[ii].type = 17;
                        break;
                    case 2: //sbyte
                        dataset[ii].type = 1;
                        break;
                    case 3: //byte
                        dataset[ii].type = 3;
                        break;
                    case 4: //short
                        dataset[ii].type = 1;
                        break;
                    case 5: //ushort
                        dataset[ii].type = 3;
                        break;
                    case 6: //int32
                        dataset[ii].type = 2;
                        break;
                    case 7: //uint32
                        dataset[ii].type = 4;
                        break;
                    case 10: //float
                        dataset[ii].type = 15;
                        break;
                    case 11: //double
                        dataset[ii].type = 16;
                        break;
                }
                ii++;
            }
            //Request multiple devices
            iRet = fins.ReadMultiple(ref dataset, MaxItems);
            // On success LastError keeps its previous code, so it shows the latest failure rather
            // than the latest result.
            targetplc.LastError = (iRet == 0) ? targetplc.LastError : (ushort)iRet;
            if (iRet != 0)
            {
                return -1;
            }
            //Update FinsTag from Ret_DATA
            ii = 0;
            foreach (TagPair tpp in targetplc.tagRefIn)
            {
                object WriteVal = null;
                // Each case takes the bytes of the returned value from offset 0 and reads them as
                // the tag's type in host byte order; a bool is true when the first byte is
                // nonzero.
                switch (tpp.EdgeTag.Type)
                {
                    case 1: //bool
                        byte[] src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = src[0] != 0;
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 2: //sbyte
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = (sbyte)src[0];
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 3: //byte
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = src[0];
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 4: //short
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = BitConverter.ToInt16(src, 0);
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 5: //ushort
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = BitConverter.ToUInt16(src, 0);
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 6: //int32
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = BitConverter.ToInt32(src, 0);
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 7: //uint32
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = BitConverter.ToUInt32(src, 0);
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 10: //float
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = BitConverter.ToSingle(src, 0);
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                    case 11: //double
                        src = BitConverter.GetBytes(dataset[ii].value);
                        WriteVal = BitConverter.ToDouble(src, 0);
                        iRet = EGAPI.EgTagWrite(tpp.EdgeTag.Name, WriteVal);
                        break;
                }
                ii++;
            }
            return 0;
        }

        /// <summary>
        /// Parses the addresses and creates PLCs exactly as TargetPlcInputListup does, walking the
        /// OUT list from its end. Each linked tag becomes a TagOutput whose value starts as null,
        /// so PlcOutput writes its current value on the first cycle. Always returns 0.
        /// </summary>
        private int TargetPlcOutputListup()
        {
            int i;

            for (i = EGAPI.EGFW.tagRef_OUT_List.Count - 1; i >= 0; i--)
            {
                EgHgTagRef outTag = EGAPI.EGFW.tagRef_OUT_List[i];
                object rval = null;

                //Cut LinkAddress for Target PLC
                string addr = "";
                int dna = 0;
                int da1 = 0;
                int da2 = 0;
                string cmd = "";
                try
                {
                    if (EGAPI.EgTagRead(outTag.Name, ref rval, false) != 0)
                    {
                        edge_FW._PrintSysLog(GetServiceName(), "WARN", String.Format("TagRefs_OUT Name='{0}' is not exist, Ignored", outTag.Name));
                        // Removed from the shared OUT list, in the same way as an unreadable IN
                        // tag.
                        EGAPI.EGFW.tagRef_OUT_List.RemoveAt(i);
                        continue;
                    }

                    Match m = Regex.Match(outTag.Address, @"^(?<IP>(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5]))/(?<DNA>\d+):(?<DA1>\d+):(?<DA2>\d+)/(?<CMD>.*)$");
                    addr = m.Groups["IP"].Value;
                    dna = int.Parse(m.Groups["DNA"].Value);
                    da1 = int.Parse(m.Groups["DA1"].Value);
                    da2 = int.Parse(m.Groups["DA2"].Value);
                    cmd = m.Groups["CMD"].Value;
                    if ((dna < 0) || (dna > 127)) throw new Exception();
                    if ((da1 < 0) || (da1 > 255)) throw new Exception();
                    if ((da2 < 0) || (da2 > 16)) throw new Exception();
                    if (!PLCs.ContainsKey(addr))
                    {
                        //addr is not a member of the list
                        PLC plcObj = new PLC(this, PlcCycleMsDefault);
                        plcObj.fins = new FinsConnecton();
                        plcObj.Ip = addr;
                        plcObj.DNA = (byte)dna;
                        plcObj.DA1 = (byte)da1;
                        plcObj.DA2 = (byte)da2;
                        plcObj.tagRefIn = new List<TagPair>();
                        plcObj.tagRefOut = new List<TagPair>();
                        plcObj.tagAllOutput = new List<TagOutput>();
                        plcObj.tagOrderOutput = new List<TagOutput>();
                        PLCs.Add(addr, plcObj);
                        edge_FW._PrintSysLog(GetServiceName(), "OPE", String.Format("PLC#{0} Defined IP={1} PORT={2} DNA={3} DA1={4} DA2={5}",
                                PLCs.Count - 1, plcObj.Ip, ServiceFINS_PortNo, plcObj.DNA, plcObj.DA1, plcObj.DA2));
                    }
                }
                catch
                {
                    edge_FW._PrintSysLog(GetServiceName(), "WARN",
                            String.Format("Incompatible address format '{0}', Ignored.", outTag.Address));
                    continue;
                }

                //Link EdgeTag and Target PLC
                try
                {
                    // The same object goes into both tagRefOut and tagAllOutput, so both lists see
                    // its value field.
                    TagOutput tp = new TagOutput();
                    tp.cmd = cmd;
                    tp.EdgeTag = outTag;
                    PLCs[addr].tagRefOut.Add(tp);
                    PLCs[addr].tagAllOutput.Add(tp);
                }
                catch
                {
                    edge_FW._PrintSysLog(GetServiceName(), "WARN",
                        String.Format("PLC#{0} Output tag linkage failed {1} >> {2}", new List<string>(PLCs.Keys).IndexOf(addr), outTag.Name, cmd));
                    continue;
                }
                edge_FW._PrintSysLog(GetServiceName(), "OPE",
                    String.Format("PLC#{0} Output tag linkaged {1} >> {2}", new List<string>(PLCs.Keys).IndexOf(addr), outTag.Name, cmd));
            }
            return 0;
        }

        /// <summary>
        /// Writes only the output tags whose edge value changed since the last queued write, with
        /// one FINS write per tag. For example, a tag last queued as 5 that still reads 5 is
        /// skipped, while one that now reads 6 is queued and stores 6. A tag that cannot be read is
        /// skipped this cycle and keeps its stored value. Always returns 0: a failed write shows
        /// only in LastError and in a cleared value.
        /// </summary>
        public int PlcOutput(PLC targetplc)
        {
            int rc = 0;
            FinsConnecton fins = targetplc.fins;

            //Collect after-value of all output tags
            if (targetplc.tagAllOutput.Count == 0) return 0;
            // tagOrderOutput is rebuilt on every cycle, so a tag is written once for each change,
            // and again on the next cycle after a failed write.
            targetplc.tagOrderOutput.Clear();
            foreach (TagOutput tp in targetplc.tagAllOutput)
            {
                string tagname = tp.EdgeTag.Name;

                object curVal=0;
                rc = EGAPI.EgTagRead(tagname, ref curVal, false);
                if (rc == 0)
                {
                    // Null means the tag was never queued, was reset by ForceOutput after a
                    // connect, or was cleared after a failed write; such a tag is queued whatever
                    // its value.
                    if (tp.value == null)
                    {
                        tp.value = curVal;
                        targetplc.tagOrderOutput.Add(tp);
                        continue;
                    }
                    // Equals on the boxed values compares the type as well as the value, so an int
                    // 5 and a long 5 count as a change.
                    if (!curVal.Equals(tp.value))
                    {
                        // tp.value is updated before the write. If the write fails, it is cleared
                        // below, so the value is written again on the next cycle.
                        tp.value = curVal;
                        targetplc.tagOrderOutput.Add(tp);
                        continue;
                    }
                }
            }

            //Write multiple device
            foreach (TagOutput tp in targetplc.tagOrderOutput)
            {
                ushort type = tp.EdgeTag.Type;

                // A bool is sent as one bit, sbyte and short as signed 16-bit words, byte and
                // ushort as unsigned 16-bit words, int32 and uint32 as 32-bit values; the casts
                // and unboxing below need the stored value to fit the tag's type.
                switch (type) //tagtype
                {
                    case 1: //bool
                        byte[] src =new byte[1];
                        // Convert.ToByte turns a stored bool into 1 or 0.
                        src[0]=Convert.ToByte(tp.value);
                        rc = fins.WriteBit(tp.cmd, ref src, 1);
                        break;
                    case 2: //sbyte
						short[] dest0 = new short[1];
                        dest0[0]=Convert.ToInt16(tp.value);
						rc = fins.WriteInt16(tp.cmd, ref dest0, 1);
						break;
					case 3: //byte
                        ushort[] dest3 = new ushort[1];
                        dest3[0]=Convert.ToUInt16(tp.value);
						rc = fins.WriteUInt16(tp.cmd, ref dest3, 1);
						break;
					case 4: //short
                        short[] dest4 = new short[1];
                        dest4[0]=Convert.ToInt16(tp.value);
                        rc = fins.WriteInt16(tp.cmd, ref dest4, 1);
						break;
					case 5: //ushort
                        ushort[] dest5 = new ushort[1];
                        dest5[0]=Convert.ToUInt16(tp.value);
                        rc = fins.WriteUInt16(tp.cmd, ref dest5, 1);
						break;
                    case 6: //int32
                        int[] dest6 = new int[1];
                        dest6[0]=Convert.ToInt32(tp.value);
                        rc = fins.WriteInt32(tp.cmd, ref dest6, 1);
						break;
					case 7: //uint32
                        uint[] dest7 = new uint[1];
                        dest7[0]=Convert.ToUInt32(tp.value);
						rc = fins.WriteUInt32(tp.cmd, ref dest7, 1);
						break;
					case 10: //float
                        uint[] dest10 = new uint[1];
                        // The float's four bytes are copied unchanged into one uint, so the PLC
                        // receives its bit pattern; 1.0f, for example, goes out as 0x3F800000.
                        Buffer.BlockCopy(BitConverter.GetBytes((Single)tp.value), 0, dest10, 0, 4);
                        rc = fins.WriteUInt32(tp.cmd, ref dest10, 1);
						break;
					case 11: //double
                        uint[] dest11 = new uint[2];
                        byte[] conv_bytes=BitConverter.GetBytes((Double)tp.value);
                        // Buffer.BlockCopy counts in bytes: bytes 4 to 7 of the double go into the
                        // second uint and bytes 0 to 3 into the first, so the two words follow the
                        // double's host byte order.
                        Buffer.BlockCopy(conv_bytes, 4, dest11, 4, 4);
                        Buffer.BlockCopy(conv_bytes, 0, dest11, 0, 4);
						rc = fins.WriteUInt32(tp.cmd, ref dest11, 2);
						break;
				}
                // As in PlcInput, a successful write leaves the previous error code in place.
                targetplc.LastError=(rc==0) ? targetplc.LastError : (ushort)rc;
                if (rc != 0)
                {
                    tp.value = null;
                }
            }

            return 0;
        }

        /**********************************
         * SVC用プロパティ操作関数
         */
        public bool ServiceIndRun
        {
            get
            {
                return _ServiceIndRun;
            }
            // Every set writes the SERVICE.<name>.Run tag, even when the value does not change;
            // each PLC's refresh event reads this flag to decide whether to exchange data.
            set
            {
				_ServiceIndRun = value;
				string tagname = String.Format("SERVICE.{0}.Run", GetServiceName());
				EGAPI.EgTagWrite(tagname, value);
            }
        }
        /// <summary>
        /// Status, Error and Live write their tags on every assignment in the same way, and only
        /// the live timer handler assigns them.
        /// </summary>
        private byte ServiceIndStatus
        {
            get
            {
                return _ServiceIndStatus;
            }
            set
            {
				_ServiceIndStatus = value;
				string tagname = String.Format("SERVICE.{0}.Status", GetServiceName());
				EGAPI.EgTagWrite(tagname, value);
            }
        }
        private bool ServiceIndError
        {
            get
            {
                return _ServiceIndError;
            }
            set
            {
				_ServiceIndError = value;
				string tagname = String.Format("SERVICE.{0}.Error", GetServiceName());
				EGAPI.EgTagWrite(tagname, value);
            }
        }
        private uint ServiceIndLive
        {
            get
            {
                return _ServiceIndLive;
            }
            set
            {
				_ServiceIndLive = value;
				string tagname = String.Format("SERVICE.{0}.Live", GetServiceName());
				EGAPI.EgTagWrite(tagname, value);
            }
        }

        /// <summary>
        /// Returns the name the edge framework reported at Startup when it is not empty, otherwise
        /// DefServiceName; every SERVICE.&lt;name&gt;.* tag name and log source is built from it.
        /// </summary>
        public string GetServiceName()
        {
            if (ServiceRealName.Length > 0)
            {
                return ServiceRealName;
            }
            return DefServiceName;
        }

        /**********************************
         * 計器用のSYSTEM定義されているタグ
         * を取得する
         */
        public int GetProperty()
        {

            // For each of Port, SNA, SA1 and SA2: if the SERVICE.<name>.<item> tag can be read,
            // its value replaces the field; otherwise the tag is created and seeded with the
            // field's current value, which on a first run is 9600 for the port and 0 for the three
            // bytes. A stored value outside the field's range makes Convert throw out of this
            // method. Otherwise returns 0.
            Object getval = 0;

            //ServiceFINS_PortNo
            string EdgeFins_PortTag = String.Format("SERVICE.{0}.Port", GetServiceName());
            if (EGAPI.EgTagRead(EdgeFins_PortTag, ref getval, false) == 0)
            {
                ServiceFINS_PortNo = Convert.ToUInt16(getval);
            }
            else
            {
                // Type code 5 with size 2 is the ushort code that PlcInput also uses; the byte
                // items below use code 3 with size 1.
                EGAPI.EgTagCreate(EdgeFins_PortTag, 5, 2, "", "FINS port number");
                EGAPI.EgTagWrite(EdgeFins_PortTag, ServiceFINS_PortNo);
            }

            //ServiceFINS_SNA
            string EdgeFins_SNATag = String.Format("SERVICE.{0}.SNA", GetServiceName());
            if (EGAPI.EgTagRead(EdgeFins_SNATag, ref getval, false) == 0)
            {
                ServiceFINS_SNA = Convert.ToByte(getval);
            }
            else
            {
                EGAPI.EgTagCreate(EdgeFins_SNATag, 3, 1, "", "FINS Source net");
                EGAPI.EgTagWrite(EdgeFins_SNATag, ServiceFINS_SNA);
            }

            //ServiceFINS_SA1
            string EdgeFins_SA1Tag = String.Format("SERVICE.{0}.SA1", GetServiceName());
            if (EGAPI.EgTagRead(EdgeFins_SA1Tag, ref getval, false) == 0)
            {
                ServiceFINS_SA1 = Convert.ToByte(getval);
            }
            else
            {
                EGAPI.EgTagCreate(EdgeFins_SA1Tag, 3, 1, "", "FINS Source Node");
                EGAPI.EgTagWrite(EdgeFins_SA1Tag, ServiceFINS_SA1);
            }

            //ServiceFINS_SA2
            string EdgeFins_SA2Tag = String.Format("SERVICE.{0}.SA2", GetServiceName());
            if (EGAPI.EgTagRead(EdgeFins_SA2Tag, ref getval, false) == 0)
            {
                ServiceFINS_SA2 = Convert.ToByte(getval);
            }
            else
            {
                EGAPI.EgTagCreate(EdgeFins_SA2Tag, 3, 1, "", "FINS Source Unit");
                EGAPI.EgTagWrite(EdgeFins_SA2Tag, ServiceFINS_SA2);
            }

            return 0;
        }

		/// <summary>
		/// Appends one cycle for each PLC number from 0 to numplc-1, so ServiceFINS_PLC_Cycle[n]
		/// belongs to the tag SERVICE.&lt;name&gt;.PLC#n.Cycle; the indexing holds only if the list
		/// starts empty, as it does for Startup's single call.
		/// </summary>
		private void GetPlcCycleProperty(byte numplc){
			int pn;
			object getval = 0;
			for(pn=0;pn<numplc;pn++){
				string tagname = String.Format("SERVICE.{0}.PLC#{1}.Cycle", GetServiceName(), pn);
				if (EGAPI.EgTagRead(tagname, ref getval, false) == 0)
				{
					uint cycle = Convert.ToUInt32(getval);
					// A stored value outside 100 to 65535 ms, for example 50, is replaced by 1000
					// both in the list and in the tag.
					if((cycle<100) || (cycle>65535)){ //100ms to 65535ms
						cycle=PlcCycleMsDefault;
						EGAPI.EgTagWrite(tagname, cycle);
					}
					ServiceFINS_PLC_Cycle.Add(cycle);
				}
				else
				{
					// A missing tag is created as uint32 (code 7, size 4) and given the default of
					// 1000 ms.
					uint cycle=PlcCycleMsDefault;
					ServiceFINS_PLC_Cycle.Add(cycle);
					EGAPI.EgTagCreate(tagname, 7, 4, "", String.Format("PLC#{0} reflesh Cycletime in ms", pn));
					EGAPI.EgTagWrite(tagname, cycle);
				}
			}
		}
        /********************************
         * Indicater用EdgeTagの作成
         */
        public int CreateIndicater()
		{
			// OR-ing the four results gives 0 only when every creation returns 0.
			int rc = 0;
			string tagname;
			//Status
			tagname="SERVICE." + GetServiceName() + ".Status";
			rc |= EGAPI.EgTagCreate(tagname, 3, 1, "", "service status");
			// Error Indicater
			tagname = "SERVICE." + GetServiceName() + ".Error";
			rc |= EGAPI.EgTagCreate(tagname, 1, 1, "", "service last error");
			//Run Indicater
			tagname = "SERVICE." + GetServiceName() + ".Run";
			rc |= EGAPI.EgTagCreate(tagname, 1, 1, "", "service runnning");
			//Live Indicater
			tagname = "SERVICE." + GetServiceName() + ".Live";
			rc |= EGAPI.EgTagCreate(tagname, 7, 4, "", "service live counter");

            return rc;
        }

        /**********************************
         * 計器起動時の初期化
         */
        public int Startup()
        {
            //EGLIBへの接続
            EGAPI = new edge_API();
            // The order of the steps below matters. EgInit comes first, since every tag call goes
            // through EGAPI. ServiceRealName must be set before any tag name is built. GetProperty
            // must run before any connection uses the port and source address. Both list-ups must
            // finish before the PLC count fixes how many cycle tags exist. WinSock.Startup must
            // come before the first Connect.
            edge_API.EDGECONFIG config = EGAPI.EDGE_CONFIG_DEFAULT;
            // Instance messages from the edge framework go to MsgHandler, which is how Run gets
            // set and how Cleanup is reached.
            config.mInstMessFunc = new edge_API.InstanceMessageHandler(MsgHandler);
            // An init failure is logged, and returned when Startup has gone on to its end.
            int rc = EGAPI.EgInit(config);
            if (rc != 0)
            {
                // systemlog書き込み
                RTedge.edge_FW._PrintSysLog(GetServiceName(),
                        "ERR", "Failed to initialize. Please check the environment.");
            }
            ServiceRealName = EGAPI.EGFW.ServiceRealName;

            //計器用のReadWriteタグの作成
            CreateIndicater();

            //計器用の入力データポイントを掃き出す
            GetProperty();

            RTedge.edge_FW._PrintSysLog(GetServiceName(), "OPE",
                String.Format("Source IP={0} PORT={1} SNA={2} SA1={3} SA2={4}",
                "0.0.0.0", ServiceFINS_PortNo, ServiceFINS_SNA, ServiceFINS_SA1, ServiceFINS_SA2));

            TargetPlcInputListup();
            TargetPlcOutputListup();
			// Convert.ToByte throws if more than 255 PLCs were defined.
			byte NumPlc=Convert.ToByte(PLCs.Count);

			GetPlcCycleProperty(NumPlc);
		
            WinSock.Startup();

            foreach (KeyValuePair<string, PLC> entry in PLCs)
            {
                // Each Connect runs synchronously in turn; a failure is logged by Connect and
                // retried by that PLC's refresh event, so the loop carries on.
                entry.Value.Connect();
				// The cycle is looked up by GetPlcNo, the same number used in the PLC#n.Cycle tag
				// names; RefleshInit must run before RefleshStart, since RefleshStart locks the
				// timer that RefleshInit creates.
				int pn = entry.Value.GetPlcNo();
				uint cycle = ServiceFINS_PLC_Cycle[pn];
				entry.Value.RefleshInit(cycle);
                entry.Value.RefleshStart();
            }

            // The 1 s live timer bumps the Live counter, sets Error whenever any PLC is not in
            // status 2 (connected) and Status to the lowest PLC status.
            ServiceIndLiveTimer = new Timer(1000);
            ServiceIndLiveTimer.Elapsed += OnTimedLiveIndicaterEvent;
            ServiceIndLiveTimer.Start();

            return rc;
        }

        /// <summary>
        /// The timer is stopped on entry so that passes do not pile up, and it is restarted in
        /// finally, so an exception in the tag writes does not end the live updates.
        /// </summary>
        private void OnTimedLiveIndicaterEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                ((Timer)source).Stop();
                ServiceIndLive++;
                // With PLC statuses 2, 1 and 0, errors becomes 2 and Status becomes 0; with no
                // PLCs, Error is false and Status is 2.
                int errors = 0;
                byte status = 2;
                foreach (KeyValuePair<string, PLC> kp in PLCs)
                {
                    if (kp.Value.Status != 2)
                    {
                        errors++;
                        status = Math.Min(status, kp.Value.Status);
                    }
                }
                ServiceIndError = (errors > 0);
                ServiceIndStatus = status;
            }
            finally
            {
                // Cleanup stops the timer for good, also while this handler runs.
                lock (source)
                {
                    // The lock is on the same timer object that Cleanup locks, so this check and
                    // the Start cannot interleave with Cleanup setting the flag and stopping the
                    // timer.
                    if (!ServiceIndLiveStopped)
                    {
                        ((Timer)source).Start();
                    }
                }
            }
        }

        /**********************
         * 計器処理を終了する
         */
        public int Cleanup()
        {
            // Each PLC's refresh is stopped before it is disconnected, so its timer is not
            // restarted afterwards. EgFinalize runs last, because Disconnect still writes the
            // status tags through EGAPI, and WinSock.Cleanup comes only after every socket is
            // closed.
            foreach (KeyValuePair<string, PLC> kp in PLCs)
            {
                kp.Value.RefleshStop();
                kp.Value.Disconnect();
            }
            lock (ServiceIndLiveTimer)
            {
                ServiceIndLiveStopped = true;
                ServiceIndLiveTimer.Stop();
            }
            WinSock.Cleanup();

            EGAPI.EgFinalize();
            // Asks the process's main window to close, which lets Application.Run in Main return.
            System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
            return 0;
        }

        /// <summary>
        /// Returns 0 for message numbers 101 to 104, and -1 for any other number or when handling
        /// throws. 102 sets Run. 103 clears Run, so the refresh cycles keep connecting but skip
        /// data exchange. 101 clears Run and shuts the service down through Cleanup. 104 is
        /// accepted with no action.
        /// </summary>
        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            try
            {
                switch (messNo)
                {
                    case 102:
                        {
                            //スタートアップコマンド受信
                            ServiceIndRun = true;
                        }
                        break;
                    case 101:
                        {
                            //終了コマンドの受信
                            ServiceIndRun = false;
                            // Run is cleared before Cleanup, so a refresh pass that is still
                            // running skips its data exchange.
                            Cleanup();
                        }
                        break;
                    case 103:
                        {
                            //デジスパチコマンドの受信
                            ServiceIndRun = false;
                        }
                        break;
                    case 104:
                        break;
                    default:
                        {
                            return -1;
                        }
                } // switch (messNo)

                return 0; //MsgHandler
            }
            catch (Exception e)
            {
                edge_FW._PrintSysLog(GetServiceName(), "ERR",
                        "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

    } //class EdgeService
}
