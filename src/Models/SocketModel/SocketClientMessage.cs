using System.Collections.Generic;

namespace EvlaNia.Models.SocketModel
{
    public enum SocketClientMessageType
    {
        Connect,
        Login,
        Logout,
        Buy,
        Combo,
        Topup,
        Communicate,
        ChangePassword,
        UpdateProducts
    }

    public class SocketMessageProductModel
    {
        public int ProductId { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// What the client sends; SocketService stamps Name, IpAddress and MacAddress on every message,
    /// and each type fills only the fields it needs.
    /// </summary>
    public class SocketClientMessage
    {
        public SocketClientMessageType Type { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public List<SocketMessageProductModel> Products { get; set; }
        public string Description { get; set; }
        public decimal TopupAmount { get; set; }
        public int ComboId { get; set; }
        public int ComboProductId { get; set; }
        public ChatMessage UserMessage { get; set; }
    }
}
