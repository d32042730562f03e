/*
 * Checks ServerStatus against a live loopback listener, a released port and no host.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace MuLauncher.Tests
{
    public class ServerStatusTests
    {
        [Fact]
        public async Task ListeningServerIsOnlineAndClosedPortOrNoHostIsOffline()
        {
            // Port 0 lets the system pick a free port.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                int port = ((IPEndPoint)server.LocalEndpoint).Port;
                var online = await ServerStatus.CheckAsync("127.0.0.1", port);
                Assert.Equal(ServerState.Online, online.Item1);
                // The latency cannot exceed the 4000 ms timeout.
                Assert.InRange(online.Item2, 0, 4000);
            }
            finally { server.Stop(); }

            // FreePort has already stopped its listener, so nothing listens there and the connect
            // fails.
            Assert.Equal(ServerState.Offline, (await ServerStatus.CheckAsync("127.0.0.1", TestSupport.FreePort())).Item1);
            Assert.Equal(ServerState.Offline, (await ServerStatus.CheckAsync(null, 0)).Item1);
        }
    }
}
