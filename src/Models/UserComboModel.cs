using System;

namespace EvlaNia.Models
{
    /// <summary>
    /// The combo a guest has bought, with the real time window it covers.
    /// </summary>
    public class UserComboModel
    {
        public int ComboId { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
