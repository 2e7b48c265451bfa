/*
 * Converts timestamps between Cocoa seconds, counted from 2001-01-01, Unix seconds and DateTime
 * values.
 */
using System;
using System.Linq;

namespace App.Media
{
    public static class CocoaTime
    {
        #region Cocoa Time Converter

        /// <summary>
        /// Added to Cocoa seconds to get Unix seconds and subtracted on the way back: Cocoa 0 is
        /// Unix 978307200, and Unix 978307260 is Cocoa 60.
        /// </summary>
        public static long CocoaEpochOffset = 978307200;
        public static long CocoaToUnix(long seconds)
        {
            return seconds + CocoaEpochOffset;
        }

        public static long UnixToCocoa(long seconds)
        {
            return seconds - CocoaEpochOffset;
        }

        public static DateTime CocoaSecondsToDateTime(double cocoaSeconds)
        {
            // Cocoa timestamp is seconds past 2001-01-01
            DateTime dtDateTime = new DateTime(2001, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(cocoaSeconds);
            return dtDateTime;
        }

        public static double DateTimeToCocoaSeconds(DateTime value)
        {
            //create Timespan by subtracting the Cocoa epoch
            //from the value provided
            DateTime dtDateTime = new DateTime(2001, 1, 1, 0, 0, 0, 0);

            // The epoch has DateTimeKind.Unspecified, so the kind of value is not taken into
            // account. The floor rounds toward negative infinity: 1.7 seconds gives 1 and -0.5
            // gives -1.
            TimeSpan span = value- dtDateTime;

            //return the whole seconds
            return Math.Floor(span.TotalSeconds);
        }
        #endregion
    }
}
