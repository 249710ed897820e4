using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Issue 8: connect, resume, the online match and a lost connection, against the server stand-in.</summary>
    public sealed class OnlineTests : Online
    {
        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port; }

        [Fact]
        public void ConnectStoresAccountAndNextConnectResumesIt()
        {
            Address = "ws://127.0.0.1:" + FreePort() + "/pvp";
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Could not connect. Try again.");

            StartServer();
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected. Ranked 1v1: 1000 / 2v2: 1000");
            string id = Client.AccountId;
            Assert.StartsWith("p", id);

            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected. Ranked 1v1:");
            Assert.Equal(id, Client.AccountId);
        }
    }
}
