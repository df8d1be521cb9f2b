using System.Linq;
using EvlaNia.Data;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;
using Xunit;
using static EvlaNia.Tests.ServerFixture;

namespace EvlaNia.Tests
{
    /// <summary>
    /// Login and the requests of a session, through SocketService against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class SessionTests
    {
        /// <summary>
        /// xUnit hands in the collection's single fixture; it is used here to read the server's
        /// port and to run commands on it.
        /// </summary>
        private readonly ServerFixture fixture;

        public SessionTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Login_WrongPasswordGivesServersReason_RightOneStartsSession()
        {
            // The wrong password comes first so the server's reason is checked; the second login
            // must then succeed on the same connection.
            LogIn("guest", "wrong");
            Assert.False(StaticData.IsLoginSuccess);
            Assert.Equal("Sai mật khẩu!", StaticData.LoginExceptionMessage);

            LogIn("guest", "123456");
            Assert.True(StaticData.IsLoginSuccess);
            Assert.Equal("guest", StaticData.User.Username);
            Assert.Equal(10000m, StaticData.HourPrice);
            Assert.NotNull(StaticData.ChatMessages);
        }

        [Fact]
        public void BuyTopupAndCombo_ComeBackAsOrdersAndBalance()
        {
            LogIn("guest", "123456");
            var balance = StaticData.User.AccountBalance;

            SocketService.SendMessage(new SocketClientMessage
            {
                Type = SocketClientMessageType.Buy,
                Products = new[] { new SocketMessageProductModel { ProductId = 1, Quantity = 2 } }.ToList(),
                Description = "ít đá"
            });
            // The purchase is expected back with OrderTypeId 3 and the topup with 1, so orders are
            // found by type rather than by position.
            Assert.True(WaitFor(() => StaticData.Orders.Any(x => x.OrderTypeId == 3)));
            var purchase = StaticData.Orders.Single(x => x.OrderTypeId == 3);
            Assert.Equal(OrderModel.OrderStatusCode.Pending, purchase.OrderStatus);
            // 30000 for a quantity of 2 means 15000 per unit in the server data.
            Assert.Equal(30000m, purchase.Price);
            Assert.Contains(StaticData.OrderDetails, x => x.OrderId == purchase.Id && x.ProductName == "Coca-Cola" && x.Quantity == 2);

            SocketService.SendMessage(new SocketClientMessage { Type = SocketClientMessageType.Topup, TopupAmount = 50000 });
            Assert.True(WaitFor(() => StaticData.Orders.Any(x => x.OrderTypeId == 1 && x.Price == 50000)));

            SocketService.SendMessage(new SocketClientMessage { Type = SocketClientMessageType.Combo, ComboId = 1, ComboProductId = -1, Username = "guest" });
            Assert.True(WaitFor(() => StaticData.CurrentCombo != null));
            Assert.Equal(1, StaticData.CurrentCombo.ComboId);
            // With the topup still pending, the combo is expected to take 50000; completing the
            // 50000 topup below restores the starting balance.
            Assert.Equal(balance - 50000, StaticData.User.AccountBalance);

            // The cashier completes the topup: the balance comes back credited.
            var topup = StaticData.Orders.Single(x => x.OrderTypeId == 1);
            fixture.Server.Execute($"done {topup.Id}");
            Assert.True(WaitFor(() => StaticData.User.AccountBalance == balance));
        }

        [Fact]
        public void FirstTimePassword_IsStoredAndSentBack()
        {
            LogIn("newbie", "anything");
            Assert.True(StaticData.IsLoginSuccess);
            // A first-time user has an empty stored password, and the change request sends that
            // empty value as the current one.
            Assert.Equal("", StaticData.User.Password);

            SocketService.SendMessage(new SocketClientMessage
            {
                Type = SocketClientMessageType.ChangePassword,
                Username = StaticData.User.Username,
                Password = StaticData.User.Password,
                NewPassword = "abc123"
            });
            Assert.True(WaitFor(() => StaticData.User.Password == "abc123"));
        }

        [Fact]
        public void Config_WhatSetStringWritesIsReadBack()
        {
            // The fixture wrote the port as a string, so reading it back as a ushort checks the
            // round trip.
            Assert.Equal((ushort)fixture.Server.Port, Config.GetUshort("Connection", "Port"));
            Config.SetString("General", "ShutdownInterval", "45.5");
            Assert.Equal("45.5", Config.GetString("General", "ShutdownInterval"));
            Assert.Equal(45.5, Config.GetDouble("General", "ShutdownInterval"));
        }
    }
}
