/*
 * Stand-in for the café's billing server (not part of this project): it plays the server for the
 * client over the same framed JSON protocol, with users, catalogue, combos and the hour price from
 * data.json. It checks logins, makes orders, moves balances and stock, bills logged-in guests by
 * time, and Execute takes the cashier's commands. All state lives in memory for the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using Newtonsoft.Json;
using SocketSharp;
using SocketSharp.Tcp;

namespace BillingServer
{
    public class ServerData
    {
        public decimal HourPrice { get; set; }
        public List<UserModel> Users { get; set; } = new List<UserModel>();
        public List<CategoryModel> Categories { get; set; } = new List<CategoryModel>();
        public List<ServiceModel> Products { get; set; } = new List<ServiceModel>();
        public List<ComboModel> Combos { get; set; } = new List<ComboModel>();

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        }
    }

    public class Server
    {
        private const int TopupType = 1, PurchaseType = 3, ComboType = 4;
        private static readonly TimeSpan BillingInterval = TimeSpan.FromSeconds(30);

        private class Session
        {
            public TCPConnection Connection;
            public string PcName = "?";
            public string IpAddress = "";
            public UserModel User;
            public DateTime BilledUntil;
        }

        private readonly object sync = new object();
        private readonly ServerData data;
        private readonly TcpListener listener;
        private readonly List<Session> sessions = new List<Session>();
        private readonly List<OrderModel> orders = new List<OrderModel>();
        private readonly List<OrderDetailModel> orderDetails = new List<OrderDetailModel>();
        private readonly Dictionary<int, UserComboModel> userCombos = new Dictionary<int, UserComboModel>();
        private readonly Dictionary<int, List<ChatMessage>> chats = new Dictionary<int, List<ChatMessage>>();
        private Timer billingTimer;

        public Server(ServerData data, IPAddress address, int port)
        {
            this.data = data;
            listener = new TcpListener(address, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            _ = Task.Run(AcceptLoopAsync);
            billingTimer = new Timer(_ => BillAll(), null, BillingInterval, BillingInterval);
        }

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                var session = new Session { Connection = new TCPConnection(await listener.AcceptTcpClientAsync()) };
                session.Connection.OnReceive += ctx => Receive(session, ctx);
                session.Connection.OnConnectionException += ex => Disconnected(session);
                lock (sync) sessions.Add(session);
                await session.Connection.ConnectAsync();
            }
        }

        private void Disconnected(Session session)
        {
            lock (sync)
            {
                if (!sessions.Remove(session)) return;
                EndSession(session);
                Console.WriteLine($"{session.PcName} disconnected");
            }
        }

        private void Receive(Session session, ReceiveContext ctx)
        {
            var message = JsonConvert.DeserializeObject<SocketClientMessage>(Encoding.UTF8.GetString(ctx.Payload));
            lock (sync)
            {
                session.PcName = message.Name ?? session.PcName;
                session.IpAddress = message.IpAddress ?? session.IpAddress;
                if (message.Type != SocketClientMessageType.Connect && message.Type != SocketClientMessageType.Login
                    && message.Type != SocketClientMessageType.UpdateProducts && session.User == null)
                    return;
                switch (message.Type)
                {
                    case SocketClientMessageType.Connect:
                        Console.WriteLine($"{session.PcName} ({session.IpAddress}) connected");
                        // A PC that reconnects during a session names its user, and the session goes on.
                        var user = FindUser(message.Username);
                        if (user != null && session.User == null && SessionOf(user) == null) OpenSession(session, user);
                        break;
                    case SocketClientMessageType.Login:
                        Login(session, message);
                        break;
                    case SocketClientMessageType.Logout:
                        EndSession(session);
                        break;
                    case SocketClientMessageType.UpdateProducts:
                        Send(session, Catalogue());
                        break;
                    case SocketClientMessageType.Buy:
                        Buy(session, message);
                        break;
                    case SocketClientMessageType.Topup:
                        if (message.TopupAmount <= 0) return;
                        NewOrder(session.User, TopupType, OrderModel.OrderStatusCode.Pending, message.TopupAmount, "");
                        Send(session, OrdersUpdate(session.User));
                        break;
                    case SocketClientMessageType.Combo:
                        BuyCombo(session, message);
                        break;
                    case SocketClientMessageType.ChangePassword:
                        ChangePassword(session, message);
                        break;
                    case SocketClientMessageType.Communicate:
                        if (message.UserMessage == null) return;
                        ChatOf(session.User).Add(message.UserMessage);
                        Console.WriteLine($"[chat] {session.User.Username}: {message.UserMessage.Message}");
                        break;
                }
            }
        }

        private void Login(Session session, SocketClientMessage message)
        {
            var user = FindUser(message.Username);
            var other = user == null ? null : SessionOf(user);
            string refusal =
                user == null ? "Tài khoản không tồn tại!"
                : !string.IsNullOrEmpty(user.Password) && user.Password != message.Password ? "Sai mật khẩu!"
                : other != null && other != session ? "Tài khoản đang được sử dụng ở máy khác!"
                : user.RoleId > 1 && user.AccountBalance + user.PromoBalance <= 0 ? "Tài khoản đã hết tiền, vui lòng nạp thêm!"
                : null;
            if (refusal != null)
            {
                Send(session, new SocketServerMessage { Type = SocketServerMessageType.Login, IsSuccess = false, Message = refusal });
                return;
            }
            EndSession(session);
            OpenSession(session, user);
            Send(session, SessionStart(SocketServerMessageType.Login, user));
            Console.WriteLine($"{user.Username} logged in on {session.PcName}");
        }

        private void OpenSession(Session session, UserModel user)
        {
            session.User = user;
            session.BilledUntil = DateTime.Now;
        }

        private void EndSession(Session session)
        {
            if (session.User == null) return;
            Bill(session);
            Console.WriteLine($"{session.User.Username} logged out of {session.PcName}");
            session.User = null;
        }

        private SocketServerMessage SessionStart(SocketServerMessageType type, UserModel user)
        {
            var message = OrdersUpdate(user);
            message.Type = type;
            message.IsSuccess = true;
            message.User = user;
            message.HourPrice = data.HourPrice;
            message.CurrentCombo = ActiveCombo(user);
            message.ChatMessages = ChatOf(user);
            return message;
        }

        private void Buy(Session session, SocketClientMessage message)
        {
            var lines = (message.Products ?? new List<SocketMessageProductModel>())
                .Select(x => new { Item = x, Product = data.Products.FirstOrDefault(p => p.Id == x.ProductId) })
                .Where(x => x.Product != null && x.Product.IsEnabled && x.Item.Quantity > 0).ToList();
            if (lines.Count == 0) return;
            var order = NewOrder(session.User, PurchaseType, OrderModel.OrderStatusCode.Pending,
                lines.Sum(x => x.Product.Price * x.Item.Quantity), message.Description);
            foreach (var line in lines)
                orderDetails.Add(new OrderDetailModel { OrderId = order.Id, ProductId = line.Product.Id, ProductName = line.Product.Name, Quantity = line.Item.Quantity, Price = line.Product.Price });
            Send(session, OrdersUpdate(session.User));
            Console.WriteLine($"New order #{order.Id} from {session.User.Username}: {Describe(order)}");
        }

        private void BuyCombo(Session session, SocketClientMessage message)
        {
            var user = session.User;
            var combo = data.Combos.FirstOrDefault(x => x.Id == message.ComboId);
            var window = combo == null ? null : ComboWindow(combo, DateTime.Now);
            var sideProduct = combo == null || combo.ProductCategoryId == -1 ? null
                : data.Products.FirstOrDefault(x => x.Id == message.ComboProductId && x.CategoryId == combo.ProductCategoryId && x.IsEnabled && x.Stock > 0);
            string refusal =
                combo == null ? "Combo không tồn tại!"
                : window == null ? "Chưa đến thời gian mở combo"
                : ActiveCombo(user) != null ? "Bạn đang sử dụng combo, không thể mua!"
                : combo.ProductCategoryId != -1 && sideProduct == null ? "Sản phẩm kèm đã chọn đã hết hàng, hãy chọn sản phẩm khác"
                : user.AccountBalance < combo.Price ? "Không đủ tiền trong tài khoản!"
                : null;
            if (refusal != null)
            {
                Send(session, new SocketServerMessage { Type = SocketServerMessageType.Notification, Message = refusal });
                return;
            }
            Bill(session);
            user.AccountBalance -= combo.Price;
            var order = NewOrder(user, ComboType, OrderModel.OrderStatusCode.Completed, combo.Price, "");
            orderDetails.Add(new OrderDetailModel { OrderId = order.Id, ProductName = combo.Name, Quantity = 1, Price = combo.Price });
            if (sideProduct != null)
            {
                sideProduct.Stock -= 1;
                orderDetails.Add(new OrderDetailModel { OrderId = order.Id, ProductId = sideProduct.Id, ProductName = sideProduct.Name, Quantity = 1 });
            }
            userCombos[user.Id] = window;
            window.ComboId = combo.Id;
            var update = OrdersUpdate(user);
            update.User = user;
            update.CurrentCombo = window;
            Send(session, update);
            if (sideProduct != null) Broadcast(Catalogue());
            Console.WriteLine($"{user.Username} bought {combo.Name} until {window.EndTime:HH:mm}");
        }

        /// <summary>
        /// The real time window of a combo that is open at the given time, or null. An overnight
        /// combo (EndTime before BeginTime) runs from one day into the next.
        /// </summary>
        private static UserComboModel ComboWindow(ComboModel combo, DateTime now)
        {
            var day = now.Date;
            if (combo.EndTime < combo.BeginTime && now.TimeOfDay < combo.EndTime) day = day.AddDays(-1);
            var begin = day + combo.BeginTime;
            var end = (combo.EndTime < combo.BeginTime ? day.AddDays(1) : day) + combo.EndTime;
            return now >= begin && now <= end ? new UserComboModel { BeginTime = begin, EndTime = end } : null;
        }

        private UserComboModel ActiveCombo(UserModel user)
        {
            if (userCombos.TryGetValue(user.Id, out var combo) && combo.EndTime >= DateTime.Now) return combo;
            userCombos.Remove(user.Id);
            return null;
        }

        private void ChangePassword(Session session, SocketClientMessage message)
        {
            var user = session.User;
            if ((user.Password ?? "") != (message.Password ?? "") || string.IsNullOrEmpty(message.NewPassword))
            {
                Send(session, new SocketServerMessage { Type = SocketServerMessageType.Notification, Message = "Mật khẩu cũ không chính xác!" });
                return;
            }
            user.Password = message.NewPassword;
            Send(session, new SocketServerMessage { Type = SocketServerMessageType.Update, User = user });
            Console.WriteLine($"{user.Username} changed the password");
        }

        private void BillAll()
        {
            lock (sync)
            {
                foreach (var session in sessions.Where(x => x.User != null && x.User.RoleId > 1).ToList())
                {
                    Bill(session);
                    Send(session, new SocketServerMessage { Type = SocketServerMessageType.Update, User = session.User });
                }
            }
        }

        /// <summary>
        /// Charges a billed guest the hour price for the time since the last charge, promotion
        /// balance first; time on a combo is free.
        /// </summary>
        private void Bill(Session session)
        {
            var now = DateTime.Now;
            var user = session.User;
            if (user.RoleId > 1 && ActiveCombo(user) == null)
            {
                var cost = Math.Round(data.HourPrice * (decimal)(now - session.BilledUntil).TotalHours);
                var fromPromo = Math.Min(cost, Math.Max(user.PromoBalance, 0));
                user.PromoBalance -= fromPromo;
                user.AccountBalance -= cost - fromPromo;
            }
            session.BilledUntil = now;
        }

        /// <summary>
        /// One cashier command; returns what to print.
        /// </summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            lock (sync)
            {
                switch (command)
                {
                    case "pcs":
                        return string.Join(Environment.NewLine, sessions.Select((x, i) => $"{i + 1}. {x.PcName} {x.IpAddress} {x.User?.Username ?? "-"}").DefaultIfEmpty("No PC connected"));
                    case "orders":
                        return string.Join(Environment.NewLine, orders.Select(Describe).DefaultIfEmpty("No orders"));
                    case "done":
                        return CompleteOrder(words.Length > 1 ? words[1] : "");
                    case "cancel":
                        return CancelOrder(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                    case "chat":
                        return words.Length < 3 ? Usage() : Chat(words[1], words[2]);
                    case "notify":
                        return words.Length < 3 ? Usage() : Notify(words[1], words[2]);
                    case "logout":
                        return RemoteLogout(words.Length > 1 ? words[1] : "");
                    case "open":
                        return words.Length < 3 ? Usage() : OpenFor(words[1], words[2]);
                    case "announce":
                        return Broadcast(new SocketServerMessage { Type = SocketServerMessageType.ConnectRequest });
                    default:
                        return Usage();
                }
            }
        }

        private static string Usage()
        {
            return string.Join(Environment.NewLine,
                "pcs                      connected PCs, numbered",
                "orders                   every order",
                "done <order>             complete an order (a topup credits, a purchase debits)",
                "cancel <order> <reason>  cancel an order",
                "chat <user> <text>       say a chat line to a user",
                "notify <pc|all> <text>   tray notification on one PC or all",
                "logout <user>            end a user's session",
                "open <pc> <user>         open a session for a user on a PC",
                "announce                 ask every PC to announce itself",
                "quit");
        }

        private string CompleteOrder(string id)
        {
            var order = OpenOrder(id);
            if (order == null) return $"No open order {id}";
            var user = OwnerOf(order);
            var lines = orderDetails.Where(x => x.OrderId == order.Id).ToList();
            if (order.OrderTypeId == TopupType)
                user.AccountBalance += order.Price;
            else
            {
                var shortOf = lines.Where(x => data.Products.First(p => p.Id == x.ProductId).Stock < x.Quantity).Select(x => x.ProductName).ToList();
                if (shortOf.Count > 0) return "Not enough stock: " + string.Join(", ", shortOf);
                if (user.AccountBalance < order.Price) return $"{user.Username} has only {user.AccountBalance:N0}";
                user.AccountBalance -= order.Price;
                lines.ForEach(x => data.Products.First(p => p.Id == x.ProductId).Stock -= x.Quantity);
                Broadcast(Catalogue());
            }
            order.OrderStatus = OrderModel.OrderStatusCode.Completed;
            var update = OrdersUpdate(user);
            update.User = user;
            SendToUser(user, update);
            return Describe(order);
        }

        private string CancelOrder(string id, string reason)
        {
            var order = OpenOrder(id);
            if (order == null) return $"No open order {id}";
            order.OrderStatus = OrderModel.OrderStatusCode.Cancelled;
            order.Reason = reason;
            var user = OwnerOf(order);
            SendToUser(user, OrdersUpdate(user));
            return Describe(order);
        }

        private string Chat(string username, string text)
        {
            var user = FindUser(username);
            if (user == null) return $"No user {username}";
            var message = new ChatMessage { UserId = user.Id, Name = "Thu ngân", Message = text, IsServer = true, CreatedAt = DateTime.Now };
            ChatOf(user).Add(message);
            SendToUser(user, new SocketServerMessage { Type = SocketServerMessageType.Communicate, ChatMessage = message });
            return "Sent";
        }

        private string Notify(string pc, string text)
        {
            var message = new SocketServerMessage { Type = SocketServerMessageType.Notification, Message = text };
            if (pc == "all") return Broadcast(message);
            var session = PcAt(pc);
            if (session == null) return $"No PC {pc}";
            Send(session, message);
            return "Sent";
        }

        private string RemoteLogout(string username)
        {
            var user = FindUser(username);
            var session = user == null ? null : SessionOf(user);
            if (session == null) return $"{username} is not logged in";
            EndSession(session);
            Send(session, new SocketServerMessage { Type = SocketServerMessageType.Logout });
            return "Logged out";
        }

        private string OpenFor(string pc, string username)
        {
            var session = PcAt(pc);
            var user = FindUser(username);
            if (session == null || user == null) return "No such PC or user";
            if (session.User != null || SessionOf(user) != null) return "PC or user already in a session";
            OpenSession(session, user);
            Send(session, SessionStart(SocketServerMessageType.ForceLogin, user));
            return $"Opened {user.Username} on {session.PcName}";
        }

        private OrderModel NewOrder(UserModel user, int type, int status, decimal price, string description)
        {
            var order = new OrderModel
            {
                Id = orders.Count + 1,
                UserId = user.Id,
                OrderTypeId = type,
                OrderStatus = status,
                Price = price,
                Description = description,
                CreateAt = DateTime.Now
            };
            orders.Add(order);
            return order;
        }

        private OrderModel OpenOrder(string id)
        {
            return orders.FirstOrDefault(x => x.Id.ToString() == id
                && (x.OrderStatus == OrderModel.OrderStatusCode.Pending || x.OrderStatus == OrderModel.OrderStatusCode.Processing));
        }

        private string Describe(OrderModel order)
        {
            var user = OwnerOf(order);
            var lines = string.Join(", ", orderDetails.Where(x => x.OrderId == order.Id).Select(x => $"{x.ProductName} x{x.Quantity}"));
            return $"#{order.Id} {user.Username} type {order.OrderTypeId} status {order.OrderStatus} {order.Price:N0} {lines} {order.Description} {order.Reason}".TrimEnd();
        }

        private SocketServerMessage OrdersUpdate(UserModel user)
        {
            var own = orders.Where(x => x.UserId == user.Id).ToList();
            return new SocketServerMessage
            {
                Type = SocketServerMessageType.Update,
                Orders = own,
                OrderDetails = orderDetails.Where(x => own.Any(o => o.Id == x.OrderId)).ToList()
            };
        }

        private SocketServerMessage Catalogue()
        {
            return new SocketServerMessage { Type = SocketServerMessageType.Update, Categories = data.Categories, Products = data.Products, Combos = data.Combos };
        }

        private UserModel OwnerOf(OrderModel order)
        {
            return data.Users.First(x => x.Id == order.UserId);
        }

        private UserModel FindUser(string username)
        {
            return username == null ? null : data.Users.FirstOrDefault(x => string.Equals(x.Username, username.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private Session SessionOf(UserModel user)
        {
            return sessions.FirstOrDefault(x => x.User == user);
        }

        private Session PcAt(string number)
        {
            return int.TryParse(number, out var index) && index >= 1 && index <= sessions.Count ? sessions[index - 1] : null;
        }

        private List<ChatMessage> ChatOf(UserModel user)
        {
            if (!chats.TryGetValue(user.Id, out var history)) chats[user.Id] = history = new List<ChatMessage>();
            return history;
        }

        private void SendToUser(UserModel user, SocketServerMessage message)
        {
            var session = SessionOf(user);
            if (session != null) Send(session, message);
        }

        private string Broadcast(SocketServerMessage message)
        {
            // A failed send drops its PC from the list, so the loop runs over a copy.
            var all = sessions.ToList();
            all.ForEach(x => Send(x, message));
            return $"Sent to {all.Count} PC(s)";
        }

        private static void Send(Session session, SocketServerMessage message)
        {
            session.Connection.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
        }
    }
}
