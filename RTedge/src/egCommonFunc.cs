/*
 * Decodes one typed value from a byte buffer at a given offset, and copies a marshalable object
 * into a byte array holding its unmanaged layout. GetTagAnyData reads numbers through BitConverter
 * in the machine's byte order. fnObjToBy gives 0 on success and -1 on any exception instead of
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RTedge
{
    /// <summary>
    /// 共通関数
    /// </summary>
    public static class egCommonFunc
    {
        /// <summary>
        /// バイト配列のoffset位置の値を、指定した型のオブジェクトで返す
        /// </summary>
        public static object GetTagAnyData(byte[] data, EGDEFINE.egTagDataType type, int offset)
        {
            // A type with no case here gives null rather than an error, so callers must check for
            // null.
            switch (type)
            {
                case EGDEFINE.egTagDataType.Boolean: return BitConverter.ToBoolean(data, offset);
                // The cast only reinterprets the bit pattern, so 0xFE gives -2 instead of
                // overflowing.
                case EGDEFINE.egTagDataType.SByte: return unchecked((sbyte)data[offset]);
                case EGDEFINE.egTagDataType.Byte: return data[offset];
                case EGDEFINE.egTagDataType.Int16: return BitConverter.ToInt16(data, offset);
                case EGDEFINE.egTagDataType.UInt16: return BitConverter.ToUInt16(data, offset);
                case EGDEFINE.egTagDataType.Int32: return BitConverter.ToInt32(data, offset);
                case EGDEFINE.egTagDataType.UInt32: return BitConverter.ToUInt32(data, offset);
                case EGDEFINE.egTagDataType.Int64: return BitConverter.ToInt64(data, offset);
                case EGDEFINE.egTagDataType.Single: return BitConverter.ToSingle(data, offset);
                case EGDEFINE.egTagDataType.Double: return BitConverter.ToDouble(data, offset);
                case EGDEFINE.egTagDataType.String:
                    // The string ends at the first zero byte at or after offset, or at the
                    // buffer's end if there is none. For "xAB\0C" read at offset 1, the zero is at
                    // index 3, so the length is 3 - 1 = 2 and the result is "AB".
                    int end = Array.IndexOf(data, (byte)0, offset);
                    return Encoding.ASCII.GetString(data, offset, (end < 0 ? data.Length : end) - offset);
                default: return null;
            }
        }

        /// <summary>
        /// 構造体をバイト配列に変換する (0:成功)
        /// </summary>
        public static int fnObjToBy(object obj, ref byte[] bytes)
        {
            IntPtr p = IntPtr.Zero;
            try
            {
                // An exception from sizing, allocating or copying lands in the catch and returns
                // -1; bytes is only replaced once marshaling has succeeded.
                int size = Marshal.SizeOf(obj);
                p = Marshal.AllocCoTaskMem(size);
                Marshal.StructureToPtr(obj, p, false);
                // The caller's array is replaced by one of exactly the marshaled size, so the
                // length it had before does not matter.
                bytes = new byte[size];
                Marshal.Copy(p, bytes, 0, size);
                return 0;
            }
            catch
            {
                return -1;
            }
            finally
            {
                // Memory is freed only when it was allocated, which covers a failure inside SizeOf
                // before any allocation.
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(p);
                }
            }
        }
    }
}
