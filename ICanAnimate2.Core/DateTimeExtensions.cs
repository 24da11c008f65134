using System;

namespace ICanAnimate2
{
    public static class DateTimeExtensions
    {
        public static Int64 ToEpoch(this DateTime dateTime)
        {
            // Unspecified kinds are converted as local time. Fractional seconds are truncated, so
            // 00:00:01.9 UTC gives 1.
            TimeSpan te = dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (Int64)te.TotalSeconds;
        }
 
        public static DateTime FromEpoch(Int64 epoch)
        {
            Int64 ticks;
            // Ten million ticks per second, offset by the tick count of 1970-01-01. The result has
            // Utc kind, so ToEpoch gives the same number back.
            ticks = (epoch * 10000000) + 621355968000000000;
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                return DateTime.MinValue;

            return new DateTime(ticks, DateTimeKind.Utc);
        }
    }
}
