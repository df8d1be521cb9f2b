/*
 * Feeds SocketServerMessage values straight into SocketDataHelper.SocketDataHandler and checks the
 * shared StaticData fields it leaves behind. Because that state is static, each test first sets
 * the fields it reads, and the "server" collection keeps these tests from running in parallel with
 * the other tests in that collection. The last test builds a real loopback TCP pair so it can
 * capture what the handler sends back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using Newtonsoft.Json;
using SocketSharp.Tcp;
using Xunit;
using static EvlaNia.Tests.ServerFixture;

namespace EvlaNia.Tests
{
    /// <summary>
    /// Each kind of server message lands where the view models read it.
    /// </summary>
    [Collection("server")]
    public class SocketDataHelperTests
    {
        [Fact]
        public void LoginAnswer_IsTakenOnlyWhileWaitedFor()
        {
            var user = new UserModel { Username = "late" };
            // Clear any login state left by other tests, so the null checks below prove that the
            // handler dropped the answer.
            StaticData.User = null;
            StaticData.IsLoginSuccess = null;
            StaticData.WaitForLogin = false;

            // While WaitForLogin is false, a login answer must change nothing, even one that
            // reports success.
            SocketDataHelper.SocketDataHandler(new SocketServerMessage { Type = SocketServerMessageType.Login, IsSuccess = true, User = user });
            Assert.Null(StaticData.IsLoginSuccess);
            Assert.Null(StaticData.User);

            StaticData.WaitForLogin = true;
            SocketDataHelper.SocketDataHandler(new SocketServerMessage { Type = SocketServerMessageType.Login, IsSuccess = true, User = user });
            // Reset straight after the call, so later tests do not start out waiting for a login.
            StaticData.WaitForLogin = false;
            Assert.True(StaticData.IsLoginSuccess);
            Assert.Same(user, StaticData.User);
            // A successful login also leaves ChatMessages empty.
            Assert.Empty(StaticData.ChatMessages);
        }

        [Fact]
        public void Update_ReplacesEachDataItCarries_AndNoUserAfterLogout()
        {
            var message = new SocketServerMessage
            {
                Type = SocketServerMessageType.Update,
                User = new UserModel { Username = "guest", AccountBalance = 1234 },
                HourPrice = 8000,
                Categories = new List<CategoryModel> { new CategoryModel { Id = 1, Name = "Đồ uống", Show = true } },
                Products = new List<ServiceModel> { new ServiceModel { Id = 1, Name = "Coca-Cola", Stock = 3 } },
                Combos = new List<ComboModel> { new ComboModel { Id = 2 } },
                Orders = new List<OrderModel> { new OrderModel { Id = 7 } },
                OrderDetails = new List<OrderDetailModel> { new OrderDetailModel { OrderId = 7 } },
                CurrentCombo = new UserComboModel { ComboId = 2 }
            };
            // With no user logged in, the User carried by an Update must not be stored.
            StaticData.User = null;
            SocketDataHelper.SocketDataHandler(message);
            Assert.Null(StaticData.User);
            Assert.Equal(8000m, StaticData.HourPrice);
            Assert.Same(message.Categories, StaticData.Categories);
            Assert.Same(message.Products, StaticData.Products);
            Assert.Same(message.Combos, StaticData.Combos);
            Assert.Same(message.Orders, StaticData.Orders);
            Assert.Same(message.OrderDetails, StaticData.OrderDetails);
            Assert.Same(message.CurrentCombo, StaticData.CurrentCombo);

            StaticData.User = new UserModel { Username = "guest" };
            // This Update carries only User; the assertion on Orders shows that a field missing
            // from a message keeps its earlier value, here the list from the first message.
            SocketDataHelper.SocketDataHandler(new SocketServerMessage { Type = SocketServerMessageType.Update, User = message.User });
            // Now that someone is logged in, the balance of 1234 reaches StaticData.User.
            Assert.Equal(1234m, StaticData.User.AccountBalance);
            Assert.Same(message.Orders, StaticData.Orders);
        }

        [Fact]
        public void RemoteLogoutAndChat_LandWhereTheWindowsReadThem()
        {
            StaticData.IsLoggedOut = false;
            SocketDataHelper.SocketDataHandler(new SocketServerMessage { Type = SocketServerMessageType.Logout });
            Assert.True(StaticData.IsLoggedOut);
            // Clear the flag again so no other test sees a logged-out state.
            StaticData.IsLoggedOut = false;

            // A fresh collection means the assertion sees only the line added here.
            StaticData.ChatMessages = new ObservableCollection<ChatMessage>();
            var line = new ChatMessage { Message = "Xin chào", IsServer = true };
            SocketDataHelper.SocketDataHandler(new SocketServerMessage { Type = SocketServerMessageType.Communicate, ChatMessage = line });
            Assert.Equal(new[] { line }, StaticData.ChatMessages);
        }

        [Fact]
        public async Task ConnectRequest_AnnouncesThePcAgain()
        {
            // Port 0 lets the system pick a free port, which the client then reads back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Kept so the finally block can restore the shared connection.
            var serverConnection = StaticData.Connection;
            try
            {
                var announced = new List<SocketClientMessage>();
                var client = new TCPConnection("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
                // The connect is started before the accept is awaited, because the accept
                // completes only once this client dials in.
                var connecting = client.ConnectAsync();
                var peer = new TCPConnection(await listener.AcceptTcpClientAsync());
                // Each payload the peer receives is decoded from UTF-8 JSON into a
                // SocketClientMessage.
                peer.OnReceive += ctx => announced.Add(JsonConvert.DeserializeObject<SocketClientMessage>(Encoding.UTF8.GetString(ctx.Payload)));
                await peer.ConnectAsync();
                await connecting;
                // The handler answers over StaticData.Connection and takes the name from
                // StaticData.User, so both must point at this test's values.
                StaticData.Connection = client;
                StaticData.User = new UserModel { Username = "guest" };

                SocketDataHelper.SocketDataHandler(new SocketServerMessage { Type = SocketServerMessageType.ConnectRequest });
                // Delivery is asynchronous, so WaitFor from ServerFixture polls until the
                // announcement arrives.
                Assert.True(WaitFor(() => announced.Count > 0));
                Assert.Equal(SocketClientMessageType.Connect, announced[0].Type);
                Assert.Equal("guest", announced[0].Username);
            }
            finally
            {
                // Put back the saved connection even when an assertion fails.
                StaticData.Connection = serverConnection;
                listener.Stop();
            }
        }
    }
}
