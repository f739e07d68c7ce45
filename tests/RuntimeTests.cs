using System;
using System.Threading;
using RTedge;
using Xunit;

namespace Tests
{
    public class RuntimeTests
    {
        [Fact]
        public void EgInitDeliversAMessageToTheHandler()
        {
            edge_API api = Store.Api();
            var got = new System.Collections.Concurrent.BlockingCollection<string>();
            edge_API.EDGECONFIG config = api.EDGE_CONFIG_DEFAULT;
            config.bReadXmlF = 0;
            config.mInstMessFunc = (sender, no, param) => { got.Add(sender + "/" + no + "/" + param.Length); return 0; };
            Assert.Equal(0, api.EgInit(config));
            try
            {
                Assert.Equal(0, api.EgMailboxSendSC(api.EGFW.ServiceRealName, "Tester", 102, new byte[] { 1, 2, 3 }));
                string msg;
                Assert.True(got.TryTake(out msg, 5000));
                Assert.Equal("Tester/102/3", msg);
            }
            finally
            {
                api.EgFinalize();
            }
        }
    }
}
