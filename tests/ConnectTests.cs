using System.Net;
using System.Net.Sockets;
using KNmDaconBD;
using Xunit;

namespace KNmDaconBD.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void LoginWithServerDownReportsTheConnectionError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var dacon = new KNmDacon();
            dacon.Set_Appserver("127.0.0.1", port.ToString());
            int result = dacon.ProgramLogin(new object[] { "ana" }, out object dataOut, out string error);

            Assert.Equal(0, result);
            Assert.Equal(0, dataOut);
            Assert.Contains(port.ToString(), error);
        }
    }
}
