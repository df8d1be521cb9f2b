using System;

namespace EvlaNia.Helpers
{
    /// <summary>
    /// The one clock the client reads.
    /// </summary>
    public static class DateTime2
    {
        public static DateTime Now => DateTime.Now;

        public static DateTime StartOfDay()
        {
            return DateTime.Today;
        }
    }
}
