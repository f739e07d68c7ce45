/*
 * Holds one target PLC's FINS connection, its input and output tag lists, and a refresh timer
 * whose handler connects when needed and calls back into the owning EdgeService for input and
 * output. The connection state is published as SERVICE.<name>.PLC#n.Status (0 down, 1 connecting,
 * 2 connected) and failures as PLC#n.LastError, where n comes from GetPlcNo. RefleshInit must be
 * called before RefleshStart or RefleshStop, and each connect clears the stored output values so
 * every output is rewritten on the next cycle.
 */
namespace EgFINS
{
    using System;
    using System.Collections.Generic;
    using System.Timers;
    using RTedge;

    public class PLC
    {
        /// <summary>
        /// Public backing fields; assigning _Status or _LastError directly skips the tag write that
        /// the properties below perform.
        /// </summary>
        public byte _Status;

        public ushort _LastError;

		public string Ip;

		public byte DNA;

		public byte DA1;

		public byte DA2;

        public FinsConnecton fins;

        public List<TagPair> tagRefIn;             // List of IN EdgeTag

        public List<TagPair> tagRefOut;            // List of OUT EdgeTag

		public List<TagOutput> tagAllOutput;		// List of definded OUT EdgeTag although not reflesh

		public List<TagOutput> tagOrderOutput;		// List of Order output EdgeTag

		/// <summary>
		/// IndicatorUpdate derives Status from these two flags, and Connecting takes precedence
		/// over Connected.
		/// </summary>
		public bool Connected=false;

		public bool Connecting=false;

		private EdgeService container;			// EdgeFins container

		private System.Timers.Timer FinsCycleTimer;		//PLC入出力リフレッシュ周期

		private bool RefleshRun=false;		// RefleshStart/RefleshStopの状態(周期の終わりに再起動するか)

		private uint CycleTime=100;

