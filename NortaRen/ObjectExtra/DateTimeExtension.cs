/*
 * Gives the time from a DateTime to the local current time, with DateTime.MinValue meaning unset:
 * MSecToNow then returns long.MinValue and SecToNow returns NaN. A time in the future gives a
 * negative result.
 */
using System;

namespace NortaRen.ObjectExtra
{
    public static class DateTimeExtension
    {
        public static long MSecToNow(this DateTime value)
        {
            long diff = long.MinValue;
            if (value != DateTime.MinValue)
            {
                diff = (long)((DateTime.Now - value).TotalMilliseconds);
            }
            return diff;
        }

        public static double SecToNow(this DateTime value)
        {
            double diff = double.NaN;
            if (value != DateTime.MinValue)
            {
                diff = (DateTime.Now - value).TotalSeconds;
            }
            return diff;
        }
    }
}
