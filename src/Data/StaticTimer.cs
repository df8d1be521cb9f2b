using System.Timers;

namespace EvlaNia.Data
{
    internal static class StaticTimer
    {
        /// <summary>
        /// Low-time warning timer; MainViewModel creates it and disposes it.
        /// </summary>
        public static Timer TimeRemainingTmr;
    }
}