        public byte Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // The tag is written only on a change, so a first assignment of 0 after
                // construction writes nothing.
                if (value != _Status)
                {
                    string tagname = String.Format("SERVICE.{0}.PLC#{1}.Status", container.GetServiceName(), GetPlcNo());
                    _Status = value;
                    container.EGAPI.EgTagWrite(tagname, _Status);
                }
            }
        }

        public ushort LastError
        {
            get
            {
                return _LastError;
            }
            set
            {
                if(value != _LastError)
                {
                    string tagname = String.Format("SERVICE.{0}.PLC#{1}.LastError", container.GetServiceName(), GetPlcNo());
                    _LastError = value;
                    container.EGAPI.EgTagWrite(tagname, _LastError);
                }
            }
        }

		public PLC(EdgeService mom, uint _CycleTime){
			container=mom;
			CycleTime=_CycleTime;
		}
        /*************************
         * PLCに通信接続する(FinsTcp_Connect)
         */ 
		public int Connect(){
			// Publishes status 1 while TcpConnect blocks, then 2 or 0. It always calls ForceOutput
			// afterwards, so the next output pass rewrites every output tag. The indicator tags
			// are created again on each attempt.
			int rc;

            IndicatorCreate();

			Connecting=true;
			Connected=false;
            IndicatorUpdate();

            rc = fins.TcpConnect(this.Ip, container.ServiceFINS_PortNo,
                    container.ServiceFINS_SNA, container.ServiceFINS_SA1, container.ServiceFINS_SA2,
                    this.DNA, this.DA1, this.DA2);

			Connecting=false;
			Connected=(rc==0);
            IndicatorUpdate();
            this.ForceOutput();

			if(rc==0){
				return 0;
			}

            edge_FW._PrintSysLog(container.GetServiceName(), "ERR", String.Format("PLC#{0} {1}/{2}:{3}:{4} Connection refused.", this.GetPlcNo(), this.Ip, this.DNA, this.DA1, this.DA2));
            return -1;
		}

		/******************************
		 * ターゲットPLCのインデックスを返す
		 */
		public int GetPlcNo(){
			// Counts the entries that come before the one with this IP, then mirrors that
			// position: with three PLCs, the first in enumeration order gets 2 and the last gets
			// 0. An IP that is not found leaves cnt equal to Count, which gives -1.
			int cnt=0;

            foreach (KeyValuePair<string, PLC> kp in container.PLCs)
            {
                if (kp.Value.Ip == this.Ip)
                {
					break;
				}
				cnt++;
			}
			return container.PLCs.Count-cnt-1;
		}

        /****************************
        * PLCとのコネクションを切断する(FinsTcp_Disconnect)
        */
        public int Disconnect()
        {
            edge_FW._PrintSysLog(container.GetServiceName(), "OPE", String.Format("PLC#{0} {1}/{2}:{3}:{4} Disconnected.", this.GetPlcNo(), this.Ip, this.DNA, this.DA1, this.DA2));

            this.Connecting = false;
            this.Connected = false;
            this.IndicatorUpdate();

            this.fins.Disconnect();

            return 0;
        }

		// PLCコネクション計器Tag作成
		private int IndicatorCreate(){
			string EdgeFins_PlcTag = String.Format("SERVICE.{0}.PLC#{1}.Status", container.GetServiceName(), this.GetPlcNo());
			container.EGAPI.EgTagCreate(EdgeFins_PlcTag, 3, 1, "", String.Format("PLC#{0} connection status", this.GetPlcNo()));
			EdgeFins_PlcTag = String.Format("SERVICE.{0}.PLC#{1}.LastError", container.GetServiceName(), this.GetPlcNo());
			return container.EGAPI.EgTagCreate(EdgeFins_PlcTag, 5, 2, "", String.Format("PLC#{0} communication lasterror code", this.GetPlcNo()));
		}

		// PLCコネクション計器Tag更新
		private int IndicatorUpdate(){
			if (Connecting)
			{
                Status = 1;
			}
			else if(Connected)
			{
                Status = 2;
            }
            else
			{
                Status = 0;
			}
			return 0;
		}

		// データリフレッシュ周期毎に呼び出されるリフレッシュスレッドを初期化し、待機状態にする
		public int RefleshInit(uint _CycleTime){
			// Only the first call creates the timer; later calls keep the existing timer and its
			// cycle.
			if(FinsCycleTimer==null){
				CycleTime=_CycleTime;
				FinsCycleTimer = new System.Timers.Timer(CycleTime);
				FinsCycleTimer.Elapsed+=RefleshEvent;
			}
			return 0;
		}

		// リフレッシュスレッドを稼働させる
		public int RefleshStart(){
			// Locks the timer object, so RefleshInit must have created it.
			lock(FinsCycleTimer){
				RefleshRun=true;
				if(!FinsCycleTimer.Enabled){
					FinsCycleTimer.Start();
				}
			}
			return 0;
		}

		//リフレッシュスレッドを休止させる
		public int RefleshStop(){
			// A cycle that is running now ends without restarting the timer.
			lock(FinsCycleTimer){
				RefleshRun=false;
				if(FinsCycleTimer.Enabled){
					FinsCycleTimer.Stop();
				}
			}
			return 0;
		}

        /// <summary>
        /// Stopping the timer on entry means the next tick is counted from the end of this pass
        /// rather than overlapping it.
        /// </summary>
        private void RefleshEvent(Object source, ElapsedEventArgs e)
        {
            ((Timer)source).Stop();

			// When not connected, a reconnect is tried first. Data is exchanged only while the
			// service Run flag is set, and a failed input read skips the output and clears
			// Connected, so the next cycle reconnects.
			if(Connected || Connect()==0){
				//EdgeFins containerがデジスパチ状態の場合は処理スキップ
				if(container.ServiceIndRun){
					if(container.PlcInput(this)!=0){
						Connected=false;
						Connecting=false;
					}
					else if(container.PlcOutput(this)!=0){
						Connected=false;
						Connecting=false;
					}
				}
			}
			lock(FinsCycleTimer){
				if(RefleshRun){
					FinsCycleTimer.Start();
				}
			}
        }
        /***********************************************
         * 出力値リストを初期化して、次回リフレッシュで
         * PLCに書き込む
         */
        public int ForceOutput(){
            foreach (TagOutput prev in tagAllOutput)
            {
                prev.value = null;
            }
			return 0;
		}
    } //class PLC
} //namespace EgFINS
