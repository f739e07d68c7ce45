/*
 * Reads a service's scan list from an XML file named after the service and splits its IN and OUT
 * entries into two lists. It also passes runtime messages to a user handler as byte arrays and
 * writes one-line timestamped logs to standard output. ServiceRealName defaults to the executable
 * name and must be set before Initialize, which uses it for the file name. Initialize clears both
 * lists first, so calling it again replaces them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace RTedge
{
    /// <summary>
    /// フレームワーク部 (マネージド側): スキャンリスト、メッセージコールバックの橋渡し、ログ出力
    /// </summary>
    public class edge_FW : IDisposable
    {
        /// <summary>
        /// 実行ファイル名(拡張子なし)。サービス名として使用する
        /// </summary>
        public string ServiceRealName;

        /// <summary>
        /// Only Initialize fills these lists, and Dispose empties them.
        /// </summary>
        public List<EgHgTagRef> tagRef_IN_List = new List<EgHgTagRef>();
        public List<EgHgTagRef> tagRef_OUT_List = new List<EgHgTagRef>();

        //ユーザー設定のメッセージハンドラと、Runtimeから呼ばれるデリゲート(GCされないよう保持)
        public edge_API.InstanceMessageHandler mInstMessFunc;
        public edge_API.CallbackDelegateEx mCallbackMessFuncEx;

        public edge_FW()
        {
            // Element 0 of the command-line args is the program path, so svc/Pump.exe gives Pump.
            ServiceRealName = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
        }

        /// <summary>
        /// スキャンリスト(ServiceRealName.xml)の読み込み
        /// </summary>
        public int Initialize(edge_API._EDGECONFIG config)
        {
            try
            {
                tagRef_IN_List.Clear();
                tagRef_OUT_List.Clear();
                // When bReadXmlF is 0, both lists stay empty and 0 is returned without opening the
                // file.
                if (config.bReadXmlF == 0)
                {
                    return 0;
                }
                // An empty Path falls back to the application's base directory.
                string dir = String.IsNullOrEmpty(config.Path) ? AppDomain.CurrentDomain.BaseDirectory : config.Path;
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(dir, ServiceRealName + ".xml"));
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Only IN and OUT elements directly under the root count; comments, text and
                    // other elements are skipped.
                    if (node.NodeType != XmlNodeType.Element || (node.Name != "IN" && node.Name != "OUT"))
                    {
                        continue;
                    }
                    EgHgTagRef tref = new EgHgTagRef();
                    // A missing attribute gives a null reference and a non-numeric or out-of-range
                    // Type a parse error. Both land in the catch, which logs and returns -1,
                    // keeping the entries read so far.
                    tref.Name = node.Attributes["Name"].Value;
                    tref.Address = node.Attributes["Address"].Value;
                    tref.Type = UInt16.Parse(node.Attributes["Type"].Value);
                    (node.Name == "IN" ? tagRef_IN_List : tagRef_OUT_List).Add(tref);
                }
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "Scan list : {0}", e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Runtimeからのメッセージをバイト配列に変換してユーザーのハンドラへ渡す
        /// </summary>
        public int UserMessageWrap(string senderName, int inMessageNo, IntPtr Data, int inSize)
        {
            // A negative size gives an empty array, and a null pointer with a positive size gives
            // a zeroed array of inSize bytes.
            byte[] param = new byte[inSize > 0 ? inSize : 0];
            if (Data != IntPtr.Zero && inSize > 0)
            {
                Marshal.Copy(Data, param, 0, inSize);
            }
            // mInstMessFunc must be set before this is called, and its result is returned as is.
            return mInstMessFunc(senderName, inMessageNo, param);
        }

        public void PrintLog(string level, string format, params object[] args)
        {
            _PrintSysLog(ServiceRealName, level, format, args);
        }

        /// <summary>
        /// 1行のログ (時刻 サービス名 レベル 本文) を標準出力に書く
        /// </summary>
        public static void _PrintSysLog(string service, string level, string format, params object[] args)
        {
            // With no args the format is written as is, so braces in a plain message never reach
            // String.Format.
            string text = (args == null || args.Length == 0) ? format : String.Format(format, args);
            Console.WriteLine("{0:yyyy/MM/dd HH:mm:ss.fff} {1} {2} {3}", DateTime.Now, service, level, text);
        }

        public void Dispose()
        {
            tagRef_IN_List.Clear();
            tagRef_OUT_List.Clear();
        }
    }
}
