using System.Collections.Generic;

namespace EvlaNia.Models.SocketModel
{
    public enum SocketServerMessageType
    {
        /// <summary>Answer to Login: IsSuccess, and Message with the reason of a refusal.</summary>
        Login,
        /// <summary>Any of the data fields that changed: user, hour price, catalogue, orders, combo.</summary>
        Update,
        /// <summary>A chat line from the cashier in ChatMessage.</summary>
        Communicate,
        /// <summary>A text in Message for the tray balloon.</summary>
        Notification,
        /// <summary>The cashier ended the session.</summary>
        Logout,
        /// <summary>The cashier opened a session for User on this PC.</summary>
        ForceLogin,
        /// <summary>The server asks the PC to announce itself again.</summary>
        ConnectRequest
    }

    /// <summary>
    /// What the server sends. Data fields left null are not part of the message.
    /// </summary>
    public class SocketServerMessage
    {
        public SocketServerMessageType Type { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public UserModel User { get; set; }
        public decimal? HourPrice { get; set; }
        public List<CategoryModel> Categories { get; set; }
        public List<ServiceModel> Products { get; set; }
        public List<ComboModel> Combos { get; set; }
        public List<OrderModel> Orders { get; set; }
        public List<OrderDetailModel> OrderDetails { get; set; }
        public UserComboModel CurrentCombo { get; set; }
        public List<ChatMessage> ChatMessages { get; set; }
        public ChatMessage ChatMessage { get; set; }
    }
}
