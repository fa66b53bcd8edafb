using System;
using UnityEngine;

namespace Core.Utils
{
    public static class Date
    {
        private static readonly long s_startMills = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(Time.realtimeSinceStartup * 1000);

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC: the clock at start, moved on by the time since.
        /// </summary>
        public static long GetEpochTimeMills()
        {
            return s_startMills + (long)(Time.realtimeSinceStartup * 1000);
        }
    }
}
