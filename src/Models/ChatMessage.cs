using System;

namespace EvlaNia.Models
{
    /// <summary>
    /// One chat line; IsServer marks the cashier's lines.
    /// </summary>
    public class ChatMessage
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public bool IsServer { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
