using System;
using System.Globalization;
using System.IO;

namespace RTedge.Example
{
    /// <summary>
    /// The runtime's part for a service, through edge_API:
    ///   create &lt;scanlist.xml&gt;   creates the tags that a scan list names (type from the file)
    ///   send &lt;service&gt; &lt;no&gt;     sends message no to a service (102 run, 103 standby, 101 stop)
    ///   get &lt;tag&gt;                prints a tag's value
    ///   set &lt;tag&gt; &lt;value&gt;        writes a value of the tag's type
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            edge_API api = new edge_API();
            int ret = -1;
            string cmd = args.Length > 0 ? args[0] : "";
            if (cmd == "create" && args.Length == 2)
            {
                // The scan list is read as edge_FW reads a service's own list.
                edge_FW fw = new edge_FW();
                fw.ServiceRealName = Path.GetFileNameWithoutExtension(args[1]);
                edge_API._EDGECONFIG config = api._EDGE_CONFIG_DEFAULT;
                config.Path = Path.GetDirectoryName(Path.GetFullPath(args[1]));
                ret = fw.Initialize(config);
                fw.tagRef_IN_List.AddRange(fw.tagRef_OUT_List);
                foreach (EgHgTagRef tref in fw.tagRef_IN_List)
                {
                    int rc = api.EgTagCreateEx(tref.Name, tref.Type, tref.Address, "");
                    Console.WriteLine("{0} {1}", tref.Name, rc == 0 ? "created" : "failed " + rc);
                }
            }
            else if (cmd == "send" && args.Length == 3)
            {
                ret = api.EgMailboxSendSC(args[1], "Example", Int32.Parse(args[2]));
            }
            else if (cmd == "get" && args.Length == 2)
            {
                object value = null;
                ret = api.EgTagRead(args[1], ref value);
                if (ret == 0)
                {
                    Console.WriteLine(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
            }
            else if (cmd == "set" && args.Length == 3)
            {
                // The current value gives the tag's type.
                object value = null;
                ret = api.EgTagRead(args[1], ref value);
                if (ret == 0)
                {
                    ret = api.EgTagWrite(args[1], Convert.ChangeType(args[2], value.GetType(), CultureInfo.InvariantCulture));
                }
            }
            else
            {
                Console.Error.WriteLine("usage: RTedgeExample create <scanlist.xml> | send <service> <no> | get <tag> | set <tag> <value>");
                return 2;
            }
            if (ret != 0)
            {
                Console.Error.WriteLine("{0} failed: return code {1}", cmd, ret);
            }
            return ret == 0 ? 0 : 1;
        }
    }
}
