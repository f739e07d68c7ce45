/*
 * Constants and types shared by the wrapper and the runtime: return codes, tag data type numbers,
 * fixed-size ANSI string parameters for messages, and the Type and Size values used when creating
 * tags.
 */
using System;
using System.Runtime.InteropServices;

namespace RTedge
{
    /// <summary>
    /// ラッパーとRuntimeで共通の定義 (戻り値、タグデータ型、メッセージ文字列パラメータ)
    /// </summary>
    public static class EGDEFINE
    {
        //戻り値 (Runtime側と同じ値)
        public const int EDGE_RTCD_NO_UPDATE = 0x1001;              //受信データなし(タイムアウト)
        /// <summary>
        /// Codes in the 0x2000 range are raised on the wrapper side rather than returned by the
        /// runtime.
        /// </summary>
        public const int EDGE_WRAP_PARAM_INVALID = 0x2001;          //ラッパーでのパラメータ不正
        public const int EDGE_FAILED_TO_START_PROCESS = 0x2002;     //プロセス起動失敗

        //メッセージ文字列パラメータの最大文字数 (NULを除く)
        public const int RGMS_PRAMSTRING1L = 259;
        public const int RGMS_PRAMSTRING2L = 129;
        public const int RGMS_PRAMSTRING4L = 64;

        /// <summary>
        /// タグデータ型 (タグのType値と同じ番号)
        /// </summary>
        public enum egTagDataType : ushort
        {
            UNDEFINE = 0,
            Boolean = 1,
            SByte = 2,
            Byte = 3,
            Int16 = 4,
            UInt16 = 5,
            Int32 = 6,
            UInt32 = 7,
            Int64 = 8,
            /// <summary>
            /// There is no member 9, so Single follows Int64 at 10.
            /// </summary>
            Single = 10,
            Double = 11,
            String = 12
        }

        /// <summary>
        /// 文字列パラメータ1個 (260byte)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct RGMSPRAMTSTRING1
        {
            /// <summary>
            /// ByValTStr stores the string inline as a fixed array, and the +1 leaves room for the
            /// terminating NUL: 259 + 1 = 260 bytes, so at most 259 characters are kept.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING1L + 1)]
            public string stParam;
        }

        /// <summary>
        /// 文字列パラメータ2個 (130byte x 2)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct RGMSPRAMTSTRING2
        {
            /// <summary>
            /// Sequential layout places the two fields back to back: 2 × 130 = 260 bytes, the same
            /// size as the one-string struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING2L + 1)]
            public string stParam1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING2L + 1)]
            public string stParam2;
        }

        /// <summary>
        /// 文字列パラメータ4個 (65byte x 4)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct RGMSPRAMTSTRING4
        {
            /// <summary>
            /// Four fields of 65 bytes each also total 260 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING4L + 1)]
            public string stParam1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING4L + 1)]
            public string stParam2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING4L + 1)]
            public string stParam3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RGMS_PRAMSTRING4L + 1)]
            public string stParam4;
        }
    }

    /// <summary>
    /// タグ作成時の型 (Type)
    /// </summary>
    public enum eg_var_type : ushort
    {
        /// <summary>
        /// These values equal egTagDataType Byte (3) and UInt16 (5).
        /// </summary>
        UINT = 3,
        WORD = 5
    }

    /// <summary>
    /// タグ作成時の同期モード (Size)
    /// </summary>
    public enum eg_syn_mode : ushort
    {
        SYN_EDGE = 1,
        SYN_CLOUD = 2
    }
}
