/*
 * Wraps the native eghgapiWin.dll edge library for .NET callers. Each public Eg method copies its
 * arguments into CoTaskMem blocks, calls the matching Cdecl export, converts the returned bytes
 * through egCommonFunc.GetTagAnyData and frees the blocks in finally. The constructor sets the DLL
 * search folder. EgInit or _EgSysDefSetting then creates the edge_FW object and configures the
 * native side, and EgFinalize disposes it and finalizes the library. Mailbox sends and receives
 * share a process-wide cache of open handles keyed by name and access mode, guarded by DicLock,
 * with one reopen-and-retry per call. Windows diagnostics for device problems, disk SMART data and
 * performance counters sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;				//Wrap用に使用
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.Win32.SafeHandles;
using System.Security;
using System.Collections;

namespace RTedge
{
    /// <summary>
    /// APIラッパークラス
    /// </summary>
    public class edge_API
    {
        /// <summary>
        /// インスタンス(コールバック)メッセージのデリゲートハンドラ
        /// senderName:RTCDサーバーマネージャー名
        /// messNo:出力メッセージ番号
        /// paramArray:int(4byte)、もしくはString(260byte) のバイト配列
        /// </summary>
        /// <param name="senderName"></param>
        /// <param name="messNo"></param>
        /// <param name="paramArray"></param>
        /// <returns></returns>
        public delegate int InstanceMessageHandler(string senderName, int messNo, Byte[] paramArray);

        //RTCD_Wrap用の構造体
        //RTCDコールバック用
        /// <summary>
        /// RTCDコールバック用デリゲート
        /// </summary>
        /// <param name="inMessageNo"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallbackDelegate(string senderName, int inMessageNo, IntPtr Data);

        //RTCDコールバック用Ex
        /// <summary>
        /// RTCDコールバック用デリゲート
        /// </summary>
        /// <param name="inMessageNo"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallbackDelegateEx(string senderName, int inMessageNo, IntPtr Data, int inSize);

        //RTCD初期化用構造体
        /// <summary>
        /// RTCD初期化用
        /// Initialize用
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EDGECONFIG
        {
            /// <summary>
            /// EDGECONFIG is the form callers fill in, and EgInit never marshals it directly.
            /// fnCopyConfig copies bDebug, bReadXmlF, shPriority and Path into _EDGECONFIG, and the
            /// mInstMessFunc delegate is handed to EGFW, which wraps it for the native callback
            /// slot.
            /// </summary>
            public byte bDebug;                         //デバッグログ: 0:無し 0以外:有り
            public byte bReadXmlF;                      //Readコンフィグファイル:0:無し 0以外:有り
            /// <summary>
            /// UInt16 cannot hold 32768 and 65535 together with the range stated here. The defaults
            /// below use 65535.
            /// </summary>
            public UInt16 shPriority;                   //プロセス優先度 1-32768
            /// <summary>
            /// This is a managed delegate, not a function pointer. It is never marshalled directly;
            /// EgInit wraps it for the native struct.
            /// </summary>
            public InstanceMessageHandler mInstMessFunc;   //メッセージコールバック関数ポインタ(IntPtrではない)
            /// <summary>
            /// The path is written inline as 261 bytes with a terminating NUL, so at most 260
            /// characters are kept.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string Path;
            /// <summary>
            /// reserve0 and reserve1 are not copied by fnCopyConfig, so whatever a caller puts here
            /// never reaches the native library.
            /// </summary>
            public byte reserve0;                       //_EDGECONFIG のreservedに合わせる
            public int reserve1;                        //_EDGECONFIG のreservedに合わせる

        }

        //RTCD初期化用構造体C_側
        /// <summary>
        /// RTCD初期化用C_側
        /// EgInit用
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct _EDGECONFIG
        {
            /// <summary>
            /// With Pack = 1 the two flag bytes and the UInt16 priority take the first 4 bytes.
            /// mCallbackMessFunc follows at offset 4 as a native function pointer, 4 or 8 bytes
            /// wide depending on whether the process is 32- or 64-bit.
            /// </summary>
            public byte bDebug;                         //デバッグログ: 0:無し 0以外:有り
            public byte bReadXmlF;                      //Readコンフィグファイル:0:無し 0以外:有り
            public UInt16 shPriority;                   //プロセス優先度 1-32768
            /// <summary>
            /// EgInit and _EDGE_CONFIG_DEFAULT both leave this delegate null, and a null delegate
            /// field is written to native memory as a null pointer.
            /// </summary>
            public CallbackDelegate mCallbackMessFunc;  //メッセージコールバック関数ポインタ
            /// <summary>
            /// The field widths and their order must match the native _EDGECONFIG exactly, because
            /// Pack = 1 leaves no padding between fields.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string Path;                         //スキャンリストおよび、Execポートリストパス
            /// <summary>
            /// This one-byte inline string always marshals as just a terminating NUL. It fills the
            /// byte before the reserve bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
            public string _nill;                        //Epath用
            /// <summary>
            /// Two inline bytes placed between the one-byte filler and the extended callback.
            /// Neither EgInit nor fnCopyConfig assigns them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserve;                      //予備
            /// <summary>
            /// The extended callback comes last, after the reserve bytes. This is the only callback
            /// EgInit fills in; mCallbackMessFunc is left null.
            /// </summary>
            public CallbackDelegateEx mCallbackMessFuncEx;  //メッセージコールバック関数ポインタExt
        }

        /// <summary>
        /// サービス作成 RGService
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EDGESERVICECONFIG
        {
            /// <summary>
            /// The node name is 65 bytes inline, so it holds at most 64 characters. This matches
            /// the 65-byte NodeName read in EgServiceGetProperty.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
            public string NodeName;         //作成するサービスのノード名
            /// <summary>
            /// Written right after the 65 name bytes with no padding, because of Pack = 1. Together
            /// they make the 67-byte block that EgServiceCreateEx allocates and passes as its
            /// config argument.
            /// </summary>
            public UInt16 Class;               //作成するサービスのクラス/Category
        }

        /// <summary>
        /// 構成情報 RGSystem
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EDGESYSTEMCONFIG
        {
            /// <summary>
            /// Fourteen UInt32 fields, 56 bytes in all, copied as one block by _EgSysDefSetting.
            /// Field order is the order the native side reads, so adding or moving a field changes
            /// what every later field means there. EDGE_SYSTEMCONFIG_DEFAULT holds the values used
            /// when a caller has none of its own.
            /// </summary>
            public UInt32 MaxDsetEntry;     //0:オプショナル//データセットテーブルのエントリ数
            public UInt32 MaxDsetLink;      //0:オプショナル//データセットテーブルのリンク数、0はデータセット未使用
            public UInt32 MaxClctEntry;     //収集テーブルのエントリ数、0は収集機能未使用
            public UInt32 MaxServiceEntry;  //サービステーブルのエントリ数、0はサービス未使用
            public UInt32 MaxMailboxEntry;   //0:オプショナル//メールボックステーブルのエントリ数
            public UInt32 MaxC2CMailboxCol; //0:オプショナル//C2Cとメールボックスのデータ領域のカラム数
            public UInt32 MaxC2CMailboxRow; //0:オプショナル//C2Cとメールボックスのデータ領域のロウ数
            public UInt32 MaxFwClctEntry;   //0:オプショナル//FW機能が使用する、エントリ数
            public UInt32 MaxFwMailboxEntry; //0:オプショナル//FW機能が使用する、メールボックス数
            public UInt32 MaxFwTagRefEntry; //0:オプショナル//TAG参照の最大数
            public UInt32 MaxTagPtrNum;     //0:オプショナル//0:設定しない 1-1024
            /// <summary>
            /// The default of 1048576 is 1024 × 1024. The top of the stated range, 2147483648,
            /// still fits in a UInt32, whose maximum is 4294967295.
            /// </summary>
            public UInt32 MaxTagPtrSize;    //0:オプショナル//0:設定しない 1024-2147483648
            public UInt32 MaxTagPtrRetry;   //0:オプショナル//0:リトライしない 1-32
            public UInt32 MaxTagTriggerNum; //0:オプショナル//0:設定しない 1-1024
        };

        /// <summary>
        /// TagObj、DataSetObj、MailBoxObj、ServiceObj、CollectorObj
        /// それぞれに該当するEgGetCount、EgGetEnum 参照用
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EGOBJINDEX
        {
            /// <summary>
            /// Returned by the Get…Enum functions and passed back unchanged to the ByIndex calls.
            /// Only offset identifies the object.
            /// </summary>
            public UInt32 reserve;                                                  //未使用
            /// <summary>
            /// EGOBJINDEX marshals as 8 bytes, so the Get…Enum methods step through the native
            /// buffer 8 bytes per object: entry i starts at byte 8 × i.
            /// </summary>
            public UInt32 offset;                                                   //各Obj参照用オフセット
        }
        /// <summary>
        /// EgHEaderGetInfo 戻り値
        /// </summary>
        public struct RTCDHEADER
        {
            /// <summary>
            /// With default sequential layout this struct marshals as 256 bytes. The eight UInt32
            /// counters fill bytes 0–31, the three UInt64 handles 32–55, the 12-byte name 56–67 and
            /// the 188 reserve bytes 68–255. _EgMailboxGetInfo allocates exactly Marshal.SizeOf of
            /// it for the native call to fill.
            /// </summary>
            public UInt32 record_num;
            public UInt32 record_size;
            public UInt32 read_pos;
            public UInt32 write_pos;
            public UInt32 write_mode;
            public UInt32 read_open_count;
            public UInt32 write_open_count;
            public UInt32 lost_count;
            /// <summary>
            /// The handles here are UInt64 values copied from the native header, while RTCDHANDLE
            /// holds its handles as IntPtr.
            /// </summary>
            public UInt64 mem_handle;
            public UInt64 lock_sem_handle;
            public UInt64 notify_sem_handle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 188)]
            public byte[] reserve;
        }

        /// <summary>
        /// メールボックス生成情報
        /// for EGCreateFIFO
        /// </summary>
        public struct RTCDMEMINFO
        {
            /// <summary>
            /// EgMailboxCreateEx fills this struct from the native side, and EgMailboxDelete writes
            /// it back to native memory as given. The value passed to delete is therefore normally
            /// the one create returned.
            /// </summary>
            public IntPtr pRtcd;
            public UInt64 mem_handle;
            public UInt64 sem1_handle;
            public UInt64 sem2_handle;
            /// <summary>
            /// EgMailboxDelete appends _R, _W and _RW to this name to find the cached handles to
            /// close. When written from managed code, the 12-byte field keeps at most 11 characters
            /// and a NUL.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string name;
        }
        /// <summary>
        /// RTCDHandle構造体 
        /// </summary>
        public struct RTCDHANDLE
        {
            /// <summary>
            /// The code is checked on the native side. Any handle built here must come from a
            /// native open call, not be filled in by hand.
            /// </summary>
            public UInt32 code;                                                         //コード RTCD確認用0x72746364)
            /// <summary>
            /// The pointers refer to the native side's header, data area, memory and semaphores.
            /// The struct is copied by value into a fresh block for each close, send, receive and
            /// info call, and the mailbox cache keeps its own copy.
            /// </summary>
            public IntPtr pRtcdHeader;                                                  //RTCDヘッダー
            public IntPtr pRtcdData;                                                    //RTCDデータエリア
            public IntPtr pMem_handle;                                                  //RTCDメモリ領域
            public IntPtr pSem1_handle;                                                 //RTCDランタイムセマフォ
            public IntPtr pSem2_handle;                                                 //RTCD演算プロセス用セマフォ
            public UInt32 access;                                                       //アクセスモード　初期化でのモードを保持
        }
        /// <summary>
        /// メールボックスハンドル＋メールボックスヘッダ
        /// </summary>
        public struct RTCDHANDLEANDINFO
        {
            /// <summary>
            /// Pairs an open handle with the header read right after opening.
            /// _EgMailboxClose(string) resets a cache entry's pair to the default value, so a
            /// closed entry holds zero pointers and a record_size of 0.
            /// </summary>
            public RTCDHEADER stHeader;
            public RTCDHANDLE stHandle;
        }

        /// <summary>
        /// This is a class, not a struct, so the dictionary entries can be changed in place
        /// (IsActive, HandleInfo, AccessMode) without storing them again.
        /// </summary>
        public class HIGHRTCDHANDLE
        {
            /// <summary>
            /// The base mailbox name without the mode suffix. The suffix lives only in the
            /// dictionary key, as built by _GetCacheTBLRegName.
            /// </summary>
            public string FIFOName;
            /// <summary>
            /// _GetRTCDHANDLE hands out the cached handle only while this is true. A successful
            /// close through _EgMailboxClose(string) sets it false but leaves the entry in the
            /// dictionary.
            /// </summary>
            public bool IsActive;
            /// <summary>
            /// Set to the mode used for the open that filled this entry. _GetRTCDHANDLE compares it
            /// with the requested mode before reusing the handle.
            /// </summary>
            public UInt32 AccessMode;
            public RTCDHANDLEANDINFO HandleInfo;                                               //EGFIFOGetInfo用
            /// <summary>
            /// In this file it is called only when a key is cached for the first time. Later
            /// reopens of the same key update the existing object's fields instead of building a
            /// new one.
            /// </summary>
            public HIGHRTCDHANDLE(string stName, bool bActive, UInt32 uinAccessMode, RTCDHANDLEANDINFO tHandleInfo)
            {
                this.FIFOName = stName;
                this.IsActive = bActive;
                this.AccessMode = uinAccessMode;
                this.HandleInfo = tHandleInfo;
            }

        }

        /// <summary>
        /// TagObj情報格納 EdgeDataset
        /// リンク用IndexList保持
        /// </summary>
        public struct TDSLINK
        {
            /// <summary>
            /// pTagName is marshalled as a pointer to an ANSI string, so in native memory the
            /// struct holds three pointers followed by the two UInt16 values. Reading it back with
            /// PtrToStructure copies the pointed-to text into a new managed string.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pTagName;                                                 //EdgeDatasetに登録されているタグの名称を指し示す
            public IntPtr pTag;                                                     //Datasetリンクタグ テーブル
            public IntPtr pds;                                                      //Datasetリンクデータセットインスタンス テーブル
            /// <summary>
            /// inst and offset are 16-bit, so values above 65535 cannot be represented in this
            /// struct.
            /// </summary>
            public UInt16 inst;                                                     //Datasetリンクインスタンス番号
            public UInt16 offset;                                                   //Datasetリンクオフセット
        }

        /// <summary>
        /// Without a StructLayout attribute, default sequential layout pads this struct to 16
        /// bytes: 8 for time, 4 for microsecond and 4 trailing bytes. EgGetTimeVal sizes its native
        /// block from that.
        /// </summary>
        public struct EG_TIME_VAL
        {
            public UInt64 time;                                                        //unixtime (01/Jan/1970)
            public UInt32 microsecond;													//microsecond
        }

        /// <summary>
        /// Marshals as 16 bytes with default layout: 8 for time, 2 each for millisecond and
        /// microsecond, then 4 bytes of padding so the size is a multiple of the 8-byte alignment.
        /// </summary>
        public struct EG_TIME_STAMP
        {
            public UInt64 time;                                                       //unixtime (01/Jan/1970)
            public UInt16 millisecond;												    //millisecond
            public UInt16 microsecond;												    //microsecond
        }

        /// <summary>
        /// Holds one DiskInfo per #ModelStart…#ModelEnd block, keyed by the number on the block's
        /// No line. _ParseDiskInfoFile creates the dictionary when it is null and otherwise clears
        /// it, so each run replaces the previous result.
        /// </summary>
        public struct DiskExecInfo
        {
            public Dictionary<int, DiskInfo> diskInfos;
        }
        /// <summary>
        /// Every field holds the text after ' : ' with the surrounding spaces trimmed. Nothing is
        /// converted, so units stay as the tool printed them. A key missing from a block leaves its
        /// field null.
        /// </summary>
        public struct DiskInfo
        {
            /// <summary>
            /// No is kept as text here and is also parsed with int.Parse to become the dictionary
            /// key.
            /// </summary>
            public String No;
            public String Model;
            public String Firmware;
            public String SerialNumber;
            public String DiskSize;
            public String BufferSize;
            public String QueueDepth;
            public String NumberOfSectors;
            public String RotationRate;
            public String Interface;
            public String MajorVersion;
            public String MinorVersion;
            public String TransferMode;
            public String PowerOnHours;
            public String PowerOnCount;
            public String HostWrites;
            public String Temperature;
            public String HealthStatus;
            public String Features;
            public String APMLevel;
            public String AAMLevel;
            public String DriveLetter;
            /// <summary>
            /// Keyed by the attribute ID parsed as hex from the first column. EgMDiagGetSMARTValue
            /// looks values up here by that number.
            /// </summary>
            public Dictionary<int, SmartAttribute> SmartAttributes;
        }
        /// <summary>
        /// Only ID is numeric. Status, Cur, Wor and Thr keep their text with leading underscores
        /// stripped, and RawValues is kept exactly as printed.
        /// </summary>
        public struct SmartAttribute
        {
            public int ID;
            /// <summary>
            /// EgMDiagGetSMARTValue parses this text with Byte.Parse, so it is read back as a
            /// number from 0 to 255.
            /// </summary>
            public String Status;
            public String Cur;
            public String Wor;
            public String Thr;
            public String RawValues;
            public String AttributeName;
        }
        /// <summary>
        /// テスト用Debug用 HashCode
        /// EgTagGetPropertyでQueryのNameで"Hash"を指定した場合使用
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct HASHCODE
        {
            /// <summary>
            /// code and codeL overlap code1–code2 and code3–code4, giving the same 16 bytes as two
            /// 64-bit values or four 32-bit values.
            /// </summary>
            [FieldOffset(0)][MarshalAs(UnmanagedType.U4)] public UInt32 code1;
            [FieldOffset(4)][MarshalAs(UnmanagedType.U4)] public UInt32 code2;
            [FieldOffset(8)][MarshalAs(UnmanagedType.U4)] public UInt32 code3;
            [FieldOffset(12)][MarshalAs(UnmanagedType.U4)] public UInt32 code4;
            /// <summary>
            /// The explicit offsets give a 16-byte struct. EgTagGetProperty allocates exactly that
            /// much for the Hash property and reads it back whole.
            /// </summary>
            [FieldOffset(0)][MarshalAs(UnmanagedType.U8)] public UInt64 code;
            [FieldOffset(8)][MarshalAs(UnmanagedType.U8)] public UInt64 codeL;
        }

        //FIFO生成オープン用定義
        //DLL内部でも同じ定義が必要
        public static readonly UInt32 EGHG_FIFO_OPENMODE_R = 1;
        public static readonly UInt32 EGHG_FIFO_OPENMODE_W = 2;
        /// <summary>
        /// RW is the bitwise OR of the other two: 1 | 2 = 3. Each mode gets its own cache key
        /// suffix in _GetCacheTBLRegName.
        /// </summary>
        public static readonly UInt32 EGHG_FIFO_OPENMODE_RW = 3;

        //DLL検索パスの設定用
        [DllImport("Kernel32.dll", CharSet = CharSet.Ansi)]
        static private extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Every import names eghgapiWin.dll without a path, so the folder set by setDllLocation in
        /// the constructor decides which copy loads. The library is loaded on the first call to any
        /// import, not when an edge_API is constructed.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgInit(IntPtr ptr);

        /// <summary>
        /// Takes no arguments. EgFinalize calls it after disposing EGFW and before closing the
        /// cached mailboxes.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgFinalize();

        /// <summary>
        /// The RTCD name is passed as an ANSI string, and a null name reaches the native side as a
        /// null pointer.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgSetRTCD([In, MarshalAs(UnmanagedType.LPStr)] string stName);

        /// <summary>
        /// Receives a pointer to the 56-byte EDGESYSTEMCONFIG block that _EgSysDefSetting builds.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C__EgSysDefSetting(IntPtr ptr);

        /// <summary>
        /// The bool return uses the default P/Invoke marshalling as a 4-byte Win32 BOOL, so any
        /// nonzero value reads as true.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool _C__EgSysTagCreate();

        // Tag
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagInit(UInt32 NumMax);
        /// <summary>
        /// Size is a UInt16, so a tag size passed here cannot exceed 65535 bytes.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagCreate([In, MarshalAs(UnmanagedType.LPStr)] string stName, UInt16 Type, UInt16 Size, [In, MarshalAs(UnmanagedType.LPStr)] string stSource, [In, MarshalAs(UnmanagedType.LPStr)] string stComment);
        /// <summary>
        /// The Ex form has no Size argument, unlike _C_EgTagCreate; the rest of the arguments are
        /// the same.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagCreateEx([In, MarshalAs(UnmanagedType.LPStr)] string stName, UInt16 Type, [In, MarshalAs(UnmanagedType.LPStr)] string stSource, [In, MarshalAs(UnmanagedType.LPStr)] string stComment);
        /// <summary>
        /// pBuffer and dwSize receive the registered name, and isLink is written back through the
        /// ref.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagCreateSp([In, MarshalAs(UnmanagedType.LPStr)] string stName, UInt16 Type, [In, MarshalAs(UnmanagedType.LPStr)] string stSource, [In, MarshalAs(UnmanagedType.LPStr)] string stComment, IntPtr pBuffer, UInt32 dwSize, ref UInt16 isLink);
        /// <summary>
        /// wSize is 16 bits wide, which is why the write wrappers cast their byte counts to UInt16.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagWrite([In, MarshalAs(UnmanagedType.LPStr)] string stName, IntPtr pBuffer, UInt16 wSize);
        /// <summary>
        /// index is a pointer to an 8-byte EGOBJINDEX, not the struct by value, so the wrappers
        /// marshal the index into its own block first.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagWriteByIndex(IntPtr index, IntPtr pBuffer, UInt16 wSize);
        /// <summary>
        /// entry is a raw pointer value, passed through as given; the tag Entry property returns
        /// values of this form.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagWriteByEntry(IntPtr entry, IntPtr pBuffer, UInt16 wSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagRead([In, MarshalAs(UnmanagedType.LPStr)] string stName, IntPtr pBuffer, UInt16 wSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagReadByIndex(IntPtr index, IntPtr pBuffer, UInt16 wSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagReadByEntry(IntPtr entry, IntPtr pBuffer, UInt16 wSize);
        /// <summary>
        /// dwSize tells the native side how large pBuffer is. The wrapper chooses both from the
        /// property name before calling.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagGetProperty([In, MarshalAs(UnmanagedType.LPStr)] string stName, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagGetPropertyByIndex(IntPtr index, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgTagGetPropertyByEntry(IntPtr entry, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        /// <summary>
        /// The native side writes the tag count into itemNum through the ref.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagGetCount(ref UInt32 itemNum);        
        /// <summary>
        /// dwSize is the byte length of pBuffer, and itemNum comes back as the number of 8-byte
        /// EGOBJINDEX entries written.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagGetEnum(IntPtr pBuffer, UInt32 dwSize, ref UInt32 itemNum);

        //Segment TagObj
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagInitSegment();
        /// <summary>
        /// wOffset and wSize are both 16-bit, bounding each segment read to 65535 bytes.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagReadSegment([In, MarshalAs(UnmanagedType.LPStr)] string stName, UInt16 wOffset, IntPtr pBuffer, UInt16 wSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagWriteSegment([In, MarshalAs(UnmanagedType.LPStr)] string stName, UInt16 wOffset, IntPtr pBuffer, UInt16 wSize);
        /// <summary>
        /// Takes only the tag name and returns its status code directly.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagIsAliveSegment([In, MarshalAs(UnmanagedType.LPStr)] string stName);
        /// <summary>
        /// Combines the Size argument of _C_EgTagCreate with the name buffer and isLink of
        /// _C_EgTagCreateSp.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagCreateSegment([In, MarshalAs(UnmanagedType.LPStr)] string stName, UInt16 Type, UInt16 Size, [In, MarshalAs(UnmanagedType.LPStr)] string stSource, [In, MarshalAs(UnmanagedType.LPStr)] string stComment, IntPtr pBuffer, UInt32 dwSize, ref UInt16 isLink);
        /// <summary>
        /// A StringBuilder is marshalled as a writable ANSI buffer whose capacity comes from the
        /// caller; wSize is that capacity.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagReadString([In, MarshalAs(UnmanagedType.LPStr)] string stName, StringBuilder pString, UInt16 wSize);
        /// <summary>
        /// Sends the text as an ANSI string with its own terminating NUL, so there is no size
        /// argument.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagWriteString([In, MarshalAs(UnmanagedType.LPStr)] string stName, [MarshalAs(UnmanagedType.LPStr)] string pString);
        /// <summary>
        /// Same as _C_EgTagReadSegment, but the tag is chosen by a pointer to an EGOBJINDEX.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagReadSegmentByIndex(IntPtr index, UInt16 wOffset, IntPtr pBuffer, UInt16 wSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagWriteSegmentByIndex(IntPtr index, UInt16 wOffset, IntPtr pBuffer, UInt16 wSize);
        /// <summary>
        /// Same as _C_EgTagReadSegment, but the tag is chosen by its Entry pointer.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagReadSegmentByEntry(IntPtr entry, UInt16 wOffset, IntPtr pBuffer, UInt16 wSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagWriteSegmentByEntry(IntPtr entry, UInt16 wOffset, IntPtr pBuffer, UInt16 wSize);
        
        /// <summary>
        /// No arguments; the wrapper passes its return code through unchanged.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgTagSetDefaultValue();

        //Dataset
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetCreate([In, MarshalAs(UnmanagedType.LPStr)] string stName);
        /// <summary>
        /// Both names go as ANSI strings. The wrapper rejects empty ones before calling.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetAddTag([In, MarshalAs(UnmanagedType.LPStr)] string stName, [In, MarshalAs(UnmanagedType.LPStr)] string stTagName);
        /// <summary>
        /// Returns its result directly as an int; the wrapper adds no handling.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetSize([In, MarshalAs(UnmanagedType.LPStr)] string stName);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetSetBinary([In, MarshalAs(UnmanagedType.LPStr)] string stName, IntPtr Source, UInt32 SourceSize);
        /// <summary>
        /// uisize tells the native side how many bytes pDest can hold.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetBinary([In, MarshalAs(UnmanagedType.LPStr)] string stName, IntPtr pDest, UInt32 uisize);
        /// <summary>
        /// pDlink points to a TDSLINK block that the native side reads and then updates in place.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetFirst([In, MarshalAs(UnmanagedType.LPStr)] string stName, IntPtr pDlink);
        /// <summary>
        /// Continues from the link state held in the TDSLINK block at pDlink.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetNext(IntPtr pDlink);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetPropertyByIndex(IntPtr index, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetCount(ref UInt32 itemNum);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDatasetGetEnum(IntPtr pBuffer, UInt32 dwSize, ref UInt32 itemNum);

        //Collector
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgCollectorCreate([In, MarshalAs(UnmanagedType.LPStr)] string Name, [In, MarshalAs(UnmanagedType.LPStr)] string OwnerName, UInt32 Interval, Byte Priority, UInt32 ColSize, UInt32 RowSize, [In, MarshalAs(UnmanagedType.LPStr)] string DestName);
        /// <summary>
        /// Uses the same scheme as the tag property read: the wrapper chooses the buffer size from
        /// propName.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgCollectorGetProperty([In, MarshalAs(UnmanagedType.LPStr)] string stName, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgCollectorGetPropertyByIndex(IntPtr index, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgCollectorGetCount(ref UInt32 itemNum);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgCollectorGetEnum(IntPtr pBuffer, UInt32 dwSize, ref UInt32 itemNum);

        //Mailbox
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxCreateEx([In, MarshalAs(UnmanagedType.LPStr)] string Name, UInt32 uiColSize, UInt32 uiRowSize, IntPtr pInfo);
        /// <summary>
        /// pInfo points to an RTCDMEMINFO block that describes the mailbox to delete.
        /// </summary>
        [DllImportAttribute("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxDelete(IntPtr pInfo);
        /// <summary>
        /// pHandle points to an RTCDHANDLE-sized block that the native side fills on success.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxOpen([In, MarshalAs(UnmanagedType.LPStr)] string Name, UInt32 dwAccess, IntPtr pHandle);
        /// <summary>
        /// pHandle points to a copy of the RTCDHANDLE to close.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxClose(IntPtr pHandle);
        /// <summary>
        /// pData may be a null pointer with uiSize 0 when the message carries no parameters.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxSend(IntPtr pHandle, [In, MarshalAs(UnmanagedType.LPStr)] string SenderName, Int32 MessageNo, IntPtr pData, UInt32 uiSize);
        /// <summary>
        /// The sender name comes back in the StringBuilder and the message number through the ref;
        /// uiTimeOut is passed as given.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxReceive(IntPtr pHandle, StringBuilder SenderName, UInt32 dwNameSize, ref Int32 MessageNo, IntPtr pData, UInt32 dwSize, UInt32 uiTimeOut);
        /// <summary>
        /// pInfo points to an RTCDHEADER-sized block that the native side fills.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxGetInfo(IntPtr pHandle, IntPtr pInfo);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxGetProperty([In, MarshalAs(UnmanagedType.LPStr)] string stName, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgMailboxGetPropertyByIndex(IntPtr index, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxGetCount(ref UInt32 itemNum);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgMailboxGetEnum(IntPtr pBuffer, UInt32 dwSize, ref UInt32 itemNum);

        //Service
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgServiceCreate([In, MarshalAs(UnmanagedType.LPStr)] string Name, [In, MarshalAs(UnmanagedType.LPStr)] string path, [In, MarshalAs(UnmanagedType.LPStr)] string arg, IntPtr pid);
        /// <summary>
        /// Adds a pointer to an EDGESERVICECONFIG block to the arguments of _C_EgServiceCreate.
        /// </summary>
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgServiceCreateEx([In, MarshalAs(UnmanagedType.LPStr)] string Name, [In, MarshalAs(UnmanagedType.LPStr)] string path, [In, MarshalAs(UnmanagedType.LPStr)] string arg, IntPtr pid, IntPtr config);
        /// <summary>
        /// Service properties use the same name-driven buffer sizing as the other property reads.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgServiceGetProperty([In, MarshalAs(UnmanagedType.LPStr)] string stName, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern int _C_EgServiceGetPropertyByIndex(IntPtr index, [In, MarshalAs(UnmanagedType.LPStr)] string propName, IntPtr pBuffer, UInt32 dwSize);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgServiceGetCount(ref UInt32 itemNum);
        [DllImport("eghgapiWin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgServiceGetEnum(IntPtr pBuffer, UInt32 dwSize, ref UInt32 itemNum);

        //Timer
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgGetTime(IntPtr pTimeStmp);
        /// <summary>
        /// pTimeVal points to an EG_TIME_VAL-sized block that the native side fills.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgGetTimeVal(IntPtr pTimeVal);
        
        //Utility
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgDecode(IntPtr dst, UInt32 dstsize, IntPtr src, UInt32 srcsize, [In, MarshalAs(UnmanagedType.LPStr)] string addrformat, ref UInt32 actualsize);
        /// <summary>
        /// Same arguments as _C_EgDecode; actualsize is written back through the ref.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgEncode(IntPtr dst, UInt32 dstsize, IntPtr src, UInt32 srcsize, [In, MarshalAs(UnmanagedType.LPStr)] string addrformat, ref UInt32 actualsize);
        /// <summary>
        /// Writes the address text into the StringBuilder and returns a pointer. The wrapper treats
        /// a null pointer as failure.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr _C_EgMakeAddress(Int32 offset, Int16 size, StringBuilder buff, UInt32 buffsize);
        /// <summary>
        /// offset, size, bit and typemode are all returned through refs.
        /// </summary>
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgParseAddress([In, MarshalAs(UnmanagedType.LPStr)] string addrformat, ref Int32 offset, ref UInt32 size, ref Int16 bit, ref byte typemode);
        
        //InstanceClass(Callback)
        [DllImport("eghgapiWin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _C_EgFW_AddTagTrigger([In, MarshalAs(UnmanagedType.LPStr)] string tagName);
        
        /// <summary>
        /// The caches are static, so every edge_API instance in the process shares the same open
        /// mailbox handles.
        /// </summary>
        private static Dictionary<string, HIGHRTCDHANDLE> FIFO_DIC_DATA = new Dictionary<string, HIGHRTCDHANDLE>();
        /// <summary>
        /// Maps a service name to the mailbox name read from its MailboxName property. It is
        /// guarded by SCDicLock and, being static, shared by every instance.
        /// </summary>
        private static Dictionary<string, string> DIC_SC_NAME_2_MBOX = new Dictionary<string, string>();

        /// <summary>
        /// These counters belong to each instance, unlike the static mailbox caches. Counters added
        /// on one edge_API object are not visible from another.
        /// </summary>
        private Dictionary<string, System.Diagnostics.PerformanceCounter> PCounterDic = new Dictionary<string, System.Diagnostics.PerformanceCounter>();

        //Lockオブジェクト (キャッシュと同じくプロセスで1つ)
        private static object SCDicLock = new object();
        /// <summary>
        /// Guards FIFO_DIC_DATA. _GetRTCDHANDLE, _ReGetRTCDHANDLE, EgMailboxDelete and
        /// _EgMailboxCloseAll take it, and _EgMailboxOpen(name, mode) and _EgMailboxClose(string)
        /// are called only from inside those locked sections.
        /// </summary>
        private static object DicLock = new object();
        private object SendLock = new object();

        //システム設定
        public EDGESYSTEMCONFIG EDGE_SYSTEMCONFIG_DEFAULT = new EDGESYSTEMCONFIG()
        {
            MaxDsetEntry = 512,
            MaxDsetLink = 2048,
            MaxClctEntry = 64,
            MaxServiceEntry = 32,
            MaxMailboxEntry = 64,
            MaxC2CMailboxCol = 100352,
            MaxC2CMailboxRow = 4096,
            MaxFwClctEntry = 16,
            MaxFwMailboxEntry = 16,
            MaxFwTagRefEntry = 1024,
            MaxTagPtrNum = 256,
            MaxTagPtrSize = 1048576,
            MaxTagPtrRetry = 3,
            MaxTagTriggerNum = 32
        };      //デフォルト構造体
        //Initialize
        public EDGECONFIG EDGE_CONFIG_DEFAULT = new EDGECONFIG()
        {
            bDebug = 0,
            bReadXmlF = 1,
            shPriority = 65535,
            mInstMessFunc = null,                //NULL
            Path = ""
        };      //デフォルト構造体
        //サービス設定
        public EDGESERVICECONFIG EDGE_SERVICECONFIG_DEFAULT = new EDGESERVICECONFIG()
        {
            NodeName = "",
        };

        /// <summary>
        /// C側初期化用のデフォルト構造体
        /// </summary>
        public _EDGECONFIG _EDGE_CONFIG_DEFAULT = new _EDGECONFIG()
        {
            bDebug = 0,
            bReadXmlF = 1,
            shPriority = 65535,
            mCallbackMessFunc = null,
            Path = "",       //スキャンリストおよび、Execポートリストパス
            mCallbackMessFuncEx = null                //NULL
        };  //デフォルト構造体
        /// <summary>
        /// Null until EgInit or _EgSysDefSetting runs. EgFinalize disposes it only when it has been
        /// set.
        /// </summary>
        public edge_FW EGFW;

        /// <summary>
        /// The result of setDllLocation is not checked. If neither folder holds the library, the
        /// first native call throws a load exception, which most wrappers catch and turn into their
        /// default return code.
        /// </summary>
        public edge_API()
        {
            setDllLocation();
        }

        //Public Method
        public int EgInit()
        {
            // Uses this instance's EDGE_CONFIG_DEFAULT, a public field, so a caller may change it
            // before calling. Its mInstMessFunc is null by default, so no message callback wrapper
            // is created.
            int ret = -1;
            try
            {
                EDGECONFIG config = this.EDGE_CONFIG_DEFAULT;
                return EgInit(config);// Ext args
            }
            catch
            {
                return ret;
            }
        }

        //EgInit Version 2.0
        public int EgInit(EDGECONFIG config)
        {
            // ret stays -1 if anything throws before the native call, including the allocation.
            // The finally still frees p_Config whenever it was set.
            int ret = -1;
            IntPtr p_Config = IntPtr.Zero;
            try
            {
                // A new framework object is created on every call, replacing any earlier one. The
                // same happens in _EgSysDefSetting.
                EGFW = new edge_FW();
                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                // The empty try with the allocation in finally is a constrained region: a thread
                // abort cannot land between the allocation and the assignment to p_Config, so the
                // finally below always sees the pointer it must free. The same pattern recurs
                // through the file.
                try { }
                finally
                {
                    // With Pack = 1 this is 284 bytes in a 64-bit process: 4 bytes of flags and
                    // priority, an 8-byte callback pointer, 261 path bytes, 1 filler byte, 2
                    // reserve bytes and the 8-byte extended callback. In a 32-bit process the two
                    // pointers are 4 bytes each, giving 276.
                    p_Config = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(_EDGECONFIG)));
                   
                }
                // Logged through the new EGFW object, which exists from the first line of the try
                // onward.
                EGFW.PrintLog("DBG", "Start Win Initialize");
                // Starts from an empty _EDGECONFIG rather than _EDGE_CONFIG_DEFAULT. Only the
                // fields fnCopyConfig fills and the extended callback carry values into native
                // memory.
                _EDGECONFIG _Config = new _EDGECONFIG();
                //構造体の変換
                this.fnCopyConfig(config, ref _Config);
                //ユーザー設定のコールバック関数をFWに設定
                if (config.mInstMessFunc != null)
                {
                    //デリゲート変換(C#->Apl)で、架け橋(CBWrap)を生成
                    EGFW.mInstMessFunc = new InstanceMessageHandler(config.mInstMessFunc);
                    //FWのデリゲートでCBWrapを呼び出す
                    EGFW.mCallbackMessFuncEx = new CallbackDelegateEx(EGFW.UserMessageWrap);
                }
                // The struct is marshalled to native memory that is freed once EgInit returns. The
                // delegate itself must stay referenced from EGFW, or the garbage collector could
                // free the thunk that the native side still calls.
                _Config.mCallbackMessFuncEx = EGFW.mCallbackMessFuncEx;
                // fDeleteOld is false because p_Config is a fresh block that holds no earlier
                // structure whose strings or pointers would need releasing.
                Marshal.StructureToPtr(_Config, p_Config, false);
                // The native init runs before EGFW.Initialize, and EGFW.Initialize runs only when
                // the native init returns 0.
                ret = _C_EgInit(p_Config);//Ext args 
                if (ret == 0)//EgInitの戻り値が0の時
                {
                    // EGFW.Initialize receives the managed _Config, not the native block, and its
                    // return code replaces the native one. A final 0 therefore means both steps
                    // succeeded.
                    ret = EGFW.Initialize(_Config);
                    if (ret != 0)
                    {
                        EGFW.PrintLog("ERR", "Win EGFW Initilize ret = {0}", ret.ToString());
                    }
                }
                else
                {
                    EGFW.PrintLog("ERR", "Win C_EgInit ret = {0}", ret.ToString());
                }
                // This end line goes through EGFW. The finally below logs a second end line
                // through the static logger, and that one runs even when an exception skips this
                // line.
                EGFW.PrintLog("DBG", "End Win Initialize");
                return ret;
            }
            catch (Exception e)
            {
                // The static logger does not depend on EGFW, which may be unset if the exception
                // came from creating it.
                edge_FW._PrintSysLog("N/A", "FER", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return ret;
            }
            finally
            {
                if (p_Config != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p_Config);
                }
                edge_FW._PrintSysLog("N/A", "DBG", "End Win Initialize");
            }
        }

        /// <summary>
        /// Disposes EGFW, finalizes the native library, then closes every cached mailbox handle.
        /// The native return code is what comes back, and the result of closing the mailboxes is
        /// not included in it.
        /// </summary>
        public int EgFinalize()
        {
            int ret = -1;
            try
            {
               edge_FW._PrintSysLog("N/A", "DBG", "Start Win EgFinalize");

                //FW終了処理
                if (EGFW != null)
                {
                    // The framework object is disposed before the native finalize call.
                    EGFW.Dispose();
                }
                
                ret = _C_EgFinalize();

                // Mailboxes are closed after _C_EgFinalize, so their handles go to the native
                // close after the library has been finalized.
                _EgMailboxCloseAll();       //クローズ処理

                edge_FW._PrintSysLog("N/A", "DBG", "End Win EgFinalize ret = {0}", ret.ToString());
                
                return ret;
            }
            catch (Exception e)
            {
                edge_FW._PrintSysLog("N/A", "FER", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return ret;
            }
        }

        //C#構造体をCの書式に変換
        protected void fnCopyConfig(EDGECONFIG config, ref _EDGECONFIG _config)
        {
            // Only bDebug, bReadXmlF, shPriority and Path are copied. EgInit sets the callback
            // itself, and reserve0 and reserve1 are not assigned anywhere in _EDGECONFIG.
            try
            {
                //C側コンフィグにC#コンフィグの値を格納
                _config.bDebug = config.bDebug;
                _config.bReadXmlF = config.bReadXmlF;
                _config.shPriority = config.shPriority;
                _config.Path = config.Path;
            }
            catch (Exception e)
            {
                edge_FW._PrintSysLog("N/A", "FER", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
            }

        }

        /// <summary>
        /// 同名プロセスの多重起動チェック
        /// </summary>
        /// <returns>多重起動していない場合true</returns>
        public static bool fnBootCheck()
        {
            // Processes are matched by name only, so any other process with the same executable
            // name counts as a second start.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                // Length includes the current process, so two or more matches mean another process
                // with the same name is running.
                return false;
            }
            return true;
        }

        /// <summary>
        /// RTCDの設定
        /// </summary>
        /// <param name="stName"></param>
        /// <returns></returns>
        public int EgSetRTCD(string stName)
        {
            // Passes the name straight through. No length or empty check is done here, so any
            // validation happens on the native side.
            int ret = -1;
            try
            {
                ret = _C_EgSetRTCD(stName);
                return ret;
            }
            catch
            {
                return ret;
            }
        }

        /// <summary>
        /// デバイスのProblem Statusチェッカー
        /// MDiagDeviceMgr
        /// </summary>
        public class MDiagDeviceMgr
        {
            /// <summary>
            /// SetupDiGetClassDevsのフラグ
            /// </summary>
            private enum DIGCF : int
            {
                /// <summary>
                /// Flags for SetupDiGetClassDevs. GetDiEnumDeviceInfoErr passes ALLCLASSES alone,
                /// which lists devices of every setup class.
                /// </summary>
                DEFAULT = 0x00000001,       // only valid with DIGCF_DEVICEINTERFACE
                PRESENT = 0x00000002,
                ALLCLASSES = 0x00000004,
                PROFILE = 0x00000008,
                DEVICEINTERFACE = 0x00000010
            }

            /// <summary>
            /// SPDRP列挙型
            /// </summary>
            private const uint SPDRP_DEVICEDESC = 0x00000000, // DeviceDesc (R/W)
                SPDRP_HARDWAREID = 0x00000001, // HardwareID (R/W)
                SPDRP_COMPATIBLEIDS = 0x00000002, // CompatibleIDs (R/W)
                SPDRP_UNUSED0 = 0x00000003, // unused
                SPDRP_SERVICE = 0x00000004, // Service (R/W)
                SPDRP_UNUSED1 = 0x00000005, // unused
                SPDRP_UNUSED2 = 0x00000006, // unused
                SPDRP_CLASS = 0x00000007, // Class (R--tied to ClassGUID)
                SPDRP_CLASSGUID = 0x00000008, // ClassGUID (R/W)
                SPDRP_DRIVER = 0x00000009, // Driver (R/W)
                SPDRP_CONFIGFLAGS = 0x0000000A, // ConfigFlags (R/W)
                SPDRP_MFG = 0x0000000B, // Mfg (R/W)
                SPDRP_FRIENDLYNAME = 0x0000000C, // FriendlyName (R/W)
                SPDRP_LOCATION_INFORMATION = 0x0000000D, // LocationInformation (R/W)
                SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E, // PhysicalDeviceObjectName (R)
                SPDRP_CAPABILITIES = 0x0000000F, // Capabilities (R)
                SPDRP_UI_NUMBER = 0x00000010, // UiNumber (R)
                SPDRP_UPPERFILTERS = 0x00000011, // UpperFilters (R/W)
                SPDRP_LOWERFILTERS = 0x00000012, // LowerFilters (R/W)
                SPDRP_BUSTYPEGUID = 0x00000013, // BusTypeGUID (R)
                SPDRP_LEGACYBUSTYPE = 0x00000014, // LegacyBusType (R)
                SPDRP_BUSNUMBER = 0x00000015, // BusNumber (R)
                SPDRP_ENUMERATOR_NAME = 0x00000016, // Enumerator Name (R)
                SPDRP_SECURITY = 0x00000017, // Security (R/W, binary form)
                SPDRP_SECURITY_SDS = 0x00000018, // Security (W, SDS form)
                SPDRP_DEVTYPE = 0x00000019, // Device Type (R/W)
                SPDRP_EXCLUSIVE = 0x0000001A, // Device is exclusive-access (R/W)
                SPDRP_CHARACTERISTICS = 0x0000001B, // Device Characteristics (R/W)
                SPDRP_ADDRESS = 0x0000001C, // Device Address (R)
                SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D, // UiNumberDescFormat (R/W)
                SPDRP_DEVICE_POWER_DATA = 0x0000001E, // Device Power Data (R)
                SPDRP_REMOVAL_POLICY = 0x0000001F, // Removal Policy (R)
                SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020, // Hardware Removal Policy (R)
                SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021, // Removal Policy Override (RW)
                SPDRP_INSTALL_STATE = 0x00000022, // Device Install State (R)
                SPDRP_LOCATION_PATHS = 0x00000023, // Device Location Paths (R)
                SPDRP_BASE_CONTAINERID = 0x00000024,  // Base ContainerID (R)
                SPDRP_MAXIMUM_PROPERTY = 0x00000025;  // Upper bound on ordinals

            /// <summary>
            /// The class registry property ordinals share values with the matching SPDRP device
            /// ordinals; for example, both upper-filter ordinals are 0x11.
            /// </summary>
            private const uint SPCRP_UPPERFILTERS = 0x00000011, // UpperFilters (R/W)
                SPCRP_LOWERFILTERS = 0x00000012, // LowerFilters (R/W)
                SPCRP_SECURITY = 0x00000017, // Security (R/W, binary form)
                SPCRP_SECURITY_SDS = 0x00000018, // Security (W, SDS form)
                SPCRP_DEVTYPE = 0x00000019, // Device Type (R/W)
                SPCRP_EXCLUSIVE = 0x0000001A, // Device is exclusive-access (R/W)
                SPCRP_CHARACTERISTICS = 0x0000001B, // Device Characteristics (R/W)
                SPCRP_MAXIMUM_PROPERTY = 0x0000001C;  // Upper bound on ordinals

            //CM
            private const uint CM_PROB_NOT_CONFIGURED = 0x00000001;  /* device is not configured*/
            /// <summary>
            /// These are the Windows Configuration Manager problem codes. GetDiEnumDeviceInfoErr
            /// reports the raw number it reads, so a message shows a number such as 28 rather than
            /// one of these names.
            /// </summary>
            private const uint CM_PROB_DEVLOADER_FAILED = 0x00000002;  /* service load failed      */
            private const uint CM_PROB_OUT_OF_MEMORY = 0x00000003;  /* out of memory       */
            private const uint CM_PROB_ENTRY_IS_WRONG_TYPE = 0x00000004;  /* Entry is the wrong type  */
            private const uint CM_PROB_LACKED_ARBITRATOR = 0x00000005;  /* Lacked Arbitrator     */
            private const uint CM_PROB_BOOT_CONFIG_CONFLICT = 0x00000006;  /* Boot conf conflict  */
            private const uint CM_PROB_FAILED_FILTER = 0x00000007;  /* filter failure     */
            private const uint CM_PROB_DEVLOADER_NOT_FOUND = 0x00000008;  /* service not found   */
            private const uint CM_PROB_INVALID_DATA = 0x00000009;  /* invalid reg data    */
            private const uint CM_PROB_FAILED_START = 0x0000000A;  /* failed to Start     */
            private const uint CM_PROB_LIAR = 0x0000000B;  /* liar driver          */
            private const uint CM_PROB_NORMAL_CONFLICT = 0x0000000C;  /* conflict with normal device */
            private const uint CM_PROB_NOT_VERIFIED = 0x0000000D;  /* Not verified         */
            private const uint CM_PROB_NEED_RESTART = 0x0000000E;  /* Needs reboot        */
            private const uint CM_PROB_REENUMERATION = 0x0000000F;  /* device/resource conflict */
            private const uint CM_PROB_PARTIAL_LOG_CONF = 0x00000010;  /* incomplete cfg   */
            private const uint CM_PROB_UNKNOWN_RESOURCE = 0x00000011;  /* unknown resource */
            private const uint CM_PROB_REINSTALL = 0x00000012;  /* reinstall        */
            private const uint CM_PROB_REGISTRY = 0x00000013;  /* registry problem    */
            private const uint CM_PROB_VXDLDR = 0x00000014;  /* not used        */
            private const uint CM_PROB_WILL_BE_REMOVED = 0x00000015;
            private const uint CM_PROB_DISABLED = 0x00000016;  /* device is disabled  */
            private const uint CM_PROB_DEVLOADER_NOT_READY = 0x00000017;
            private const uint CM_PROB_DEVICE_NOT_THERE = 0x00000018;  /* device missing      */
            private const uint CM_PROB_MOVED = 0x00000019;  /* moved        */
            private const uint CM_PROB_TOO_EARLY = 0x0000001A;  /* too early        */
            private const uint CM_PROB_NO_VALID_LOG_CONF = 0x0000001B;  /* no valid log conf*/
            private const uint CM_PROB_FAILED_INSTALL = 0x0000001C;  /* install failed   */
            private const uint CM_PROB_HARDWARE_DISABLED = 0x0000001D;  /* device disabled   */
            private const uint CM_PROB_CANT_SHARE_IRQ = 0x0000001E;  /* can't share IRQ */
            private const uint CM_PROB_FAILED_ADD = 0x0000001F;  /* driver failed add   */
            private const uint CM_PROB_DISABLED_SERVICE = 0x00000020;  /* service's disabled */
            private const uint CM_PROB_TRANSLATION_FAILED = 0x00000021;  /* resource translation failed  */
            private const uint CM_PROB_NO_SOFTCONFIG = 0x00000022;  /* no soft config   */
            private const uint CM_PROB_BIOS_TABLE = 0x00000023;  /* device missing in BIOS table */			
            private const uint CM_PROB_IRQ_TRANSLATION_FAILED = 0x00000024;  /* IRQ translator failed   */
            private const uint CM_PROB_FAILED_DRIVER_ENTRY = 0x00000025;  /* DriverEntry() failed.    */
            private const uint CM_PROB_DRIVER_FAILED_PRIOR_UNLOAD = 0x00000026;  /* forced attach     */
            private const uint CM_PROB_DRIVER_FAILED_LOAD = 0x00000027;  /* Loader for a DriverEntry failed. */
            private const uint CM_PROB_DRIVER_SERVICE_KEY_INVALID = 0x00000028;  /* Driver's service registry invalid*/
            private const uint CM_PROB_LEGACY_SERVICE_NO_DEVICES = 0x00000029;  /* FDO claimed by legacy service.   */
            private const uint CM_PROB_DUPLICATE_DEVICE = 0x0000002A;  /* Multiple devices w/same instaceID*/
            private const uint CM_PROB_FAILED_POST_START = 0x0000002B;  /* Not enough memory to load device */
            private const uint CM_PROB_HALTED = 0x0000002C;  /* Driver did not support IoCancelIrp*/
            private const uint CM_PROB_PHANTOM = 0x0000002D;  /* Phantom device, no h/w*/
            private const uint CM_PROB_SYSTEM_SHUTDOWN = 0x0000002E;  /* device were being removed when a dock system shutdown was specified during eject */
            private const uint CM_PROB_HELD_FOR_EJECT = 0x0000002F;  /*  returned by Configuration Manager APIs that are called to query, eject, or set profile state during the hardware profile change eject process */
            private const uint CM_PROB_DRIVER_BLOCKED = 0x00000030;  /* The driver or driver service for a device is configured not to start.*/
            private const uint CM_PROB_REGISTRY_TOO_LARGE = 0x00000031;  /* A hive (typically the registry) outgrew its existing file representation.*/
            private const uint CM_PROB_SETPROPERTIES_FAILED = 0x00000032;  /* Device install failed because SetDevicePropertiesAPI() failed.*/
            private const uint CM_PROB_WAITING_ON_DEPENDENCY = 0x00000033;  /*CM_Request_Device_Eject API was called.*/
            private const uint CM_PROB_UNSIGNED_DRIVER = 0x00000034;  /* The driver for the device has been rejected because it does not have a valid code- signing signature.*/
            private const uint CM_PROB_USED_BY_DEBUGGER = 0x00000035;  /* USED_BY_DEBUGGER */
            private const uint CM_PROB_DEVICE_RESET = 0x00000036;  /* DEVICE_RESET */
            private const uint CM_PROB_CONSOLE_LOCKED = 0x00000037;  /* CONSOLE_LOCKED */
            private const uint CM_PROB_NEED_CLASS_CONFIG = 0x00000038;  /* NEED_CLASS_CONFIG : A driver has read the driver configuration for the device, but the class configuration is incomplete or corrupt. This problem does not prevent the device from working.
                                                                           CM_PROB_NEED_CLASS_CONFIG indicates that Windows read the driver configuration but not the class configuration. Windows treats the class configuration as an option.*/
            private const uint CM_PROB_GUEST_ASSIGNMENT_FAILED = 0x00000039; /* Only supported for Hyper-V drivers in functional Hyper-V child partitions. The server driver has failed to reserve the host virtual function needed by the device.
                                                                                CM_PROB_GUEST_ASSIGNMENT_FAILED indicates that a Hyper-V PCIe assignment was not successful. Once the status code is set, Windows prompts the user to attach the device to the guest.*/

            private const uint NUM_CM_PROB_V1 = CM_PROB_FAILED_DRIVER_ENTRY;
            /// <summary>
            /// NUM_CM_PROB_V9 is 0x3A, one above CM_PROB_GUEST_ASSIGNMENT_FAILED at 0x39. V1
            /// through V8 reuse existing problem codes as their values.
            /// </summary>
            private const uint NUM_CM_PROB_V2 = CM_PROB_SETPROPERTIES_FAILED;
            private const uint NUM_CM_PROB_V3 = CM_PROB_WAITING_ON_DEPENDENCY;
            private const uint NUM_CM_PROB_V4 = CM_PROB_UNSIGNED_DRIVER;
            private const uint NUM_CM_PROB_V5 = CM_PROB_USED_BY_DEBUGGER;
            private const uint NUM_CM_PROB_V6 = CM_PROB_DEVICE_RESET;
            private const uint NUM_CM_PROB_V7 = CM_PROB_CONSOLE_LOCKED;
            private const uint NUM_CM_PROB_V8 = CM_PROB_GUEST_ASSIGNMENT_FAILED;
            private const uint NUM_CM_PROB_V9 = 0x0000003A;

            //エラーメッセージ
            private const uint
                NO_ERROR = 0x00000000,
                ERROR_INVALID_DATA = 0x0000000D,    // dderror
                ERROR_NOT_CONTAINER = 0x000004B7,    // winerror
                ERROR_INVALID_PARAMETER = 0x00000057,    // winerror
                ERROR_NO_NETWORK = 0x000004BE,    // winerror
                ERROR_EXTENDED_ERROR = 0x000004C0,    // winerror
                ERROR_NO_MORE_ITEMS = 0x00000103;    // winerror

            /// <summary>
            /// cbSize must hold Marshal.SizeOf of this struct before enumeration, and
            /// SetupDiEnumDeviceInfo checks it. That is 32 bytes in a 64-bit process (4 + 16 + 4 +
            /// 8) and 28 in a 32-bit one, where Reserved is 4 bytes.
            /// </summary>
            private struct SP_DEVINFO_DATA
            {
                public Int32 cbSize;
                public Guid ClassGuid;
                public uint DevInst;
                public IntPtr Reserved;
            }

            //setupapi.dll
            [DllImport("setupapi.dll", SetLastError = true)]
            static extern Int32 SetupDiDestroyDeviceInfoList
                (
                    IntPtr DeviceInfoSet
                );

            /// <summary>
            /// Returns false once MemberIndex passes the last device, which is how the loop in
            /// GetDiEnumDeviceInfoErr ends.
            /// </summary>
            [DllImportAttribute("setupapi.dll",  SetLastError = true)]
            static extern bool SetupDiEnumDeviceInfo
                (
                     IntPtr DeviceInfoSet,
                     Int32 MemberIndex, 
                     ref SP_DEVINFO_DATA DeviceInterfaceData
                );

            /// <summary>
            /// With ALLCLASSES and no PRESENT flag, devices of every class are listed, including
            /// ones that are installed but not currently present.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true)]
            static extern IntPtr SetupDiGetClassDevs
                (
                    ref Guid ClassGuid,
                     [MarshalAsAttribute(UnmanagedType.LPStr)] string enumerator,
                    IntPtr hwndParent,
                    int Flags
                );

            /// <summary>
            /// The W form returns text properties as UTF-16, which is why descriptions are decoded
            /// with Encoding.Unicode. RequiredSize goes both ways: it reports the bytes needed or
            /// written.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true)]
            static extern bool SetupDiGetDeviceRegistryPropertyW
                (
                    IntPtr DeviceInfoSet,
                    [In] ref SP_DEVINFO_DATA DeviceInfoData,
                    uint Property,
                    out uint PropertyRegDataType,
                    [In] IntPtr PropertyBuffer,
                    uint PropertyBufferSize,
                    [In, Out] ref uint RequiredSize
                );

            /// <summary>
            /// GetDiEnumDeviceInfoErr
            /// </summary>
            /// <param name="err_List"></param>
            /// <returns></returns>
            public bool GetDiEnumDeviceInfoErr(ref List<DevErrST> err_List)
            {
                // bRet ends up as the last setupapi result. The catch below returns it, so an
                // exception can still report true if the last call before it had succeeded.
                bool bRet = false;                                  //処理結果
                // dwIndex is post-incremented in the enumeration call, so the first call asks for
                // device 0, the next for device 1, and so on.
                uint dwIndex = 0;                                   //デバイス列挙用
                IntPtr hDeviceInfoSet = IntPtr.Zero;                //デバイス情報セットのポインタ
                Guid pguidDevObj = Guid.Empty;                      //デバイスObjGUIDポインタ
                IntPtr pComponent = IntPtr.Zero;                    //参照コンポーネント

                // One 512-byte buffer is reused for every property read. A description longer than
                // 512 bytes would not fit.
                pComponent = Marshal.AllocHGlobal(512);             //構造体のメモリ確保
                // Cleared before the try, so a null list throws straight to the caller instead of
                // being reported in the list.
                err_List.Clear();                                   //クリア

                try
                {
                    //デバイス情報セットを返す。
                    hDeviceInfoSet = SetupDiGetClassDevs(ref pguidDevObj, null, IntPtr.Zero, (int)DIGCF.ALLCLASSES);
                    //デバイス情報(／情報セットのメンバー)
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                    //デバイス構造体のサイズ
                    deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                    uint uiRegDataType = 0;
                    uint uiBuffersize = 0;
                    // pProblemStatus is reused across devices and overwritten by each successful
                    // 4-byte read.
                    uint pProblemStatus = 0;

                    dwIndex = 0;
                    while (true)
                    {
                        //指定されたデバイス情報セットに属する、指定デバイスへの参照を取得
                        bRet = SetupDiEnumDeviceInfo(hDeviceInfoSet, (int)dwIndex++, ref deviceInfoData);
                        // Any false result from enumeration ends the loop, whether it means the
                        // end of the list or another error.
                        if (!bRet)
                        {
                            break;
                        }

                        //呼出元が指定したデバイスのプロパティが格納される変数
                        bRet = SetupDiGetDeviceRegistryPropertyW(hDeviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC, out uiRegDataType, IntPtr.Zero, 0, ref uiBuffersize);
                        // uiBuffersize now holds the size reported by the size-query call above,
                        // which passes no buffer and a length of 0. The managed copy is made that
                        // large.
                        byte[] pBuffer = new byte[uiBuffersize];

                        // The real read goes into the shared 512-byte block, passing the reported
                        // size as the block's length. On success uiBuffersize is set to the bytes
                        // written.
                        bRet = SetupDiGetDeviceRegistryPropertyW(hDeviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC, out uiRegDataType, pComponent, uiBuffersize, ref uiBuffersize);
                        if (bRet)
                        {
                            Marshal.Copy(pComponent, pBuffer, 0, (int)uiBuffersize);
                            // If the last Win32 error is ERROR_INVALID_DATA at this point, the
                            // whole enumeration stops instead of moving on to the next device.
                            if (Marshal.GetLastWin32Error() == ERROR_INVALID_DATA)
                            {
                                break;
                            }

                            // Bytes spelling 'Disk drive' followed by UTF-16 NULs decode to 'Disk
                            // drive' with trailing '\0' characters, and the TrimEnd below leaves
                            // 'Disk drive'.
                            string sMsg = Encoding.Unicode.GetString(pBuffer);
                            //デバイス名をTrim 
                            sMsg = sMsg.TrimEnd('\0');

                            //プロブレムコード
                            byte[] pStatus = new byte[4];
                            // The problem value comes from the ConfigFlags property, read as 4
                            // bytes. A nonzero value is reported, including values that match no
                            // CM_PROB constant.
                            bRet = SetupDiGetDeviceRegistryPropertyW(hDeviceInfoSet, ref deviceInfoData, SPDRP_CONFIGFLAGS, out uiRegDataType, pComponent, 4, ref uiBuffersize);
                            // When the 4-byte read fails, the device is skipped and nothing is
                            // added to the list for it.
                            if (bRet)
                            {
                                Marshal.Copy(pComponent, pStatus, 0, 4);
                                // BitConverter uses the machine byte order, little-endian on x86
                                // and x64, so the bytes 1C 00 00 00 give 28.
                                pProblemStatus = BitConverter.ToUInt32(pStatus,0);
                                if (pProblemStatus != 0)
                                {
                                    DevErrST d;
                                    d.DeviceName = sMsg;
                                    d.problemCode = pProblemStatus;
                                    // For a device named 'Disk drive' with value 28, this reads
                                    // 'ERR : Disk drive , STATUE = 28'.
                                    d.ErrMessage = "ERR : " + sMsg + " , STATUE = " + pProblemStatus.ToString();
                                    err_List.Add(d);
                                }
                                
                            }
                        }
                    }
                    // true means the enumeration ended, not that no problems were found. Problems
                    // are returned in err_List.
                    return true;
                }
                catch (Exception e)
                {
                    // A fatal entry with code 0 is appended, so the caller sees the exception text
                    // in the same list as the device problems.
                    DevErrST d;
                    d.DeviceName = "FATAL";
                    d.problemCode = 0;
                    d.ErrMessage = "FATAL ERROR : " + MethodBase.GetCurrentMethod().Name + " : " + e.Message;
                    err_List.Add(d);   // メッセージ登録
                    return bRet;
                }
                finally
                {
                    if (pComponent != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pComponent);
                    }
                    if (hDeviceInfoSet != IntPtr.Zero)
                    {
                        // Whenever a device list was obtained, it is destroyed here, including
                        // when the loop broke out early.
                        SetupDiDestroyDeviceInfoList(hDeviceInfoSet);
                    }
                }
                
            }//GetDiEnumDeviceInfoErr

            /// <summary>
            /// Problem Status用 チェッカー構造体
            /// </summary>
            public struct DevErrST
            {
                /// <summary>
                /// DeviceName is 'FATAL' and problemCode 0 for the entry added when an exception
                /// occurs.
                /// </summary>
                public string DeviceName;
                public UInt32 problemCode;
                public string ErrMessage;
            }


        }// public class MDiagDeviceMgr

        //
        // <DiskManeger>
        //
        private void _ParseDiskInfoFile(ref DiskExecInfo diskExecInfo, string filePath)
        {
            // Parsing writes into the caller's struct by ref, so a DiskExecInfo whose dictionary
            // already exists is cleared and refilled rather than replaced.
            if (diskExecInfo.diskInfos == null)
            {
                diskExecInfo.diskInfos = new Dictionary<int, DiskInfo>();
            }
            else
            {
                diskExecInfo.diskInfos.Clear();
            }

            // DiskInfo is a struct, so each #ModelStart starts a fresh value, and the dictionary
            // stores a copy of it at #ModelEnd.
            DiskInfo diskInfoTmp = new DiskInfo();

            bool inModel = false;
            bool inSmart = false;
            int diskNo = 0;
            // The file is read as blocks. #ModelStart begins a disk, and its "Key : Value"
            // lines fill the fields. A #SMART_START…#SMART_END part inside the block fills the
            // attribute table, and #ModelEnd stores the disk under the number from its "No"
            // line.
            foreach (var line in File.ReadLines(filePath))
            {
                // Markers are matched with StartsWith, so any text after the marker on the same
                // line is ignored.
                if (line.StartsWith("#ModelStart"))
                {
                    // The attribute table is created at each #ModelStart, so one disk's SMART rows
                    // never mix with the previous disk's.
                    inModel = true;
                    diskInfoTmp = new DiskInfo();
                    diskInfoTmp.SmartAttributes = new Dictionary<int, SmartAttribute>();
                    // continue skips the key and SMART handling, so marker lines are never parsed
                    // as data.
                    continue;
                }
                else if (line.StartsWith("#ModelEnd"))
                {
                    // inModel is cleared, so key lines after #ModelEnd and before the next
                    // #ModelStart are ignored.
                    inModel = false;
                    // A disk with no "No" line is stored under the previous disk's number, or
                    // 0 for the first. A repeated number throws, and EgMDiagExecute_DiskInfo
                    // then returns -1.
                    diskExecInfo.diskInfos.Add(diskNo, diskInfoTmp);
                    continue;
                }
                else if (line.StartsWith("#SMART_START"))
                {
                    // #SMART_START only sets the flag; it does not check that a model block is
                    // open.
                    inSmart = true;
                    continue;
                }
                else if (line.StartsWith("#SMART_END"))
                {
                    // Leaving the SMART part returns to key parsing if the model block is still
                    // open.
                    inSmart = false;
                    continue;

                }
                else
                {
                    // Lines before the first #ModelStart, between blocks, or inside a SMART part
                    // are not read as keys.
                    if (inModel == true && inSmart == false)
                    {
                        // The separator is space-colon-space, so values that contain a plain
                        // colon stay whole. Lines with any other number of parts are skipped.
                        string[] ary = line.Split(new string[] { " : " }, StringSplitOptions.None);
                        // For example, 'Disk Size : 500.1 GB' splits into 'Disk Size' and '500.1
                        // GB', while a line holding ' : ' twice gives three parts and is dropped.
                        if (ary.Length != 2) continue;

                        // Both sides are trimmed, so extra spacing around the separator does not
                        // change the key or the value.
                        string type = ary[0].Trim();
                        string value = ary[1].Trim();

                        // The switch matches case-sensitively, and keys must equal the tool's
                        // labels exactly. Unknown keys fall to default and are ignored.
                        switch (type)
                        {
                            case "No":
                                diskInfoTmp.No = value;
                                // int.Parse throws on a non-numeric No value. The exception leaves
                                // this method, and EgMDiagExecute_DiskInfo returns -1.
                                diskNo = int.Parse(value);
                                break;
                            case "Model":
                                diskInfoTmp.Model = value;
                                break;
                            case "Firmware":
                                diskInfoTmp.Firmware = value;
                                break;
                            case "Serial Number":
                                diskInfoTmp.SerialNumber = value;
                                break;
                            case "Disk Size":
                                diskInfoTmp.DiskSize = value;
                                break;
                            case "Buffer Size":
                                diskInfoTmp.BufferSize = value;
                                break;
                            case "Queue Depth":
                                diskInfoTmp.QueueDepth = value;
                                break;
                            // The label includes the '#' character, so only the exact text '# of
                            // Sectors' matches.
                            case "# of Sectors":
                                diskInfoTmp.NumberOfSectors = value;
                                break;
                            case "Rotation Rate":
                                diskInfoTmp.RotationRate = value;
                                break;
                            case "Interface":
                                diskInfoTmp.Interface = value;
                                break;
                            case "Major Version":
                                diskInfoTmp.MajorVersion = value;
                                break;
                            case "Minor Version":
                                diskInfoTmp.MinorVersion = value;
                                break;
                            case "Transfer Mode":
                                diskInfoTmp.TransferMode = value;
                                break;
                            case "Power On Hours":
                                diskInfoTmp.PowerOnHours = value;
                                break;
                            case "Power On Count":
                                diskInfoTmp.PowerOnCount = value;
                                break;
                            case "Host Writes":
                                diskInfoTmp.HostWrites = value;
                                break;
                            case "Temperature":
                                diskInfoTmp.Temperature = value;
                                break;
                            case "Health Status":
                                diskInfoTmp.HealthStatus = value;
                                break;
                            case "Features":
                                diskInfoTmp.Features = value;
                                break;
                            case "APM Level":
                                diskInfoTmp.APMLevel = value;
                                break;
                            case "AAM Level":
                                diskInfoTmp.AAMLevel = value;
                                break;
                            case "Drive Letter":
                                diskInfoTmp.DriveLetter = value;
                                break;
                            default:
                                break;
                        }
                    }

                    // SMART rows are handled whenever inSmart is set, and each one is added to the
                    // attribute table of the disk currently being built.
                    if (inSmart == true)
                    {
                        // SMART rows are split on whitespace. The first column is a hex ID,
                        // for example "0A" gives 10. Leading underscores are removed from the
                        // first five columns, and words from the seventh column on make up the
                        // name. The header row, whose ID is "ID", is skipped.
                        string[] ary = Regex.Split(line.Trim(), @"\s+");
                        // Rows with fewer than six columns, such as blank lines or separators, are
                        // skipped.
                        if (ary.Length >= 6)
                        {
                            // For example, the row '05 _0 _100 _100 _10 000000000000 Reallocated
                            // Sectors Count' gives ID 5, Status '0', Cur '100', Wor '100', Thr
                            // '10', the raw value as printed, and the name from the remaining
                            // words.
                            string id = ary[0].TrimStart('_');
                            if (id != "ID")
                            {
                                // A first column that is not valid hex makes int.Parse throw,
                                // which ends parsing and makes EgMDiagExecute_DiskInfo return -1.
                                SmartAttribute smartAttribute = new SmartAttribute
                                {
                                    ID = int.Parse(id, System.Globalization.NumberStyles.HexNumber),
                                    Status = ary[1].TrimStart('_'),
                                    Cur = ary[2].TrimStart('_'),
                                    Wor = ary[3].TrimStart('_'),
                                    Thr = ary[4].TrimStart('_'),
                                    RawValues = ary[5],
                                    AttributeName = String.Join(" ", ary.Skip(6))
                                };
                                // A repeated ID within one disk throws on Add. That also ends
                                // parsing and makes EgMDiagExecute_DiskInfo return -1.
                                diskInfoTmp.SmartAttributes.Add(smartAttribute.ID, smartAttribute);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// diskNo is the number read from a block's No line. Id is the decimal form of the hex
        /// attribute ID, such as 5 for the row '05'.
        /// </summary>
        public bool EgMDiagGetSMARTValue(DiskExecInfo diskExecInfo, Int32 diskNo, int Id, ref Byte value, ref Byte status)
        {
            value = 0;
            // Status starts as 4 and value as 0, and both keep those values whenever false is
            // returned before parsing.
            status = 4;
            try
            {
                if (diskExecInfo.diskInfos != null && diskExecInfo.diskInfos.ContainsKey(diskNo))
                {
                    DiskInfo tmp = diskExecInfo.diskInfos[diskNo];
                    // Id must match a key built from the hex column, so attribute 0C is looked up
                    // as 12.
                    if (tmp.SmartAttributes.ContainsKey(Id) == true)
                    {
                        // Cur and Status are parsed as bytes. A value outside 0–255 or a
                        // non-numeric value throws, and the method returns false.
                        value = Byte.Parse(tmp.SmartAttributes[Id].Cur);
                        status = Byte.Parse(tmp.SmartAttributes[Id].Status);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// value is 'N/A' unless the disk number is found in the dictionary.
        /// </summary>
        public bool EgMDiagGetSMARTDiskName(DiskExecInfo diskExecInfo, Int32 diskNo, ref string value)
        {
            value = "N/A";
            try
            {
                if (diskExecInfo.diskInfos != null && diskExecInfo.diskInfos.ContainsKey(diskNo))
                {
                    DiskInfo tmp = diskExecInfo.diskInfos[diskNo];
                    // Model is null when the block had no Model line, so value can come back null
                    // together with true.
                    value = tmp.Model;
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs DiskInfo64.exe with /CopyExit, waits for it to finish, then parses DiskInfo.txt
        /// into diskExecInfo. Both names are relative: the executable is found by the usual process
        /// search, and the text file is read from the working directory.
        /// </summary>
        public int EgMDiagExecute_DiskInfo(ref DiskExecInfo diskExecInfo)
        {
            try
            {

                String outputfilename = "DiskInfo.txt";
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = @"DiskInfo64.exe";
                info.Arguments = "/CopyExit";

                // The RunAs verb takes effect only with UseShellExecute true. With false it is
                // ignored, and the tool runs with the current rights.
                info.Verb = "RunAs";
                info.UseShellExecute = false;

               // The using block disposes the Process object after parsing. Disposing it does not
               // stop the tool, which has already exited by then.
               using (Process process = System.Diagnostics.Process.Start(info))
                {
                    if (process != null)
                    {
                        // The method waits for the tool to exit because the output file is read
                        // right after. The file name is relative, so it resolves against the
                        // current working directory.
                        process.WaitForExit();

                        _ParseDiskInfoFile(ref diskExecInfo, outputfilename);
                    }
                    else
                    {
                        // A start that fails because the executable is missing throws instead of
                        // returning null, and the catch below turns that into -1.
                        return EGDEFINE.EDGE_FAILED_TO_START_PROCESS;
                    }
                }

                    // 0 means the tool exited and its output was parsed. The tool's own exit code
                    // is not checked, and a missing output file throws in the parser and gives -1.
                    return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        ////////////////////////////////////////////////////////////////////
        // Windows性能カウンタ   CategoryName()
        ////////////////////////////////////////////////////////////////////
        //オブジェクト一覧表示：
        // powershell  [System.Diagnostics.PerformanceCounterCategory]::GetCategories() | Sort
        private string _GetPfmCntName(string categoryName, string counterName, string instanceName)
        {
            // Builds the registry key. With an instance, "Processor", "% Processor Time" and
            // "_Total" give "Processor(_Total)\% Processor Time"; without one the parentheses are
            // left out.
            if (categoryName.Length == 0 || counterName.Length == 0)
            {
                // An empty category or counter yields an empty key. The public callers reject
                // those inputs before getting here.
                return "";
            }

            string counterName_All = "";
            // The key is rebuilt on each call, so it depends only on the three parts passed in.
            if (instanceName.Length == 0)
            {
                // Without an instance, 'Memory' and 'Available MBytes' give 'Memory\Available
                // MBytes'.
                counterName_All = categoryName + "\\" + counterName;
            }
            else
            {
                counterName_All = categoryName + "(" + instanceName + ")" + "\\" + counterName;
            }

            return counterName_All;
        }

        /// <summary>
        /// パフォーマンスカウンタを、指定した名称で登録、以降のパフォーマンスカウンタ取得処理は、この名称で取得できます
        /// </summary>
        public int EgMDiagExecute_PfmCntAdd(string categoryName, string counterName, string instanceName)
        {
            try
            {
                // A null name throws on .Length and is caught, giving -1 rather than
                // EDGE_WRAP_PARAM_INVALID.
                if (categoryName.Length == 0 || counterName.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                string counterName_All = _GetPfmCntName(categoryName, counterName, instanceName);
                // The built key is passed along, so the counter is stored under the same string
                // that the matching Get overload will build.
                return EgMDiagExecute_PfmCntAdd(counterName_All, categoryName, counterName, instanceName);
            }
            catch (Exception)
            {
                return -1;
            }
        }
        public int EgMDiagExecute_PfmCntAdd(string counterName_All, string categoryName, string counterName, string instanceName)
        {
            try
            {
                // counterName_All is used as the key as given, with no trimming, unlike in the
                // one-string overload.
                if (counterName_All.Length == 0 || categoryName.Length == 0 || counterName.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                // Setting the names does not check that the counter exists. An unknown category or
                // counter throws only on the first NextValue, where EgMDiagExecute_PfmCntGet
                // returns -1.
                System.Diagnostics.PerformanceCounter pPCounter = new System.Diagnostics.PerformanceCounter();

                pPCounter.CategoryName = categoryName;
                pPCounter.CounterName = counterName;
                // An empty instance name is used for categories that have a single instance.
                pPCounter.InstanceName = instanceName;

                // Dictionary.Add throws on a key that is already there, so adding the same counter
                // twice returns -1.
                PCounterDic.Add(counterName_All, pPCounter);

                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// For '\Processor(_Total)\% Processor Time' the leading backslash is removed, and the
        /// split gives 'Processor(_Total)' and '% Processor Time'. The first part then yields
        /// category 'Processor' and instance '_Total'.
        /// </summary>
        public int EgMDiagExecute_PfmCntAdd(string counterName_All)
        {
            try
            {
                if (counterName_All.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                //先頭の'\'を削除
                string counterName_TrimKey = counterName_All.TrimStart('\\');

                //ツリーに分割 obj\obj2(obj3)\obj4 ⇒ obj\ obj2(obj3)\ obj4
                string[] counterNameArr = counterName_TrimKey.Split(new char[] { '\\' }, 2);
                // Split stops after two parts, so a counter name that itself holds a backslash
                // stays whole. A string with no backslash gives one part and is rejected.
                if (counterNameArr.Length != 2)
                {
                    //無効なパフォーマンスカウンタ名が指定されました。
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                string categoryObjString = counterNameArr[0];
                // Everything after the first backslash becomes the counter name.
                string counterName = counterNameArr[1];

                //counterNameの整合性チェック
                int startIndex = categoryObjString.IndexOf('(');
                // Only the first '(' and the first ')' are used, so an instance name that holds
                // parentheses is cut at the first ')'.
                int endIndex = categoryObjString.IndexOf(')');

                //バラす(カテゴリと、インスタンス名)
                String categoryName = (startIndex > -1) ? categoryObjString.Substring(0, startIndex) : categoryObjString;
                // With no "(instance)" part, the instance is empty, as in the string overloads.
                String instanceName = (startIndex > -1 && endIndex > startIndex) ? categoryObjString.Substring((startIndex + 1), (endIndex - startIndex) - 1) : "";

                System.Diagnostics.PerformanceCounter pPCounter = new System.Diagnostics.PerformanceCounter();

                pPCounter.CategoryName = categoryName;
                pPCounter.CounterName = counterName;
                pPCounter.InstanceName = instanceName;

                // The key is the trimmed string, so a later Get with or without the leading
                // backslashes finds the same counter.
                PCounterDic.Add(counterName_TrimKey, pPCounter);

                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Builds the same key as the matching Add overload, so the three parts must be given
        /// exactly as they were when the counter was added.
        /// </summary>
        public int EgMDiagExecute_PfmCntGet(string categoryName, string counterName, string instanceName, ref float refValue)
        {
            try
            {
                if (categoryName.Length == 0 || counterName.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                // An empty instance builds a key without parentheses, matching a counter added
                // without an instance.
                string counterName_All = _GetPfmCntName(categoryName, counterName, instanceName);
                return EgMDiagExecute_PfmCntGet(counterName_All, ref refValue);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Lookups strip leading backslashes the same way as EgMDiagExecute_PfmCntAdd(string).
        /// </summary>
        public int EgMDiagExecute_PfmCntGet(string counterName_All, ref float refValue)
        {
            try
            {
                if (counterName_All.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                //先頭の'\'を削除
                string counterName_TrimKey = counterName_All.TrimStart('\\');

                //未登録チェック
                if (false == PCounterDic.ContainsKey(counterName_TrimKey))
                {
                    // A counter that was never added returns EDGE_WRAP_PARAM_INVALID; it is not
                    // created on demand.
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                //現在の値の取得
                refValue = PCounterDic[counterName_TrimKey].NextValue();

                // For a rate counter such as % Processor Time, NextValue returns 0 on its first
                // call, since it needs two samples. Later calls give the value over the time since
                // the previous call.
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Disposes every counter before emptying the dictionary, so the same keys can be added
        /// again afterward without a duplicate-key failure.
        /// </summary>
        public void EgMDiagExecute_PfmCntClear()
        {
            foreach (System.Diagnostics.PerformanceCounter pPCounter in PCounterDic.Values)
            {
                pPCounter.Dispose();
            }
            PCounterDic.Clear();
        }

        /// <summary>
        /// MtnGather.exeの呼び出し
        /// 例: MtnGather.exe -d=.\ -s=.\MtnGatherListStop.txt
        /// </summary>
        public int EgGatherExecute(string outputDirPath,string listPath)
        {
            try
            {
                String strOption = "";
                String strOption2 = "";

                // A null path throws on .Length and gives -1 rather than EDGE_WRAP_PARAM_INVALID.
                if (listPath.Length == 0 || outputDirPath.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                // For the output folder .\ the option becomes -d=".\\", so the trailing backslash
                // does not escape the closing quote.
                strOption = "-d=" + QuoteArgument(outputDirPath);               //出力先
                strOption2 = "-s=" + QuoteArgument(listPath);               //リストファイル

                // The Process object is disposed when the method returns, but the started tool
                // keeps running.
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "MtnGather.exe";
                    // The two options are joined with a single space, and each is already quoted
                    // as one argument.
                    process.StartInfo.Arguments = strOption + " " + strOption2;
                    // The process is started and not waited for. A return of 0 means only that it
                    // launched.
                    bool isSuccess = process.Start();
                    // Start returns false only when no new process was started. A missing
                    // MtnGather.exe throws instead, and the catch below turns it into -1.
                    if (!isSuccess)
                    {
                        return EGDEFINE.EDGE_FAILED_TO_START_PROCESS;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        //コマンドライン引数として1つの値になるように引用符で囲む
        private static string QuoteArgument(string value)
        {
            // Embedded quotes are removed, and trailing backslashes are doubled so the closing
            // quote is not escaped. For example, C:\out\ becomes "C:\out\\".
            string text = value.Replace("\"", "");
            // trailing counts the backslashes at the end, so 'C:\out' has none and is only wrapped
            // in quotes.
            int trailing = text.Length - text.TrimEnd('\\').Length;
            return "\"" + text + new string('\\', trailing) + "\"";
        }

        private static bool setDllLocation()
        {

            // The folder of this assembly is tried first. The RTEDGE environment variable is used
            // only if eghgapiWin.dll is not next to it. This must run before the first P/Invoke
            // call, which is why the constructor calls it.
            string dllLocation = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GetDirectoryName returns the folder without a trailing backslash, so one is added
            // before the file name.
            string edgeEnv = dllLocation + @"\eghgapiWin.dll";

            //アセンブリ下に、eghgapiWin.dllが存在する
            if (System.IO.Directory.Exists(dllLocation) && System.IO.File.Exists(edgeEnv))
            {
                // SetDllDirectory changes the DLL search path for the whole process, and a later
                // call replaces the folder set by an earlier one.
                SetDllDirectory(dllLocation);
                return true;
            }

            // A missing variable gives null, and Directory.Exists(null) returns false, so the
            // method falls through to return false.
            dllLocation = System.Environment.GetEnvironmentVariable("RTEDGE");

            //環境変数RTEDGEのディレクトリが存在する
            if (System.IO.Directory.Exists(dllLocation))
            {
                // Here only the folder's existence is checked, not whether eghgapiWin.dll is
                // inside it.
                SetDllDirectory(dllLocation);
                return true;
            }

            return false;
        }

        //システム設定・関数
        /// <summary>
        /// システム設定
        /// </summary>
        /// <param name="sysconfig"></param>
        /// <returns></returns>
        public int _EgSysDefSetting(EDGESYSTEMCONFIG sysconfig)
        {
            // Sends a system configuration to the native side without going through EgInit. The
            // caller passes EDGE_SYSTEMCONFIG_DEFAULT or its own values.
            int ret = -1;
            IntPtr p_sysconfig = IntPtr.Zero;
            try
            {
                EGFW = new edge_FW();
                
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // Fourteen UInt32 fields make a 56-byte block.
                    p_sysconfig = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EDGESYSTEMCONFIG)));
                }
                EGFW.PrintLog("DBG", "Start System Settings");
                Marshal.StructureToPtr(sysconfig, p_sysconfig, false);
                // The native return code is returned unchanged. Unlike EgInit, no framework
                // initialization follows.
                ret = _C__EgSysDefSetting(p_sysconfig);

                if(ret != 0)
                {
                    EGFW.PrintLog("ERR", "Win EgSysDefSetting ret = {0}", ret.ToString());
                }
                EGFW.PrintLog("DBG", "End System Settings"); 
                return ret;
            }
            catch (Exception e)
            {
                edge_FW._PrintSysLog("N/A", "FER", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return ret;
            }
            finally
            {
                if (p_sysconfig != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p_sysconfig);
                }
                edge_FW._PrintSysLog("N/A", "DBG", "End System Settings");
            }
        }

        //Tag関数
        public int EgTagInit(UInt32 NumMax)
        {
            int ret = -1;
            try
            {
                // A count of zero is rejected here without a native call; any other count is
                // passed through.
                if (NumMax == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }
                ret = _C_EgTagInit(NumMax);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// A null name or source throws on .Length and returns -1. The comment string is not
        /// length-checked.
        /// </summary>
        public int EgTagCreate(string stName, UInt16 Type, UInt16 Size, string stSource, string stComment)
        {
            int ret = -1;
            try
            {
                // The limits here are 48 characters for a name and 512 for a source, matching the
                // 49- and 513-byte buffers used when these properties are read back. The same
                // bounds are used in the Ex, Sp and Segment creates.
                if (stName.Length > 48 || stSource.Length > 512)
                {
                    // EDGE_WRAP_PARAM_INVALID is returned before any native call is made.
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }
                ret = _C_EgTagCreate(stName, Type, Size, stSource, stComment);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// Same checks as EgTagCreate; the native Ex call takes no size argument.
        /// </summary>
        public int EgTagCreateEx(string stName, UInt16 Type, string stSource, string stComment)
        {
            int ret = -1;
            try
            {
                if (stName.Length > 48 || stSource.Length > 512)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }
                ret = _C_EgTagCreateEx(stName, Type, stSource, stComment);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// regName receives the registered name only when the call returns 0. isLink is passed by
        /// ref, so the native side can set it on any outcome.
        /// </summary>
        public int EgTagCreateSp(string stName, UInt16 Type, string stSource, string stComment, ref Object regName, ref UInt16 isLink)
        {
            int ret = -1;
            IntPtr p_Buffer = IntPtr.Zero;

            try
            {
                if (stName.Length > 48 || stSource.Length > 512)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                // The registered name comes back in a 49-byte buffer, enough for the 48-character
                // limit plus NUL.
                int nBuffLen = 49;
                // The registered name is decoded as a String value, so on success regName holds a
                // string.
                EGDEFINE.egTagDataType enDataType = EGDEFINE.egTagDataType.String;

                // バッファメモリ確保
                // Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    p_Buffer = Marshal.AllocCoTaskMem(nBuffLen);
                }

                // バッファメモリサイズ判定
                if (p_Buffer != IntPtr.Zero)
                {
                    // The buffer length is passed as dwSize, so the native side knows it may write
                    // at most 49 bytes.
                    ret = _C_EgTagCreateSp(stName, Type, stSource, stComment, p_Buffer, (UInt32)nBuffLen, ref isLink);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[nBuffLen];

                        // Buffer string
                        Marshal.Copy(p_Buffer, byBuffer, 0, nBuffLen);

                        // Object type
                        regName = egCommonFunc.GetTagAnyData(byBuffer, enDataType, 0);
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                // バッファメモリ解放 Free memory
                if (p_Buffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p_Buffer);
                }
            }
        }
        /// <summary>
        /// 書き込みデータをバイト配列に変換する
        /// </summary>
        /// <param name="convertOutData"></param>
        /// <param name="outByte"></param>
        private void fnConvertOutByteData(Object convertOutData, out Byte[] outByte)
        {
            // Strings become ASCII bytes plus a NUL, and byte arrays pass as they are. Any other
            // value goes to BitConverter.GetBytes, with the overload picked at run time through
            // dynamic: an int gives 4 bytes and a double 8, in machine byte order. A type with no
            // overload, such as decimal, throws and the calling wrapper returns -1.
            if (convertOutData is string)
            {
                // Strings are written as ASCII with one added NUL, so "AB" becomes 3 bytes.
                // Characters outside ASCII become '?'.
                outByte = Encoding.ASCII.GetBytes((string)convertOutData);

                //Insert NULL for char end
                Array.Resize(ref outByte, outByte.Length + 1);
                outByte[outByte.Length - 1] = 0;
            }
            else if (convertOutData is byte[])
            {
                // The array is used without copying or adding a terminator, so its length is
                // exactly what gets written.
                outByte = (byte[])convertOutData;
            }
            else
            {
                //other
                outByte = BitConverter.GetBytes((dynamic)convertOutData);
            }
        }
        /// <summary>
        /// The byte count sent comes from the value's form, not from the tag's declared size: an
        /// int always sends 4 bytes.
        /// </summary>
        public int EgTagWrite(string name, Object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                byte[] bTemp;

                //Convertクラスメソッドで変換する
                fnConvertOutByteData(value, out bTemp);
                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // Marshal.SizeOf(Byte) is 1, so the block is exactly bTemp.Length bytes.
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Byte)) * bTemp.Length);
                }
                //バイト配列の書き込み
                Marshal.Copy(bTemp, 0, pIntPtr, (Marshal.SizeOf(typeof(Byte)) * bTemp.Length));

                // The length is cast to UInt16, so data longer than 65535 bytes is sent with a
                // wrapped size.
                ret = _C_EgTagWrite(name, pIntPtr, (UInt16)(Marshal.SizeOf(typeof(Byte)) * bTemp.Length));

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Converts the value the same way as EgTagWrite, but the tag is chosen by index instead of
        /// name.
        /// </summary>
        public int EgTagWriteByIndex(EGOBJINDEX index, Object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;

            try
            {
                //Convertクラスメソッドで変換する
                byte[] bTemp;
                this.fnConvertOutByteData(value, out bTemp);
                //構造体のメモリ確保
                int StructureSize = Marshal.SizeOf(typeof(Byte)) * bTemp.Length;
                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(StructureSize);
                    // The index gets its own 8-byte block because the native call takes it by
                    // pointer.
                    pIntPtr2 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                }
                //Buffer Copy
                Marshal.Copy(bTemp, 0, pIntPtr, StructureSize);
                Marshal.StructureToPtr(index, pIntPtr2, false);

                ret = _C_EgTagWriteByIndex(pIntPtr2, pIntPtr, (UInt16)StructureSize);

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        /// <summary>
        /// entry is passed through unchanged. EgTagGetProperty with the Entry property returns a
        /// pointer of this form.
        /// </summary>
        public int EgTagWriteByEntry(IntPtr entry, Object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                //Convertクラスメソッドで変換する
                byte[] bTemp;
                this.fnConvertOutByteData(value, out bTemp);
                //構造体のメモリ確保
                int StructureSize = Marshal.SizeOf(typeof(Byte)) * bTemp.Length;
                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(StructureSize);
                }
                //Buffer Copy
                Marshal.Copy(bTemp, 0, pIntPtr, StructureSize);

                // The size is worked out again from bTemp.Length, which gives the same value as
                // StructureSize.
                ret = _C_EgTagWriteByEntry(entry, pIntPtr, (UInt16)(Marshal.SizeOf(typeof(Byte)) * bTemp.Length));

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Each call makes three native calls: Size, Type, then the read itself, so the tag is
        /// looked up by name three times.
        /// </summary>
        public int EgTagRead(string stName, ref Object value,Boolean byteF = false)
        {
            int ret = -1;
            IntPtr p_Buffer= IntPtr.Zero;

            try
            {
                Object tagSize = null;
                // The size is read first so the buffer equals the tag's stored size. The type is
                // read next so the bytes can be turned into the right .NET type unless byteF asks
                // for raw bytes.
                ret = this.EgTagGetProperty(stName, "Size", ref tagSize);//Size
                // A failed Size read returns its code before any buffer is allocated.
                if (ret != 0)
                {
                    return ret;
                }
                // The unboxing cast succeeds only if the boxed Size value is exactly a UInt16. Any
                // other type throws, and the method returns -1.
                UInt16 StructureSize = (UInt16)tagSize;

                // The same object variable is reused for the type, so the size must be taken out
                // before this call overwrites it.
                ret = this.EgTagGetProperty(stName, "Type", ref tagSize);
                if (ret != 0)
                {
                    return ret;
                }
                UInt16 tagType = (UInt16)tagSize;

                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    p_Buffer = Marshal.AllocCoTaskMem(StructureSize);
                }
                // StructureSize is passed as the buffer length, so the read asks for the tag's
                // whole stored size.
                ret = _C_EgTagRead(stName,p_Buffer, StructureSize);
                if (ret == 0)
                {
                    byte[] tagDateBuffer = new byte[StructureSize];

                    Marshal.Copy(p_Buffer, tagDateBuffer, 0, StructureSize);
                    if (byteF)
                    {
                        // With byteF set, the caller gets the raw bytes, as many as the tag's
                        // Size, with no type conversion.
                        value = tagDateBuffer;
                    }
                    else
                    {
                        // The Type property value is cast to egTagDataType, so its numbering must
                        // match that enum for the conversion to pick the right .NET type.
                        value = egCommonFunc.GetTagAnyData(tagDateBuffer, (EGDEFINE.egTagDataType)tagType, 0);
                    }
                }
                return ret;
            }
            catch
            {

                return ret;
            }
            finally
            {
                if (p_Buffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p_Buffer);
                }
            }
        }
        /// <summary>
        /// The index is marshalled into a new block for each of the three calls: two property reads
        /// and the data read.
        /// </summary>
        public int EgTagReadByIndex(EGOBJINDEX index, ref Object value, Boolean byteF = false)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;

            try
            {
                Object tagSize = null;
                ret = this.EgTagGetPropertyByIndex(index, "Size", ref tagSize);//Size
                if (ret != 0)
                {
                    return ret;
                }
                UInt16 StructureSize = (UInt16)tagSize;

                ret = this.EgTagGetPropertyByIndex(index, "Type", ref tagSize);
                if (ret != 0)
                {
                    return ret;
                }
                UInt16 tagType = (UInt16)tagSize;

                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr2 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    pIntPtr = Marshal.AllocCoTaskMem(StructureSize);
                }
                Marshal.StructureToPtr(index, pIntPtr2, false);

                ret = _C_EgTagReadByIndex(pIntPtr2, pIntPtr, StructureSize);
                if (ret == 0)
                {
                    byte[] tagDateBuffer = new byte[StructureSize];

                    Marshal.Copy(pIntPtr, tagDateBuffer, 0, StructureSize);
                    if (byteF)
                    {
                        value = tagDateBuffer;
                    }
                    else
                    {
                        value = egCommonFunc.GetTagAnyData(tagDateBuffer, (EGDEFINE.egTagDataType)tagType, 0);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        /// <summary>
        /// Same three steps as EgTagRead, with the tag selected by entry pointer each time.
        /// </summary>
        public int EgTagReadByEntry(IntPtr entry, ref Object value, Boolean byteF = false)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            try
            {
                Object tagSize = null;
                ret = this.EgTagGetPropertyByEntry(entry, "Size", ref tagSize);//Size
                if (ret != 0)
                {
                    return ret;
                }
                UInt16 StructureSize = (UInt16)tagSize;

                ret = this.EgTagGetPropertyByEntry(entry, "Type", ref tagSize);
                if (ret != 0)
                {
                    return ret;
                }
                UInt16 tagType = (UInt16)tagSize;

                //Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(StructureSize);
                }

                ret = _C_EgTagReadByEntry(entry, pIntPtr, StructureSize);
                if (ret == 0)
                {
                    byte[] tagDateBuffer = new byte[StructureSize];

                    Marshal.Copy(pIntPtr, tagDateBuffer, 0, StructureSize);
                    if (byteF)
                    {
                        value = tagDateBuffer;
                    }
                    else
                    {
                        value = egCommonFunc.GetTagAnyData(tagDateBuffer, (EGDEFINE.egTagDataType)tagType, 0);
                    }
                }
                return ret;
            }

            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        public int EgTagGetProperty(string stTagName, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            Int32 m_type = 0;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;

            try
            {
                //sName separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // The buffer size depends on the property. Type and Size take 2 bytes. Comment
                    // and Name take 49 (48 characters plus NUL). Address and Source take 513. Hash
                    // and Entry are read as whole structures. An unknown name allocates nothing
                    // and returns -1 without a native call.
                    if (String.Compare(stPropName, "Type", true) == 0 || String.Compare(stPropName, "Size", true) == 0)
                    {
                        // Both Type and Size are read as a 2-byte UInt16 value.
                        m_size = Marshal.SizeOf(typeof(UInt16));
                        type = EGDEFINE.egTagDataType.UInt16;
                    }
                    else if (String.Compare(stPropName, "Comment", true) == 0)
                    {
                        // 49 matches the 48-character name limit checked in EgTagCreate, plus the
                        // terminating NUL.
                        m_size = 49;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Address", true) == 0 || String.Compare(stPropName, "Source", true) == 0)
                    {
                        m_size = 513;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        // Name and Comment share the 49-byte width.
                        m_size = 49;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Hash", true) == 0)
                    {
                        // Hash and Entry allocate here directly and set m_type, so the generic
                        // allocation below skips them.
                        pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HASHCODE)));
                        m_size = Marshal.SizeOf(typeof(HASHCODE));
                        m_type = 1;
                    }
                    else if (String.Compare(stPropName, "Entry", true) == 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(IntPtr)));
                        // The size of IntPtr follows the process: 4 bytes in 32-bit and 8 in
                        // 64-bit, so the Entry value has the native pointer width.
                        m_size = Marshal.SizeOf(typeof(IntPtr));
                        m_type = 2;
                    }

                    // Only names with a size and m_type 0 get a block here. Unknown names leave
                    // pIntPtr zero.
                    if (m_size > 0 && m_type == 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(m_size);
                    }
                }
                // No block means an unrecognized property name, and ret stays -1 without a native
                // call.
                if (pIntPtr != IntPtr.Zero)
                {
                    // Property names are matched ignoring case here, but the native side receives
                    // the caller's original spelling.
                    ret = _C_EgTagGetProperty(stTagName, stPropName, pIntPtr, (UInt32)m_size);
                    if (ret == 0)
                    {
                        switch (m_type)
                        {
                            // Case 0 covers the fixed-size properties, converted by
                            // egCommonFunc.GetTagAnyData using the type chosen above.
                            case 0:
                                byte[] byBuffer = new byte[m_size];

                                //Buffer
                                Marshal.Copy(pIntPtr, byBuffer, 0, m_size);
                                //Object type
                                value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                                break;
                            case 1:
                                // The 16-byte block is read as a HASHCODE and boxed into value.
                                value = (HASHCODE)Marshal.PtrToStructure(pIntPtr, typeof(HASHCODE));
                                break;
                            case 2:
                                // This IntPtr has the form that the ByEntry methods take as their
                                // entry argument.
                                value = (IntPtr)Marshal.PtrToStructure(pIntPtr, typeof(IntPtr));
                                break;
                            default:
                                break;
                        }
                    }
                }
                return ret;
            }

            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Same property table as EgTagGetProperty. The result buffer is pIntPtr2, while pIntPtr
        /// holds the marshalled index.
        /// </summary>
        public int EgTagGetPropertyByIndex(EGOBJINDEX index, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;
            Int32 m_type = 0;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //sName separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    if (String.Compare(stPropName, "Type", true) == 0 || String.Compare(stPropName, "Size", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt16));
                        type = EGDEFINE.egTagDataType.UInt16;
                    }
                    else if (String.Compare(stPropName, "Comment", true) == 0)
                    {
                        m_size = 49;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Address", true) == 0 || String.Compare(stPropName, "Source", true) == 0)
                    {
                        m_size = 513;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 49;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Hash", true) == 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HASHCODE)));
                        m_size = Marshal.SizeOf(typeof(HASHCODE));
                        m_type = 1;
                    }
                    else if (String.Compare(stPropName, "Entry", true) == 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(IntPtr)));
                        m_size = Marshal.SizeOf(typeof(IntPtr));
                        m_type = 2;
                    }

                    if (m_size > 0 && m_type == 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(m_size);
                    }
                    // The index block is allocated for every name, even unknown ones, and the
                    // finally frees it either way.
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    Marshal.StructureToPtr(index, pIntPtr, false);
                }

                if (pIntPtr2 != IntPtr.Zero)
                {
                    ret = _C_EgTagGetPropertyByIndex(pIntPtr, stPropName, pIntPtr2, (UInt32)m_size);
                    if (ret == 0)
                    {
                        switch (m_type)
                        {
                            case 0:
                                byte[] byBuffer = new byte[m_size];

                                //Buffer
                                Marshal.Copy(pIntPtr2, byBuffer, 0, m_size);
                                //Object type
                                value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                                break;
                            case 1:
                                value = (HASHCODE)Marshal.PtrToStructure(pIntPtr2, typeof(HASHCODE));
                                break;
                            case 2:
                                value = (IntPtr)Marshal.PtrToStructure(pIntPtr2, typeof(IntPtr));
                                break;
                            default:
                                break;
                        }
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }

                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        /// <summary>
        /// Same property table again; entry goes straight to the native call with no extra block.
        /// </summary>
        public int EgTagGetPropertyByEntry(IntPtr entry, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            Int32 m_type = 0;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //sName separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    if (String.Compare(stPropName, "Type", true) == 0 || String.Compare(stPropName, "Size", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt16));
                        type = EGDEFINE.egTagDataType.UInt16;
                    }
                    else if (String.Compare(stPropName, "Comment", true) == 0)
                    {
                        m_size = 49;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Address", true) == 0 || String.Compare(stPropName, "Source", true) == 0)
                    {
                        m_size = 513;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 49;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Hash", true) == 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HASHCODE)));
                        m_size = Marshal.SizeOf(typeof(HASHCODE));
                        m_type = 1;
                    }
                    else if (String.Compare(stPropName, "Entry", true) == 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(IntPtr)));
                        m_size = Marshal.SizeOf(typeof(IntPtr));
                        m_type = 2;
                    }

                    if (m_size > 0 && m_type == 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(m_size);
                    }
                }

                if (pIntPtr != IntPtr.Zero)
                {
                    ret = _C_EgTagGetPropertyByEntry(entry, stPropName, pIntPtr, (UInt32)m_size);
                    if (ret == 0)
                    {
                        switch (m_type)
                        {
                            case 0:
                                byte[] byBuffer = new byte[m_size];

                                //Buffer
                                Marshal.Copy(pIntPtr, byBuffer, 0, m_size);
                                //Object type
                                value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                                break;
                            case 1:
                                value = (HASHCODE)Marshal.PtrToStructure(pIntPtr, typeof(HASHCODE));
                                break;
                            case 2:
                                value = (IntPtr)Marshal.PtrToStructure(pIntPtr, typeof(IntPtr));
                                break;
                            default:
                                break;
                        }
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// itemNum is passed in and written back by the native side through the ref.
        /// </summary>
        public int EgTagGetCount(ref UInt32 itemNum)
        {
            int ret = -1;
            try
            {
                ret = _C_EgTagGetCount(ref itemNum);

                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// For a 10-element array the buffer is 80 bytes, since each EGOBJINDEX is 8.
        /// </summary>
        public int EgTagGetEnum(ref EGOBJINDEX[] indexArry, ref UInt32 itemNum)
        {
            int ret = -1;
            System.IntPtr pBuffer = System.IntPtr.Zero;
            // Space is 8, the marshalled size of EGOBJINDEX.
            Int32 Space = Marshal.SizeOf(typeof(EGOBJINDEX));

            try
            {
                // The caller sizes the array, usually from the matching GetCount. The native side
                // receives only that many bytes, and itemNum entries are copied back.
                int byteLen = indexArry.Count() * Space;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // An empty array tells the native side it has 0 bytes of room.
                    pBuffer = Marshal.AllocCoTaskMem(byteLen);
                }
                // The native side is told the buffer's byte length and reports the number of
                // entries through itemNum.
                ret = _C_EgTagGetEnum(pBuffer, (UInt32)byteLen, ref itemNum);

                if (ret == 0)
                {
                    // The loop trusts itemNum from the native side and does not check it against
                    // the array length; a larger value throws and returns -1.
                    for (int i = 0; i < itemNum; i++)
                    {
                        // IntPtr + int moves the address by Space × i bytes, so entry 3 is read
                        // from byte 24.
                        indexArry[i] = (EGOBJINDEX)Marshal.PtrToStructure(pBuffer + (Space * i), typeof(EGOBJINDEX));
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBuffer);
                }
            }
        }
        /// <summary>
        /// Takes no arguments and returns the native code. An exception, such as a failed library
        /// load, gives -1.
        /// </summary>
        public int EgTagSetDefaultValue()
        {
            int ret = -1;
            try
            {
                ret = _C_EgTagSetDefaultValue();
                return ret;
            }
            catch
            {
                return ret;
            }
        }

        //Dataset関数
        public int EgDatasetCreate(string stName)
        {
            // A null name throws on .Length and returns -1. An empty name is not rejected here.
            int ret = -1;
            try
            {
                // 32 characters matches the 33-byte buffer used to read a dataset Name.
                if (stName.Length > 32)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                ret = _C_EgDatasetCreate(stName);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        public int EgDatasetAddTag(string stName, string stTagName)
        {
            int ret = -1;
            try
            {
                // Empty names are rejected, but neither name has a length limit here.
                if (stName.Length == 0 || stTagName.Length == 0)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                ret = _C_EgDatasetAddTag(stName, stTagName);

                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// stDslink is both input and output: its current contents go in, and on success the native
        /// side's updated link comes back.
        /// </summary>
        public int EgDatasetGetFirst(string stName, ref TDSLINK stDslink)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(TDSLINK)));
                }
                // The caller's link is written into native memory first, so the native call can
                // use its current position. EgDatasetGetNext relies on the link from the previous
                // call.
                Marshal.StructureToPtr(stDslink, pIntPtr, false);
                ret = _C_EgDatasetGetFirst(stName, pIntPtr);
                if (ret == 0)
                {
                    // Reading back copies pTagName's pointed-to text into a new managed string,
                    // and the other pointers are taken as raw addresses.
                    stDslink = (TDSLINK)Marshal.PtrToStructure(pIntPtr, typeof(TDSLINK));
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Takes a dataset name for callers that have one and forwards to the one-argument
        /// overload.
        /// </summary>
        public int EgDatasetGetNext(string stName, ref TDSLINK stDslink)
        {
            int ret = -1;
            try
            {
                // stName is not used; the link alone determines the next item.
                return EgDatasetGetNext(ref stDslink);
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// On success stDslink is overwritten. On failure it keeps the value it had before the
        /// call.
        /// </summary>
        public int EgDatasetGetNext(ref TDSLINK stDslink)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(TDSLINK)));
                }
                Marshal.StructureToPtr(stDslink, pIntPtr, false);
                ret = _C_EgDatasetGetNext(pIntPtr);
                if (ret == 0)
                {
                    stDslink = (TDSLINK)Marshal.PtrToStructure(pIntPtr, typeof(TDSLINK));
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Like the other ByIndex property reads, the index goes into its own block and the result
        /// into a second block sized from the name.
        /// </summary>
        public int EgDatasetGetPropertyByIndex(EGOBJINDEX index, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //name separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // Only ItemNum (4 bytes) and Name (33 bytes: 32 characters plus NUL) are
                    // supported. Any other name returns -1.
                    if (String.Compare(stPropName, "ItemNum", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 33;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(m_size);
                    }
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    Marshal.StructureToPtr(index, pIntPtr, false);
                }
                if (pIntPtr2 != IntPtr.Zero)
                {
                    ret = _C_EgDatasetGetPropertyByIndex(pIntPtr, stPropName, pIntPtr2, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];

                        Marshal.Copy(pIntPtr2, byBuffer, 0, m_size);
                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }

                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        public int EgDatasetGetCount(ref UInt32 itemNum)
        {
            int ret = -1;
            try
            {
                ret = _C_EgDatasetGetCount(ref itemNum);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// Same buffer scheme as EgTagGetEnum, sized from the caller's array.
        /// </summary>
        public int EgDatasetGetEnum(ref EGOBJINDEX[] indexArry, ref UInt32 itemNum)
        {
            int ret = -1;
            System.IntPtr pBuffer = System.IntPtr.Zero;
            Int32 Space = Marshal.SizeOf(typeof(EGOBJINDEX));

            try
            {
                int byteLen = indexArry.Count() * Space;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pBuffer = Marshal.AllocCoTaskMem(byteLen);
                }
                ret = _C_EgDatasetGetEnum(pBuffer, (UInt32)byteLen, ref itemNum);
                if (ret == 0)
                {
                    for (int i = 0; i < itemNum; i++)
                    {
                        indexArry[i] = (EGOBJINDEX)Marshal.PtrToStructure(pBuffer + (Space * i), typeof(EGOBJINDEX));
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBuffer);
                }
            }
        }
        public int EgDatasetGetBinary(string DatasetName, Byte[] Dest, UInt32 size)
        {
            int call_returned = 0;
            IntPtr unmanagedPointer = IntPtr.Zero;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // size must be no larger than Dest. The copy below writes size bytes into Dest
                // after a successful read.
                unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)size);

                if (unmanagedPointer != IntPtr.Zero)
                {
                    // On a nonzero return the block is freed at once and Dest is left untouched.
                    call_returned = _C_EgDatasetGetBinary(DatasetName, unmanagedPointer, size);
                    if (call_returned != 0)
                    {
                        //read error
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(unmanagedPointer);
                        return call_returned;
                    }
                    // Dest is written from index 0 for size bytes, and any bytes past size keep
                    // their earlier values. A Dest shorter than size throws.
                    System.Runtime.InteropServices.Marshal.Copy(unmanagedPointer, Dest, 0, (int)size);

                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(unmanagedPointer);
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the binary functions rethrow errors instead of turning
                // them into return codes.
                throw ex;
            }
            // call_returned starts at 0, so this reports the native code from the read.
            return call_returned;
        }
        /// <summary>
        /// source must hold at least sourceSize bytes, or Marshal.Copy throws and that exception
        /// reaches the caller.
        /// </summary>
        public int EgDatasetSetBinary(string DatasetName, Byte[] source, UInt32 sourceSize)
        {
            int call_returned = 0;
            IntPtr unmanagedPointer = IntPtr.Zero;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)sourceSize);

                if (unmanagedPointer != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.Copy(source, 0, unmanagedPointer, (int)sourceSize);
                    // Only the first sourceSize bytes of source are sent.
                    call_returned = _C_EgDatasetSetBinary(DatasetName, unmanagedPointer, sourceSize);
                    if (call_returned != 0)
                    {
                        //write error
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(unmanagedPointer);
                        return call_returned;
                    }
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(unmanagedPointer);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return call_returned;
        }
        /// <summary>
        /// There is no try here, so any exception from the native call, such as a failed library
        /// load, reaches the caller. The native result is returned unchanged.
        /// </summary>
        public int EgDatasetGetSize(string DatasetName)
        {
            return _C_EgDatasetGetSize(DatasetName);
        }

        //Collector(収集変数)関数
        public int EgCollectorCreate(string Name, string OwnerServiceName, UInt32 Interval, byte Priority, UInt32 ColSize, UInt32 RowSize, string DestName)
        {
            // call_returned stays -1 if the name check or the native call throws.
            int call_returned = -1;//戻り値を格納

            try
            {
                // The limits here are 8 characters for a name and 32 for a dataset, matching the
                // 9- and 33-byte property buffers below. OwnerServiceName is not checked here.
                if (Name.Length > 8 || DestName.Length > 32)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }

                // Interval, Priority, ColSize and RowSize pass through unchecked.
                call_returned = _C_EgCollectorCreate(Name, OwnerServiceName, Interval, Priority, ColSize, RowSize, DestName);

                return call_returned;
            }
            catch
            {
                return call_returned;
            }
        }
        public int EgCollectorGetProperty(string stName, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //name separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // Interval, ColSize and RowSize are 4 bytes. OwnerName is 25 bytes,
                    // DataSetName 33, Priority 1 and Name 9. Hash allocates nothing, so it returns
                    // -1.
                    if (String.Compare(stPropName, "Interval", true) == 0 || String.Compare(stPropName, "ColSize", true) == 0 || String.Compare(stPropName, "RowSize", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    else if (String.Compare(stPropName, "OwnerName", true) == 0)
                    {
                        // OwnerName uses the same 25-byte width as a service's Name property.
                        m_size = 25;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "DataSetName", true) == 0)
                    {
                        // DataSetName uses the same 33-byte width as a dataset's Name property.
                        m_size = 33;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Priority", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(byte));
                        type = EGDEFINE.egTagDataType.Byte;
                    }
                    else if (String.Compare(stPropName, "Hash", true) == 0)
                    {
                        //Hashは未対応
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 9;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(m_size);
                    }
                }
                if (pIntPtr != IntPtr.Zero)
                {
                    // The chosen width goes along as dwSize, so the native side knows how much it
                    // may write.
                    ret = _C_EgCollectorGetProperty(stName, stPropName, pIntPtr, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];

                        Marshal.Copy(pIntPtr, byBuffer, 0, m_size);
                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// This ByIndex form has no Hash branch, so Hash falls through like any unknown name and
        /// returns -1.
        /// </summary>
        public int EgCollectorGetPropertyByIndex(EGOBJINDEX index, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //name separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    if (String.Compare(stPropName, "Interval", true) == 0 || String.Compare(stPropName, "ColSize", true) == 0 || String.Compare(stPropName, "RowSize", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    else if (String.Compare(stPropName, "OwnerName", true) == 0)
                    {
                        m_size = 25;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "DataSetName", true) == 0)
                    {
                        m_size = 33;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Priority", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(byte));
                        type = EGDEFINE.egTagDataType.Byte;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 9;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(m_size);
                    }
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    Marshal.StructureToPtr(index, pIntPtr, false);
                }
                if (pIntPtr2 != IntPtr.Zero)
                {
                    ret = _C_EgCollectorGetPropertyByIndex(pIntPtr, stPropName, pIntPtr2, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];

                        Marshal.Copy(pIntPtr2, byBuffer, 0, m_size);
                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }

                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        public int EgCollectorGetCount(ref UInt32 itemNum)
        {
            int ret = -1;
            try
            {
                ret = _C_EgCollectorGetCount(ref itemNum);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// Same buffer scheme as EgTagGetEnum.
        /// </summary>
        public int EgCollectorGetEnum(ref EGOBJINDEX[] indexArry, ref UInt32 itemNum)
        {
            int ret = -1;
            System.IntPtr pBuffer = System.IntPtr.Zero;
            Int32 Space = Marshal.SizeOf(typeof(EGOBJINDEX));

            try
            {
                int byteLen = indexArry.Count() * Space;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pBuffer = Marshal.AllocCoTaskMem(byteLen);
                }
                ret = _C_EgCollectorGetEnum(pBuffer, (UInt32)byteLen, ref itemNum);
                if (ret == 0)
                {
                    for (int i = 0; i < itemNum; i++)
                    {
                        indexArry[i] = (EGOBJINDEX)Marshal.PtrToStructure(pBuffer + (Space * i), typeof(EGOBJINDEX));
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBuffer);
                }
            }
        }

        //Mailbox関数

        private string _GetCacheTBLRegName(string MBXName, uint uinAccessMode)
        {
            // A mode outside 1 to 3, such as 0, returns the bare name, which shares no cache entry
            // with the suffixed keys.
            if (uinAccessMode == EGHG_FIFO_OPENMODE_R)
            {
                return MBXName + "_R";
            }
            else if (uinAccessMode == EGHG_FIFO_OPENMODE_W)
            {
                return MBXName + "_W";
            }
            else if (uinAccessMode == EGHG_FIFO_OPENMODE_RW)
            {
                return MBXName + "_RW";
            }
            return MBXName;
        }

        /// <summary>
        /// サービス管理クラスの名称からメールボックス名称を取得する
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        private int _GetSCMboxName(string ServiceName, ref string MboxName)
        {
            // Looks in the cache first and otherwise reads the service's MailboxName property,
            // storing the result on success.
            int ret = -1;
            //キャッシュテーブルに該当キャッシュがあれば、キャッシュから返す

            lock (SCDicLock)
            {
                // SCDicLock is held across the native property read, so concurrent lookups for
                // different services wait for each other.
                try
                {
                    // Service-to-mailbox names are cached for the life of the process and are never
                    // invalidated. A service whose mailbox changes keeps the old name.
                    if (DIC_SC_NAME_2_MBOX.ContainsKey(ServiceName))
                    {
                        //キャッシュテーブルにあるものは取りに行かない
                        MboxName = DIC_SC_NAME_2_MBOX[ServiceName];
                        // A cached name is returned without any native call.
                        return 0;
                    }
                    else
                    {
                        //情報がキャッシュにない場合
                        //指定サービス名称の管理オブジェクトを取ってくる
                        object value = new object() ;
                        // value starts as a plain object. On success it is replaced by the string
                        // read through the 5-byte MailboxName buffer.
                        ret = this.EgServiceGetProperty(ServiceName, "MailboxName", ref value);

                        if (ret == 0)
                        {
                            MboxName = (string)value;

                            //取得した値をCacheとしてDictionaryに格納
                            DIC_SC_NAME_2_MBOX.Add(ServiceName, MboxName);
                        }
                        return ret;
                    }
                }
                catch
                {
                    return ret;
                }
            }
        }



        /// <summary>
        /// FIFOName、Modeでキャッシュテーブル情報から、該当するFIFOのRTCDHANDLEを取得する。
        /// 取得できない場合は初期化し、キャッシュテーブルを更新する（_EGFIFOOpen）
        /// アドレス（RTCD_HANDLE）とセグメント情報（RTCD_INFO）をもつ
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="uinAccessMode"></param>
        /// <param name="g_tRtcdHdInfo"></param>
        /// <returns></returns>
        private int _GetRTCDHANDLE(string Name, UInt32 uinAccessMode, ref RTCDHANDLEANDINFO g_tRtcdHdInfo)
        {
            // ret stays -1 if anything throws, including a dictionary lookup of a key that is not
            // present.
            int ret = -1;

            // The whole lookup, including any close and reopen, runs under DicLock, so two threads
            // cannot open the same key at the same time.
            lock (DicLock)
            {
                try
                {
                    // The cache key adds the mode to the name: for example, "MB1" in write mode
                    // becomes "MB1_W". The same mailbox can therefore have separate R, W and RW
                    // entries.
                    string stKey = _GetCacheTBLRegName(Name, uinAccessMode);

                    // キャッシュテーブルのチェック
                    if (FIFO_DIC_DATA.ContainsKey(stKey) && FIFO_DIC_DATA[stKey].IsActive == true)
                    {
                        //キャッシュテーブルにFIFO情報がある場合			
                        if (EGHG_FIFO_OPENMODE_RW == FIFO_DIC_DATA[stKey].AccessMode || uinAccessMode == FIFO_DIC_DATA[stKey].AccessMode)
                        {
                            // HandleInfo is a struct, so the caller gets a copy, and later changes
                            // to the cache entry do not reach it.
                            g_tRtcdHdInfo = FIFO_DIC_DATA[stKey].HandleInfo;
                            ret = 0;
                        }
                        else
                        {
                            //アクセスモードが異なる場合は開き直す
                            _EgMailboxClose(stKey);
                            ret = _EgMailboxOpen(Name, uinAccessMode);
                            if (0 == ret)
                            {
                                g_tRtcdHdInfo = FIFO_DIC_DATA[stKey].HandleInfo;
                            }
                        }
                    }
                    else
                    {        //キャッシュテーブルにFIFO情報がない場合
                        //EGFIFOOpen
                        ret = _EgMailboxOpen(Name, uinAccessMode);

                        if (0 == ret)
                        {
                            // After a successful open the key is present, because _EgMailboxOpen
                            // adds or refreshes it under the same key.
                            g_tRtcdHdInfo = FIFO_DIC_DATA[stKey].HandleInfo;
                        }
                    }
                    return ret;
                }
                catch
                {
                    return ret; //例外発生
                }
            }
        }
        /// <summary>
        /// キャッシュテーブルを反映するため作成。
        /// private変数にキャッシュテーブルを用いるため
        ///  _EGMailboxGetInfoでは反映されない
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="uinAccessMode"></param>
        /// <param name="g_tRtcdHdInfo"></param>
        /// <returns></returns>
        private int _ReGetRTCDHANDLE(string Name, UInt32 uinAccessMode, ref RTCDHANDLEANDINFO g_tRtcdHdInfo)
        {
            // Used by the send and receive retries. Unlike _GetRTCDHANDLE, it closes and reopens
            // whenever the key exists, active or not, and returns the fresh handle.
            int ret = -1;
            lock (DicLock)
            {
                try
                {
                    string stKey = _GetCacheTBLRegName(Name, uinAccessMode);

                    // キャッシュテーブルのチェック
                    if (FIFO_DIC_DATA.ContainsKey(stKey))
                    {
                        //キャッシュにある場合は開き直す
                        _EgMailboxClose(stKey);
                        // If the close just before failed, the entry is still active, so this open
                        // finds it active and returns -1, and the retry does not resend.
                        ret = _EgMailboxOpen(Name, uinAccessMode);
                    
                        if (0 == ret)
                        {
                            g_tRtcdHdInfo = FIFO_DIC_DATA[stKey].HandleInfo;
                        }
                    }
                    else
                    {        //キャッシュテーブルにFIFO情報がない場合
                        //EGFIFOOpen
                        ret = _EgMailboxOpen(Name, uinAccessMode);

                        if (0 == ret)
                        {
                            g_tRtcdHdInfo = FIFO_DIC_DATA[stKey].HandleInfo;
                        }
                    }
                    return ret;
                }
                catch
                {
                    return ret; //例外発生
                }
            }
        }

        // FIFO他、情報取得
        /// <summary>
        /// アドレスより実体（FIFORTCDHEADER）を取得
        /// </summary>
        /// <param name="stHandle"></param>
        /// <param name="stHeader"></param>
        /// <returns></returns>
        public int _EgMailboxGetInfo(RTCDHANDLE stHandle, ref RTCDHEADER stHeader)
        {
            // stHeader is overwritten from the header block whatever ret is. _EgMailboxOpen checks
            // ret before keeping the header.
            int ret = -1;
            IntPtr pIntHandle = IntPtr.Zero;
            IntPtr pIntHeader = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntHandle = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHANDLE)));
                    pIntHeader = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHEADER)));
                }

                Marshal.StructureToPtr(stHandle, pIntHandle, false);
                ret = _C_EgMailboxGetInfo(pIntHandle, pIntHeader);
                stHeader = (RTCDHEADER)Marshal.PtrToStructure(pIntHeader, typeof(RTCDHEADER));

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntHandle != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntHandle);
                }
                if (pIntHeader != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntHeader);
                }
            }
        }

        /// <summary>
        /// MailBox名に対しFIFORTCD（バッファ）情報を取得する
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="stHeader"></param>
        /// <returns></returns>
        public int _EgMailboxGetInfo(string Name, ref RTCDHEADER stHeader)
        {
            // Looks up or opens a write-mode handle for Name, then reads the header through it.
            // The cache entry for Name_W is created if it did not exist.
            int ret = -1;

            RTCDHANDLEANDINFO hd_and_info = new RTCDHANDLEANDINFO();
            IntPtr pIntHandle = IntPtr.Zero;
            IntPtr pIntHeader = IntPtr.Zero;
            try
            {
                ret = this._GetRTCDHANDLE(Name, EGHG_FIFO_OPENMODE_W, ref hd_and_info);
                if (ret != 0)
                {
                    return ret;
                }

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntHandle = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHANDLE)));
                    pIntHeader = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHEADER)));
                }

                Marshal.StructureToPtr(hd_and_info.stHandle, pIntHandle, false);
                ret = _C_EgMailboxGetInfo(pIntHandle, pIntHeader);
                // As in the handle overload, stHeader is filled from the block whatever ret is.
                stHeader = (RTCDHEADER)Marshal.PtrToStructure(pIntHeader, typeof(RTCDHEADER));

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntHandle != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntHandle);
                }
                if (pIntHeader != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntHeader);
                }
            }
        }
        // 基本生成
        /// <summary>
        /// FIFORTCD（バッファ）を作成する
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="uiLength"></param>
        /// <param name="uiNum"></param>
        /// <param name="stMemInfo"></param>
        /// <returns></returns>
        public int EgMailboxCreateEx(string Name, uint uiLength, uint uiNum, ref RTCDMEMINFO stMemInfo)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDMEMINFO)));
                }

                // uiLength goes to the native column-size argument and uiNum to the row-size
                // argument.
                ret = _C_EgMailboxCreateEx(Name, uiLength, uiNum, pIntPtr);
                if (ret == 0)
                {
                    // stMemInfo is written only on success. Its name is what EgMailboxDelete later
                    // uses to find cached handles.
                    stMemInfo = (RTCDMEMINFO)Marshal.PtrToStructure(pIntPtr, typeof(RTCDMEMINFO));
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                // バッファメモリ解放 Free 
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        /// <summary>
        /// FIFORTCD（バッファ）を作成する
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="stMemInfo"></param>
        /// <returns></returns>
        public int EgMailboxCreate(string Name, ref RTCDMEMINFO stMemInfo)
        {
            int ret = -1;
            try
            {
                // The default call creates 1024 records of 2048 bytes each.
                ret = EgMailboxCreateEx(Name, 2048, 1024, ref stMemInfo);
                return ret;
            }
            catch
            {
                return ret;
            }
        }

        /// <summary>
        /// FIFORTCD（バッファ）を削除する
        /// </summary>
        /// <param name="stMemInfo"></param>
        /// <returns></returns>
        public int EgMailboxDelete(RTCDMEMINFO stMemInfo)
        {
            // The three names follow the key rule in _GetCacheTBLRegName; a change to the suffixes
            // there must be repeated here.
            String[] strTmpMBXName = new String[3];
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                strTmpMBXName[0] = stMemInfo.name + "_R";
                strTmpMBXName[1] = stMemInfo.name + "_W";
                strTmpMBXName[2] = stMemInfo.name + "_RW";

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDMEMINFO)));
                }
                // The name is written as a 12-byte inline field, so only its first 11 characters
                // reach the native side.
                Marshal.StructureToPtr(stMemInfo, pIntPtr, false);

                lock (DicLock)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        // Before the native delete, every active cached handle for this mailbox is
                        // closed, under each of the three mode suffixes used as cache keys.
                        if (FIFO_DIC_DATA.ContainsKey(strTmpMBXName[i]) && FIFO_DIC_DATA[strTmpMBXName[i]].IsActive == true)
                        {
                            // A failed close leaves that entry active, and the delete still goes
                            // ahead.
                            _EgMailboxClose(strTmpMBXName[i]);
                        }
                    }
                }

                // The native result is returned whatever happened to the cached closes.
                ret = _C_EgMailboxDelete(pIntPtr);

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        //Open関係
        /// <summary>
        /// FIFORTCD（バッファ）を開く
        /// </summary>
        /// <param name="MailBoxName"></param>
        /// <param name="uinAccessMode"></param>
        /// <returns></returns>
        private int _EgMailboxOpen(string MailBoxName, uint uinAccessMode)
        {
            // When the key is already open, nothing is done and -1 is returned, because ret keeps
            // its initial value.
            int ret = -1;
            try
            {
                string stKey = _GetCacheTBLRegName(MailBoxName, uinAccessMode);
                /* Key名生成ルール
                 * BaseName_ModeName をKey名とする
                 * ModeName
                 * R->_R
                 * W->_W
                 * RW->_RW
                 */

                // キャッシュテーブルの登録
                if (FIFO_DIC_DATA.ContainsKey(stKey) && FIFO_DIC_DATA[stKey].IsActive == true)
                {
                    //キャッシュテーブルにそのFIFOがすでにOpen状態で存在する場合は何もしない
                }
                else
                {
                    // A fresh pair is built for every open, so nothing from an earlier closed
                    // handle is carried over.
                    RTCDHANDLEANDINFO stHandleInfo = new RTCDHANDLEANDINFO();
                    stHandleInfo.stHeader = new RTCDHEADER();
                    stHandleInfo.stHandle = new RTCDHANDLE();

                    // The native open fills only the handle half; the header comes from the info
                    // call that follows.
                    ret = this._EgMailboxOpen(MailBoxName, uinAccessMode, ref stHandleInfo.stHandle);
                    if (ret == 0)
                    {
                        // The header is read right after opening, so the cached entry holds
                        // record_size. The receive path needs that value to size its buffer.
                        ret = this._EgMailboxGetInfo(stHandleInfo.stHandle, ref stHandleInfo.stHeader);
                        // The cache is touched only when both the open and the header read
                        // succeed. A failed header read leaves the key uncached.
                        if (ret == 0)
                        {
                            // Keys that were opened before and later closed stay in the dictionary
                            // with IsActive false. Such an entry is refilled in place instead of
                            // being added again, because a second Add with the same key would
                            // throw.
                            if (FIFO_DIC_DATA.ContainsKey(stKey))
                            {
                                //過去に一度生成したKeyはキャッシュ情報を更新して再利用する
                                if (!FIFO_DIC_DATA[stKey].IsActive)
                                {
                                    FIFO_DIC_DATA[stKey].HandleInfo = stHandleInfo;
                                    FIFO_DIC_DATA[stKey].IsActive = true;
                                    FIFO_DIC_DATA[stKey].AccessMode = uinAccessMode;
                                }
                            }
                            else
                            {
                                // The callers hold DicLock.
                                HIGHRTCDHANDLE fifoinstance = new HIGHRTCDHANDLE(MailBoxName, true, uinAccessMode, stHandleInfo);
                                // This is the only place a key is added to FIFO_DIC_DATA, and
                                // entries are never removed from it.
                                FIFO_DIC_DATA.Add(stKey, fifoinstance);
                            }
                        }
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }

        /// <summary>
        /// FIFORTCD（バッファ）を開く
        /// </summary>
        /// <param name="MailBoxName"></param>
        /// <param name="uinAccessMode"></param>
        /// <param name="pHandle"></param>
        /// <returns></returns>
        private int _EgMailboxOpen(string MailBoxName, uint uinAccessMode, ref RTCDHANDLE pHandle)
        {
            // pHandle is written only on success; on failure it keeps its earlier value.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHANDLE)));
                }

                ret = _C_EgMailboxOpen(MailBoxName, uinAccessMode, pIntPtr);
                if (ret == 0)
                {
                    pHandle = (RTCDHANDLE)Marshal.PtrToStructure(pIntPtr, typeof(RTCDHANDLE));
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        ///<summary>
        /// FIFORTCD（バッファ）を閉じる
        /// </summary>
        /// <param name="MailboxName"></param>
        /// <returns></returns>
        private int _EgMailboxClose(string MailboxName)
        {
            // Returns -1 without a native call when the key is missing or already inactive.
            int ret = -1;
            try
            {
                if (FIFO_DIC_DATA.ContainsKey(MailboxName) && FIFO_DIC_DATA[MailboxName].IsActive == true)
                {
                    // The handle stored in the entry is passed by value to the handle overload of
                    // close.
                    ret = this._EgMailboxClose(FIFO_DIC_DATA[MailboxName].HandleInfo.stHandle);//closeする
                    if (ret == 0)
                    {
                        // The entry is marked inactive and its handle info cleared only when the
                        // native close succeeds. On failure the entry stays active with its old
                        // handle.
                        FIFO_DIC_DATA[MailboxName].IsActive = false;
                        FIFO_DIC_DATA[MailboxName].HandleInfo = new RTCDHANDLEANDINFO();
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// FIFORTCD（バッファ）を閉じる
        /// </summary>
        /// <param name="stHandle"></param>
        /// <returns></returns>
        private int _EgMailboxClose(RTCDHANDLE stHandle)
        {
            // The handle is copied into a fresh block, and no cache entry is touched here.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHANDLE)));
                }
                Marshal.StructureToPtr(stHandle, pIntPtr, false);

                ret = _C_EgMailboxClose(pIntPtr);
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }

        }
        ///<summary>
        /// すべてのFIFORTCD（バッファ）を閉じる
        /// </summary>
        /// <returns></returns>
        private int _EgMailboxCloseAll()
        {
            int ret = -1;
            try
            {
                // Every cached entry is passed to close, including ones already marked inactive,
                // whose handle info has been cleared. The dictionary itself is not emptied or
                // updated. The method returns 0 unless an exception occurs.
                lock (DicLock)
                {
                    foreach (KeyValuePair<string, HIGHRTCDHANDLE> fifo in FIFO_DIC_DATA)
                    {
                        if (null != fifo.Value)
                        {
                            // Each close result overwrites ret, which the catch returns if an
                            // exception occurs.
                            ret = this._EgMailboxClose(fifo.Value.HandleInfo.stHandle); //クローズ実施
                        }
                    }
                }
                return 0;
            }
            catch
            {
                return ret;
            }
        }


        // 送信関係
        /// <summary>
        /// FIFOへの情報送信サブ関数
        /// </summary>
        /// <param name="g_tRtcdHdInfo"></param>
        /// <param name="ReceiverName"></param>
        /// <param name="SenderName"></param>
        /// <param name="MessageNo"></param>
        /// <param name="args"></param>
        /// <param name="bRetryF"></param>
        /// <returns></returns>
        private int __EgMailboxSend(RTCDHANDLEANDINFO g_tRtcdHdInfo, string ReceiverName, string SenderName, int MessageNo, Byte[] args, bool bRetryF = true)
        {
            // Sends one message on the given handle, and on failure reopens once and sends again.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtrParam = IntPtr.Zero;
            // paramSize stays 0 when args is null.
            int paramSize = 0;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHANDLE)));
                    // With null args no parameter block is made, so pData goes as a null pointer
                    // with size 0.
                    if (args != null)
                    {
                        paramSize = args.Length;
                        pIntPtrParam = Marshal.AllocCoTaskMem(paramSize);
                    }
                }
                // Only the handle half of the pair is needed to send; the header is not used here.
                Marshal.StructureToPtr(g_tRtcdHdInfo.stHandle, pIntPtr, false);

                if (pIntPtrParam != IntPtr.Zero)
                {
                    // The whole array is copied, so the message size is exactly args.Length.
                    Marshal.Copy(args, 0, pIntPtrParam, args.Length);
                }
                // SenderName is marshalled as an ANSI string, and its length is not limited here.
                ret = _C_EgMailboxSend(pIntPtr, SenderName, MessageNo, pIntPtrParam, (uint)paramSize);
                // The handle is fetched again and the send is repeated only once: the nested call
                // passes bRetryF false, so a second failure does not recurse. The result becomes 0
                // only when the resend succeeds; otherwise the first error code is returned.
                if (ret != 0 & bRetryF == true)
                {
                    // The retry always reopens in write mode under ReceiverName, so ReceiverName
                    // must be a mailbox name, not a service name.
                    RTCDHANDLEANDINFO g_tRtcdHdInfoNew = new RTCDHANDLEANDINFO();
                    //ハンドルを取り直して1回だけ再送する
                    int retRetry = _ReGetRTCDHANDLE(ReceiverName, EGHG_FIFO_OPENMODE_W, ref g_tRtcdHdInfoNew);
                    if (0 == retRetry)
                    {
                        retRetry = this.__EgMailboxSend(g_tRtcdHdInfoNew, ReceiverName, SenderName, MessageNo, args, false);
                    }

                    if (0 == retRetry)
                    {
                        ret = 0;
                    }
                }

                return ret;
            }

            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
                if (pIntPtrParam != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtrParam);
                }
            }
        }
        /// <summary>
        /// 各FIFORTCD（バッファ）への情報送信関数
        /// EngineをInstanceに返す際に利用する関数
        /// </summary>
        /// <param name="ReceiverName"></param>
        /// <param name="SenderName"></param>
        /// <param name="MessageNo"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int EgMailboxSend(string ReceiverName, string SenderName, int MessageNo, Byte[] args)
        {
            // Fetches or opens a cached write handle for ReceiverName, then sends with one retry
            // allowed.
            int ret = -1;

            try
            {
                RTCDHANDLEANDINFO g_tRtcdHdInfo = new RTCDHANDLEANDINFO();
                ret = _GetRTCDHANDLE(ReceiverName, EGHG_FIFO_OPENMODE_W, ref g_tRtcdHdInfo);
                if (ret == 0)
                {
                    ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, args, true);
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// SCから各FIFOへの情報送信関数
        /// </summary>
        /// <param name="SeriviceName"></param>
        /// <param name="SenderName"></param>
        /// <param name="MessageNo"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int EgMailboxSendSC(string SeriviceName, string SenderName, int MessageNo, Byte[] args = null)
        {
            // Resolves the service to its mailbox name through the cache, then sends to that
            // mailbox. The mailbox name, not the service name, is also used for the retry.
            int ret = -1;

            try
            {
                RTCDHANDLEANDINFO g_tRtcdHdInfo = new RTCDHANDLEANDINFO();
                string strMboxName = "";
                ret = this._GetSCMboxName(SeriviceName, ref strMboxName);
                if (ret == 0)
                {
                    ret = _GetRTCDHANDLE(strMboxName, EGHG_FIFO_OPENMODE_W, ref g_tRtcdHdInfo);
                    if (ret == 0)
                    {
                        ret = this.__EgMailboxSend(g_tRtcdHdInfo, strMboxName, SenderName, MessageNo, args, true);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// 各FIFOへの情報送信関数（文字列パラメータ
        /// </summary>
        /// <param name="ReceiverName"></param>
        /// <param name="SenderName"></param>
        /// <param name="MessageNo"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public int EgMailboxSend(string ReceiverName, string SenderName, int MessageNo, params string[] args)
        {
            // Packs up to four strings into a fixed parameter structure and sends it.
            int ret = -1;

            try
            {
                RTCDHANDLEANDINFO g_tRtcdHdInfo = new RTCDHANDLEANDINFO();
                ret = this._GetRTCDHANDLE(ReceiverName, EGHG_FIFO_OPENMODE_W, ref g_tRtcdHdInfo);
                if (ret == 0)
                {
                    // With no strings, params supplies an empty array and the message goes without
                    // parameters. A null array throws and returns -1.
                    if (args.Count() == 0)
                    {
                        ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, null, true);
                    }
                    else if (args.Count() == 1)
                    {
                        // One string is packed into RGMSPRAMTSTRING1, two into RGMSPRAMTSTRING2,
                        // and three or four into RGMSPRAMTSTRING4, each with its own length limit.
                        // Too long returns -2, and five or more strings send nothing and return
                        // EDGE_WRAP_PARAM_INVALID.
                        if (args[0].Length > EGDEFINE.RGMS_PRAMSTRING1L)
                        {
                            // -2 is a local overflow code, separate from the -1 default used when
                            // an exception is caught.
                            return -2;//バッファ容量オーバ
                        }

                        // An empty single string is sent as a message with no parameters.
                        if (args[0].Length == 0)
                        {
                            ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, null, true);
                        }
                        else
                        {
                            EGDEFINE.RGMSPRAMTSTRING1 paramStringP1 = new EGDEFINE.RGMSPRAMTSTRING1();
                            paramStringP1.stParam = args[0];

                            // The packet is the full marshalled size of the structure, so a short
                            // string still sends the whole fixed block.
                            byte[] packetByteArray = new byte[Marshal.SizeOf(typeof(EGDEFINE.RGMSPRAMTSTRING1))];

                            // Nothing is sent unless the packing returns 0; otherwise its code is
                            // returned.
                            ret = egCommonFunc.fnObjToBy(paramStringP1, ref packetByteArray);
                            if (ret == 0)
                            {
                                ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, packetByteArray, true);
                            }
                        }
                    }
                    else if (args.Count() == 2)
                    {
                        // Each of the two strings is checked separately against the
                        // RGMS_PRAMSTRING2L limit.
                        if (args[0].Length > EGDEFINE.RGMS_PRAMSTRING2L || args[1].Length > EGDEFINE.RGMS_PRAMSTRING2L)
                        {
                            return -2;//バッファ容量オーバ
                        }

                        EGDEFINE.RGMSPRAMTSTRING2 paramStringP2 = new EGDEFINE.RGMSPRAMTSTRING2();
                        paramStringP2.stParam1 = args[0];
                        paramStringP2.stParam2 = args[1];

                        byte[] packetByteArray = new byte[Marshal.SizeOf(typeof(EGDEFINE.RGMSPRAMTSTRING2))];

                        ret = egCommonFunc.fnObjToBy(paramStringP2, ref packetByteArray);
                        if (ret == 0)
                        {
                            ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, packetByteArray, true);
                        }
                    }
                    else if (args.Count() == 3)
                    {
                        // Three strings use the four-slot structure, with stParam4 left unset.
                        if (args[0].Length > EGDEFINE.RGMS_PRAMSTRING4L || args[1].Length > EGDEFINE.RGMS_PRAMSTRING4L || args[2].Length > EGDEFINE.RGMS_PRAMSTRING4L)
                        {
                            return -2;//バッファ容量オーバ
                        }

                        EGDEFINE.RGMSPRAMTSTRING4 paramStringP4 = new EGDEFINE.RGMSPRAMTSTRING4();
                        paramStringP4.stParam1 = args[0];
                        paramStringP4.stParam2 = args[1];
                        paramStringP4.stParam3 = args[2];

                        byte[] packetByteArray = new byte[Marshal.SizeOf(typeof(EGDEFINE.RGMSPRAMTSTRING4))];
                        ret = egCommonFunc.fnObjToBy(paramStringP4, ref packetByteArray);
                        if (ret == 0)
                        {
                            ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, packetByteArray, true);
                        }
                    }
                    else if (args.Count() == 4)
                    {
                        if (args[0].Length > EGDEFINE.RGMS_PRAMSTRING4L || args[1].Length > EGDEFINE.RGMS_PRAMSTRING4L || args[2].Length > EGDEFINE.RGMS_PRAMSTRING4L || args[3].Length > EGDEFINE.RGMS_PRAMSTRING4L)
                        {
                            return -2;//バッファ容量オーバ
                        }

                        EGDEFINE.RGMSPRAMTSTRING4 paramStringP4 = new EGDEFINE.RGMSPRAMTSTRING4();
                        paramStringP4.stParam1 = args[0];
                        paramStringP4.stParam2 = args[1];
                        paramStringP4.stParam3 = args[2];
                        paramStringP4.stParam4 = args[3];

                        byte[] packetByteArray = new byte[Marshal.SizeOf(typeof(EGDEFINE.RGMSPRAMTSTRING4))];
                        ret = egCommonFunc.fnObjToBy(paramStringP4, ref packetByteArray);
                        if (ret == 0)
                        {
                            ret = this.__EgMailboxSend(g_tRtcdHdInfo, ReceiverName, SenderName, MessageNo, packetByteArray, true);
                        }
                    }
                    else
                    {
                        return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }

        // 受信関係
        private int __EgMailboxReceive(RTCDHANDLEANDINFO g_tRtcdHdInfo, string ReceiverName, ref string SenderName, ref int MessageNo, ref byte[] Params, uint uitimeout, bool bRetryF = true)
        {

            // ret stays -1 if the allocation or the copy throws, and the finally frees both blocks
            // either way.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtrParam = IntPtr.Zero;
            try
            {
                // The receive buffer is sized from record_size in the cached header, so each
                // receive copies a full record regardless of how many bytes were sent. A header
                // left at its default gives a size of 0.
                int paramSize = (int)g_tRtcdHdInfo.stHeader.record_size;
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RTCDHANDLE)));
                    pIntPtrParam = Marshal.AllocCoTaskMem(paramSize);
                }
                Marshal.StructureToPtr(g_tRtcdHdInfo.stHandle, pIntPtr, false);
                // The sender name is limited to 12 characters, the same as the 12-character name
                // field in RTCDHEADER and RTCDMEMINFO.
                StringBuilder sSenderNameW = new StringBuilder(12);
                // MessageNo is passed straight through by ref, so the native side may change it on
                // any outcome.
                ret = _C_EgMailboxReceive(pIntPtr, sSenderNameW, 12, ref MessageNo, pIntPtrParam, (uint)paramSize, uitimeout);
                // On failure with retry allowed, EDGE_RTCD_NO_UPDATE is not treated as a broken
                // handle, so an empty mailbox does not cause a reopen. Otherwise the read handle is
                // fetched again and the receive repeated once; its SenderName and Params are kept
                // and 0 returned when it succeeds, else the first receive's code is returned.
                if (ret != 0 & bRetryF == true)
                {
                    if (ret != EGDEFINE.EDGE_RTCD_NO_UPDATE)
                    {
                        RTCDHANDLEANDINFO g_tRtcdHdInfoNew = new RTCDHANDLEANDINFO();
                        //ハンドルを取り直して1回だけ再受信する
                        int retRetry = _ReGetRTCDHANDLE(ReceiverName, EGHG_FIFO_OPENMODE_R, ref g_tRtcdHdInfoNew);
                        if (0 == retRetry)
                        {
                            retRetry = __EgMailboxReceive(g_tRtcdHdInfoNew, ReceiverName, ref SenderName, ref MessageNo, ref Params, uitimeout, false);
                        }

                        if (0 == retRetry)
                        {
                            ret = 0;
                        }
                    }
                }
                else
                {
                    // This branch runs on success and also whenever retry is off, as in the nested
                    // call. A failed nested receive therefore still overwrites SenderName and
                    // Params, while the outer call returns its first code.
                    SenderName = sSenderNameW.ToString();
                    byte[] baTemp = new byte[paramSize];
                    Marshal.Copy(pIntPtrParam, baTemp, 0, paramSize);
                    Params = baTemp;
                }
                return ret;
            }

            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
                if (pIntPtrParam != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtrParam);
                }
            }
        }
        /// <summary>
        /// FIFORTCD（バッファ）から送信情報を受信する
        /// </summary>
        /// <param name="ReceiverName"></param>
        /// <param name="Params"></param>
        /// <param name="uitimeout"></param>
        /// <returns></returns>
        public int _EgMailboxReceive(string ReceiverName, ref byte[] Params, uint uitimeout)
        {
            // Drops the sender name and message number and returns only the parameter bytes.
            int ret = -1;
            try
            {
                String SenderName = "";
                int MessageNo = 0;
                ret = EgMailboxReceive(ReceiverName, ref SenderName, ref MessageNo, ref Params, uitimeout);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// FIFORTCD（バッファ）から送信情報を受信する
        /// </summary>
        /// <param name="ReceiverName"></param>
        /// <param name="SenderName"></param>
        /// <param name="MessageNo"></param>
        /// <param name="Params"></param>
        /// <param name="uitimeout"></param>
        /// <returns></returns>
        public int EgMailboxReceive(string ReceiverName, ref string SenderName, ref int MessageNo, ref byte[] Params, uint uitimeout)
        {
            // Fetches or opens a cached read handle for ReceiverName, so the first receive on a
            // name also opens it.
            int ret = -1;
            try
            {
                RTCDHANDLEANDINFO g_tRtcdHdInfo = new RTCDHANDLEANDINFO();
                ret = this._GetRTCDHANDLE(ReceiverName, EGHG_FIFO_OPENMODE_R, ref g_tRtcdHdInfo);
                if (ret == 0)
                {
                    ret = this.__EgMailboxReceive(g_tRtcdHdInfo, ReceiverName, ref SenderName, ref MessageNo, ref Params, uitimeout);
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }

        // プロパティ取得
        public int EgMailboxGetProperty(string stName, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // Only ColSize, RowSize and the 9-byte Name are supported for mailboxes.
                    if (String.Compare(stPropName, "ColSize", true) == 0 || String.Compare(stPropName, "RowSize", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 9;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(m_size);
                    }
                }
                if (pIntPtr != IntPtr.Zero)
                {
                    // dwSize matches the chosen width: 4 for the two sizes and 9 for Name.
                    ret = _C_EgMailboxGetProperty(stName, stPropName, pIntPtr, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];
                        Marshal.Copy(pIntPtr, byBuffer, 0, m_size);

                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// The index block is allocated for any name, but only a known name leads to the native
        /// call.
        /// </summary>
        public int EgMailboxGetPropertyByIndex(EGOBJINDEX index, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //name separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    if (String.Compare(stPropName, "ColSize", true) == 0 || String.Compare(stPropName, "RowSize", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 9;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(m_size);
                    }
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    Marshal.StructureToPtr(index, pIntPtr, false);
                }
                if (pIntPtr2 != IntPtr.Zero)
                {
                    ret = _C_EgMailboxGetPropertyByIndex(pIntPtr, stPropName, pIntPtr2, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];
                        Marshal.Copy(pIntPtr2, byBuffer, 0, m_size);
                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }

                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        public int EgMailboxGetCount(ref UInt32 itemNum)
        {
            int ret = -1;
            try
            {
                ret = _C_EgMailboxGetCount(ref itemNum);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// Same buffer scheme as EgTagGetEnum, with byteLen held as an Int32.
        /// </summary>
        public int EgMailboxGetEnum(ref EGOBJINDEX[] indexArry, ref UInt32 itemNum)
        {
            int ret = -1;
            System.IntPtr pBuffer = System.IntPtr.Zero;
            Int32 Space = Marshal.SizeOf(typeof(EGOBJINDEX));

            try
            {
                Int32 byteLen = indexArry.Count() * Space;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pBuffer = Marshal.AllocCoTaskMem(byteLen);
                }
                ret = _C_EgMailboxGetEnum(pBuffer, (UInt32)byteLen, ref itemNum);
                if (ret == 0)
                {
                    for (int i = 0; i < itemNum; i++)
                    {
                        indexArry[i] = (EGOBJINDEX)Marshal.PtrToStructure(pBuffer + (Space * i), typeof(EGOBJINDEX));
                    }
                }

                return ret;
            }

            catch
            {
                return ret;
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBuffer);
                }
            }
        }

        //Service関数
        public int EgServiceCreate(string stServiceName, string stPath, string stArg, ref System.Int64 pid)
        {
            // Returns 0 when the pid is set. A nonzero native code comes back unchanged, with pid
            // untouched.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // The buffer is 8 bytes, the size of Int64. The pid is updated only when the
                    // native call succeeds and the bytes convert.
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(pid));
                }

                ret = _C_EgServiceCreate(stServiceName, stPath, stArg, pIntPtr);
                if (ret == 0)
                {
                    //Int64, 符号付き 64 ビット整数型
                    byte[] byBuffer = new byte[Marshal.SizeOf(pid)];
                    Marshal.Copy(pIntPtr, byBuffer, 0, Marshal.SizeOf(pid));

                    object tmp = egCommonFunc.GetTagAnyData(byBuffer, EGDEFINE.egTagDataType.Int64, 0);
                    // If the conversion yields null, ret is still 0, so 0 is returned with pid
                    // unchanged.
                    if (tmp != null)
                    {
                        pid = (Int64)tmp;
                        return 0;
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Same as EgServiceCreate, plus a 67-byte EDGESERVICECONFIG block for the node name and
        /// class.
        /// </summary>
        public int EgServiceCreateEx(string stServiceName, string stPath, string stArg, ref System.Int64 pid, EDGESERVICECONFIG config)
        {
            int ret = -1;
            IntPtr p_pid = IntPtr.Zero;
            IntPtr p_config = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    p_pid = Marshal.AllocCoTaskMem(Marshal.SizeOf(pid));
                    p_config = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EDGESERVICECONFIG)));
                }

                // config is copied into its own block, so the caller's struct is not changed by
                // the call.
                Marshal.StructureToPtr(config, p_config, false);

                ret = _C_EgServiceCreateEx(stServiceName, stPath, stArg, p_pid, p_config);
                if (ret == 0)
                {
                    //Int64, 符号付き 64 ビット整数型
                    byte[] byBuffer = new byte[Marshal.SizeOf(pid)];
                    Marshal.Copy(p_pid, byBuffer, 0, Marshal.SizeOf(pid));

                    object tmp = egCommonFunc.GetTagAnyData(byBuffer, EGDEFINE.egTagDataType.Int64, 0);
                    if (tmp != null)
                    {
                        pid = (Int64)tmp;
                        return 0;
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (p_pid != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p_pid);
                }
                if (p_config != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p_config);
                }
            }
        }
        /// <summary>
        /// The supported names are Path, Arg, NodeName, Name, MailboxName and IndexValue. Any other
        /// name returns -1 with no native call.
        /// </summary>
        public int EgServiceGetProperty(string stName, string stPropName, ref object value)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //name separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // Path and Arg are 261 bytes, NodeName 65, Name 25, MailboxName 5 and
                    // IndexValue 4.
                    if (String.Compare(stPropName, "Path", true) == 0)
                    {
                        // 261 bytes holds a 260-character path plus NUL, the same width as
                        // EDGECONFIG.Path.
                        m_size = 261;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Arg", true) == 0)
                    {
                        m_size = 261;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "NodeName", true) == 0)
                    {
                        m_size = 65;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        // Service names are read into 25 bytes, the same width as a collector's
                        // OwnerName.
                        m_size = 25;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "MailboxName", true) == 0)
                    {
                        // MailboxName is read into 5 bytes, so the name holds at most 4 characters
                        // plus a terminating NUL.
                        m_size = 5;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "IndexValue", true) == 0)
                    {
                        // IndexValue is read as a 4-byte UInt32.
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr = Marshal.AllocCoTaskMem(m_size);
                    }
                }
                if (pIntPtr != IntPtr.Zero)
                {
                    ret = _C_EgServiceGetProperty(stName, stPropName, pIntPtr, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];
                        Marshal.Copy(pIntPtr, byBuffer, 0, m_size);
                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }
                return ret;
            }

            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// Same table as EgServiceGetProperty; the index goes into its own 8-byte block.
        /// </summary>
        public int EgServiceGetPropertyByIndex(EGOBJINDEX index, string stPropName, ref object value)
        {
            int ret = -1;

            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIntPtr2 = IntPtr.Zero;
            Int32 m_size = 0;
            EGDEFINE.egTagDataType type = EGDEFINE.egTagDataType.UNDEFINE;
            try
            {
                //name separate
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    if (String.Compare(stPropName, "Path", true) == 0)
                    {
                        m_size = 261;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Arg", true) == 0)
                    {
                        m_size = 261;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "NodeName", true) == 0)
                    {
                        m_size = 65;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "Name", true) == 0)
                    {
                        m_size = 25;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "MailboxName", true) == 0)
                    {
                        m_size = 5;
                        type = EGDEFINE.egTagDataType.String;
                    }
                    else if (String.Compare(stPropName, "IndexValue", true) == 0)
                    {
                        m_size = Marshal.SizeOf(typeof(UInt32));
                        type = EGDEFINE.egTagDataType.UInt32;
                    }
                    if (m_size > 0)
                    {
                        pIntPtr2 = Marshal.AllocCoTaskMem(m_size);
                    }
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    Marshal.StructureToPtr(index, pIntPtr, false);
                }
                if (pIntPtr2 != IntPtr.Zero)
                {
                    ret = _C_EgServiceGetPropertyByIndex(pIntPtr, stPropName, pIntPtr2, (UInt32)m_size);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[m_size];

                        Marshal.Copy(pIntPtr2, byBuffer, 0, m_size);
                        value = egCommonFunc.GetTagAnyData(byBuffer, type, 0);
                    }
                }
                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }

                if (pIntPtr2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr2);
                }
            }
        }
        public int EgServiceGetCount(ref UInt32 itemNum)
        {
            int ret = -1;
            try
            {
                ret = _C_EgServiceGetCount(ref itemNum);
                return ret;
            }

            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// Same buffer scheme as EgTagGetEnum.
        /// </summary>
        public int EgServiceGetEnum(ref EGOBJINDEX[] indexArry, ref UInt32 itemNum)
        {
            int ret = -1;
            System.IntPtr pBuffer = System.IntPtr.Zero;
            Int32 Space = Marshal.SizeOf(typeof(EGOBJINDEX));

            try
            {
                Int32 byteLen = indexArry.Count() * Space;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pBuffer = Marshal.AllocCoTaskMem(byteLen);
                }
                ret = _C_EgServiceGetEnum(pBuffer, (UInt32)byteLen, ref itemNum);
                if (ret == 0)
                {
                    for (int i = 0; i < itemNum; i++)
                    {
                        indexArry[i] = (EGOBJINDEX)Marshal.PtrToStructure(pBuffer + (Space * i), typeof(EGOBJINDEX));
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBuffer);
                }
            }
        }

        //時間取得関数

        /// <summary>
        /// 指定した時間構造体にUnixタイムスタンプを格納する
        /// </summary>
        /// <param name="stTimeStamp"></param>
        /// <returns></returns>
        public int EgGetTimeStamp(ref EG_TIME_STAMP stTimeStamp)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    // The block is 16 bytes under the default layout of EG_TIME_STAMP.
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EG_TIME_STAMP)));
                }
                // The caller's struct is copied in first, so the native call receives initialized
                // memory. The result is read back whatever the return code.
                Marshal.StructureToPtr(stTimeStamp, pIntPtr, false);
                ret = _C_EgGetTime(pIntPtr);
                stTimeStamp = (EG_TIME_STAMP)Marshal.PtrToStructure(pIntPtr, typeof(EG_TIME_STAMP));

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as EgGetTimeStamp, using the EG_TIME_VAL layout.
        /// </summary>
        public int EgGetTimeVal(ref EG_TIME_VAL stTimeVal)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EG_TIME_VAL)));
                }
                Marshal.StructureToPtr(stTimeVal, pIntPtr, false);
                ret = _C_EgGetTimeVal(pIntPtr);
                stTimeVal = (EG_TIME_VAL)Marshal.PtrToStructure(pIntPtr, typeof(EG_TIME_VAL));

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        /// <summary>
        /// Both arrays are copied into native blocks, and byDst's length tells the native side how
        /// much room it has.
        /// </summary>
        public int EgDecode(ref Byte[] byDst, Byte[] bySrc, String addrformat, ref uint actualsize)
        {
            int ret = -1;
            IntPtr pTagData1 = IntPtr.Zero;
            IntPtr pTagData2 = IntPtr.Zero;
            try
            {
                // A null or empty array on either side returns -1 before any allocation.
                if( byDst == null || byDst.Length == 0 || bySrc == null || bySrc.Length == 0){
                    return -1;
                }

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pTagData1 = Marshal.AllocCoTaskMem (byDst.Length);
                    pTagData2 = Marshal.AllocCoTaskMem (bySrc.Length);

                }
                Marshal.Copy(bySrc , 0, pTagData2,bySrc.Length);
                // The destination is also copied in, so bytes the native side does not write keep
                // their old values. Both arrays must be non-empty, or -1 is returned before
                // anything is allocated.
                Marshal.Copy(byDst, 0, pTagData1, byDst.Length);

                // actualsize is passed by ref and may be set by the native side on any outcome.
                ret = _C_EgDecode(pTagData1, (uint)byDst.Length, pTagData2, (uint)bySrc.Length, addrformat, ref actualsize);

                if (ret == 0)
                {
                    // The whole destination array is copied back on success, not just actualsize
                    // bytes.
                    Marshal.Copy(pTagData1, byDst, 0, byDst.Length);
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pTagData1 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pTagData1);
                }
                if (pTagData2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pTagData2);
                }
            }
        }

        /// <summary>
        /// Same steps as EgDecode, calling the native encoder instead.
        /// </summary>
        public int EgEncode(ref Byte[] byDst, Byte[] bySrc, String addrformat, ref uint actualsize)
        {
            int ret = -1;
            IntPtr pTagData1 = IntPtr.Zero;
            IntPtr pTagData2 = IntPtr.Zero;
            try
            {
                if (byDst == null || byDst.Length == 0 || bySrc == null || bySrc.Length == 0)
                {
                    return -1;
                }

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pTagData1 = Marshal.AllocCoTaskMem(byDst.Length);
                    pTagData2 = Marshal.AllocCoTaskMem(bySrc.Length);

                }
                Marshal.Copy(bySrc, 0, pTagData2, bySrc.Length);
                Marshal.Copy(byDst, 0, pTagData1, byDst.Length);

                ret = _C_EgEncode(pTagData1, (uint)byDst.Length, pTagData2, (uint)bySrc.Length, addrformat, ref actualsize);

                if (ret == 0)
                {
                    Marshal.Copy(pTagData1, byDst, 0, byDst.Length);
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pTagData1 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pTagData1);
                }
                if (pTagData2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pTagData2);
                }
            }
        }

        /// <summary>
        /// Returns a string rather than a code, so any failure shows only as an empty result.
        /// </summary>
        public String EgMakeAddress(Int32 offset, Int16 size)
        {
            IntPtr ret = System.IntPtr.Zero;

            try
            {
                // The address text is limited to 24 characters including NUL. A null pointer from
                // the native side gives an empty string.
                uint bufflen = 24;
                StringBuilder str = new StringBuilder((int)bufflen);
                // bufflen matches the StringBuilder capacity, so the native side knows how much
                // room it has.
                ret = _C_EgMakeAddress(offset, size, str, bufflen);
                if (ret != System.IntPtr.Zero)
                {
                    return str.ToString();
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The marshalling attributes on addrformat have no effect on this managed method; the
        /// string is marshalled by the import it calls.
        /// </summary>
        public int EgParseAddress([In, MarshalAs(UnmanagedType.LPStr)] String addrformat, ref int offset, ref uint size, ref short bit, ref byte typemode)
        {
            int ret = -1;

            try
            {
                ret = _C_EgParseAddress(addrformat, ref offset, ref size, ref bit, ref typemode) ;

                return ret;
            }
            catch
            {
                return ret;
            }
        }

        //Segment系関数
        public int EgTagInitSegment()
        {
            int ret = -1;

            try
            {
                ret = _C_EgTagInitSegment();

                return ret;
            }
            catch
            {
                return ret;
            }
        }


        /// <summary>
        /// pBuffer is filled in place, and only when the read returns 0; on failure it keeps its
        /// earlier contents. A null array throws on .Length and gives -1.
        /// </summary>
        public int EgTagReadSegment(string stName, UInt16 wOffset, ref Byte[] pBuffer)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            ushort usSize = 0;

            try
            {
                // The buffer length sets the transfer size and is cast to UInt16. Arrays longer
                // than 65535 bytes wrap to a smaller size, while the copy back still uses the full
                // array length.
                usSize = (UInt16)pBuffer.Length;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem((int)usSize);
                }

                ret = _C_EgTagReadSegment(stName, wOffset, pIntPtr, usSize);
                if (ret == 0)
                {
                    Marshal.Copy(pIntPtr, pBuffer, 0, pBuffer.Length);
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// The whole array is copied into the block before the write, and wOffset goes through
        /// unchanged.
        /// </summary>
        public int EgTagWriteSegment(string stName, UInt16 wOffset, Byte[] pBuffer)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            ushort usSize = 0;

            try
            {
                usSize = (UInt16)pBuffer.Length;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem((int)usSize);
                }
                Marshal.Copy(pBuffer, 0, pIntPtr, pBuffer.Length);

                ret = _C_EgTagWriteSegment(stName, wOffset, pIntPtr, usSize);

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        public int EgTagIsAliveSegment(string stName)
        {
            int ret = -1;

            try
            {
                ret = _C_EgTagIsAliveSegment(stName);

                return ret;
            }
            catch
            {
                return ret;
            }
        }
        /// <summary>
        /// Same checks and 49-byte name buffer as EgTagCreateSp, with a Size argument added.
        /// </summary>
        public int EgTagCreateSegment(string stName, UInt16 Type, UInt16 Size, string stSource, string stComment, ref Object regName, ref UInt16 isLink)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;

            try
            {
                if (stName.Length > 48 || stSource.Length > 512)
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }
             
                int nBuffLen = 49;
                EGDEFINE.egTagDataType enDataType = EGDEFINE.egTagDataType.String;

                // Alloc memory
                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem(nBuffLen);
                }

                if (pIntPtr != IntPtr.Zero)
                {
                    ret = _C_EgTagCreateSegment(stName, Type, Size, stSource, stComment, pIntPtr, (UInt32)nBuffLen, ref isLink);
                    if (ret == 0)
                    {
                        byte[] byBuffer = new byte[nBuffLen];

                        Marshal.Copy(pIntPtr, byBuffer, 0, nBuffLen);
                        regName = egCommonFunc.GetTagAnyData(byBuffer, enDataType, 0);
                    }
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                // Free memory
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }
        /// <summary>
        /// pString keeps its value unless the native read returns 0.
        /// </summary>
        public int EgTagReadString(string stName, ref String pString, UInt16 wSize)
        {
            int ret = -1;

            try
            {
                // wSize is the capacity, including the terminator, passed to the native side.
                StringBuilder sDATA3W = new StringBuilder((int)wSize);

                ret = _C_EgTagReadString(stName, sDATA3W, wSize);
                if (ret == 0)
                {
                    pString = sDATA3W.ToString();
                }

                return ret;
            }
            catch
            {
                return ret;
            }
        }

        /// <summary>
        /// There is no length or null check here, so a null pString reaches the native side as a
        /// null pointer.
        /// </summary>
        public int EgTagWriteString(string stName, string pString)
        {
            int ret = -1;

            try
            {
                ret = _C_EgTagWriteString(stName, pString);

                return ret;
            }
            catch
            {
                return ret;
            }
        }

        //Segment By関数
        public int EgTagReadSegmentByIndex(EGOBJINDEX index, UInt16 wOffset, ref Byte[] pBuffer)
        {
            // The index goes into its own block, and the read fills pBuffer in place on success.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIndex = IntPtr.Zero;
            ushort usSize = 0;

            try
            {
                usSize = (UInt16)pBuffer.Length;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIndex = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    pIntPtr = Marshal.AllocCoTaskMem((int)usSize);
                }
                Marshal.StructureToPtr(index, pIndex, false);

                ret = _C_EgTagReadSegmentByIndex(pIndex, wOffset, pIntPtr, usSize);
                if (ret == 0)
                {
                    Marshal.Copy(pIntPtr, pBuffer, 0, pBuffer.Length);
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIndex != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIndex);
                }
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        /// <summary>
        /// Copies the array and the index into separate blocks before the write.
        /// </summary>
        public int EgTagWriteSegmentByIndex(EGOBJINDEX index, UInt16 wOffset, Byte[] pBuffer)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            IntPtr pIndex = IntPtr.Zero;
            ushort usSize = 0;

            try
            {
                usSize = (UInt16)pBuffer.Length;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIndex = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EGOBJINDEX)));
                    pIntPtr = Marshal.AllocCoTaskMem((int)usSize);
                }
                Marshal.Copy(pBuffer, 0, pIntPtr, pBuffer.Length);
                Marshal.StructureToPtr(index, pIndex, false);

                ret = _C_EgTagWriteSegmentByIndex(pIndex, wOffset, pIntPtr, usSize);

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIndex != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIndex);
                }
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        //Entry指定
        public int EgTagReadSegmentByEntry(IntPtr entry, UInt16 wOffset, ref Byte[] pBuffer)
        {
            // Same as EgTagReadSegment, with the tag selected by its Entry pointer.
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            ushort usSize = 0;

            try
            {
                usSize = (UInt16)pBuffer.Length;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem((int)usSize);
                }

                ret = _C_EgTagReadSegmentByEntry(entry, wOffset, pIntPtr, usSize);
                if (ret == 0)
                {
                    Marshal.Copy(pIntPtr, pBuffer, 0, pBuffer.Length);
                }

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        /// <summary>
        /// Same as EgTagWriteSegment, with the tag selected by its Entry pointer.
        /// </summary>
        public int EgTagWriteSegmentByEntry(IntPtr entry, UInt16 wOffset, Byte[] pBuffer)
        {
            int ret = -1;
            IntPtr pIntPtr = IntPtr.Zero;
            ushort usSize = 0;

            try
            {
                usSize = (UInt16)pBuffer.Length;

                RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    pIntPtr = Marshal.AllocCoTaskMem((int)usSize);
                }
                Marshal.Copy(pBuffer, 0, pIntPtr, pBuffer.Length);

                ret = _C_EgTagWriteSegmentByEntry(entry, wOffset, pIntPtr, usSize);

                return ret;
            }
            catch
            {
                return ret;
            }
            finally
            {
                if (pIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pIntPtr);
                }
            }
        }

        //Instance関数(Callback/trigger)
        /// <summary>
        /// 指定したタグのイベント処理を、Callback等で実行指定する
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public int EgFW_AddTagTrigger(string tagName)
        {
            // Nothing is recorded on the managed side; the tag name goes straight to the native
            // call, whose code is returned.
            int ret = -1;
            try
            {
                // Only the empty string is rejected here. A null tagName throws, and the method
                // returns -1.
                if (tagName.Equals(""))
                {
                    return EGDEFINE.EDGE_WRAP_PARAM_INVALID;
                }
                ret = _C_EgFW_AddTagTrigger(tagName);
                return ret;
            }
            catch
            {
                return ret;
            }
        }
    }
}
