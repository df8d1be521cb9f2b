using System;
using System.IO;
using System.Net;
using System.Threading;
using BillingServer;
using EvlaNia.Data;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvlaNia.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, named in config.ini, and the client's socket
    /// opened through SocketService as the program opens it.
    /// </summary>
    public class ServerFixture
    {
        public Server Server { get; }

        public ServerFixture()
        {
            Server = new Server(ServerData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")), IPAddress.Loopback, 0);
            Server.Start();
            Config.SetString("Connection", "IpAddress", "127.0.0.1");
            Config.SetString("Connection", "Port", Server.Port.ToString());
            SocketService.InitSocket();
            Assert.True(WaitFor(() => StaticData.Connection.Open, 15000), "the client did not connect");
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            for (var waited = 0; !condition(); waited += 50)
            {
                if (waited >= milliseconds) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Logs in as LoginViewModel does: WaitForLogin set, the login message sent, then the answer awaited.
        /// </summary>
        public static void LogIn(string username, string password)
        {
            StaticData.IsLoginSuccess = null;
            StaticData.WaitForLogin = true;
            SocketService.SendMessage(new SocketClientMessage { Type = SocketClientMessageType.Login, Username = username, Password = password });
            Assert.True(WaitFor(() => StaticData.IsLoginSuccess != null), "no login answer");
            StaticData.WaitForLogin = false;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
