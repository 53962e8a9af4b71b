/*
 * Formats a time as minutes.seconds:milliseconds; for example, 65.042 s gives "1.05:042" and -2.5
 * s gives "-0.02:500".
 */
using System;

namespace Pelleza
{
    public class StringHelper
    {
        public static string FormatTime(TimeSpan time)
        {
            // Zero and MaxValue, which stands for no time, show a placeholder.
            if (time==TimeSpan.Zero || time == TimeSpan.MaxValue)
            {
                return "-.--:---";
            }

            string timeStr = "";

            if (time < TimeSpan.Zero)
            {
                timeStr += "-";
            }

            // Minutes is the 0 to 59 component, so whole hours are dropped.
            timeStr += Math.Abs(time.Minutes);

            timeStr += ".";

            if (Math.Abs(time.Seconds) < 10)
            {
                timeStr += "0";
            }
            timeStr += Math.Abs(time.Seconds);

            timeStr += ":";

            // Milliseconds are padded to three digits, so 7 becomes 007.
            if (Math.Abs(time.Milliseconds) < 10)
            {
                timeStr += "00";
            }           
            else if (Math.Abs(time.Milliseconds) < 100)
            {
                timeStr += "0";
            }
            timeStr += Math.Abs(time.Milliseconds);

            return timeStr;
        }
    }
}
