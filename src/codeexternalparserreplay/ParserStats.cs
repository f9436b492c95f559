/*
 * Counts replay outcomes and formats them as one status line. ParserStats holds counters that the
 * executor increments directly and measures elapsed time from its own construction. Formatter
 * turns counts into "n (p%)" text and milliseconds into the largest unit that fits.
 */
using System;

namespace codeexternalparserreplay
{
    static class Formatter
    {
        internal static string GetCount(int count, int totalCount)
        {
            return string.Format("{0} ({1}%)",
                count, GetPercentage(count, totalCount));
        }

        /// <summary>
        /// For example, 500 gives "500ms", 1,500 gives "1.5sec" and 90,000 gives "1.5min"; the
        /// "0.#" format keeps at most one decimal.
        /// </summary>
        internal static string GetTime(int milliseconds)
        {
            if (milliseconds < 1000)
                return string.Format("{0}ms", milliseconds);

            if (milliseconds < (1000 * 60))
                return string.Format("{0:0.#}sec", GetSeconds(milliseconds));

            if (milliseconds < (1000 * 60 * 60))
                return string.Format("{0:0.#}min", GetMinutes(milliseconds));

            return string.Format("{0:0.#}hours", GetHours(milliseconds));
        }

        static string GetPercentage(int count, int totalCount)
        {
            // A zero total would divide by zero, so a zero in either value gives "0". For example,
            // 1 of 3 gives 33.33 after rounding to two places.
            if (count == 0 || totalCount == 0)
                return "0";

            double percentage = count * 100.0 / totalCount;

            if (percentage != 0 && percentage < 0.001)
                return "< 0,001";

            return Math.Round(percentage, 2).ToString();
        }

        static float GetHours(int milliseconds)
        {
            return milliseconds / 1000.0f / 60.0f / 60.0f;
        }

        static float GetMinutes(int milliseconds)
        {
            return milliseconds / 1000.0f / 60.0f;
        }

        static float GetSeconds(int milliseconds)
        {
            return milliseconds / 1000.0f;
        }
    }

    class ParserStats
    {
        internal int NumFiles;
        internal int NumParseErrors;
        internal int NumResultErrors;
        internal int NumNotChecked;

        internal string GetStats()
        {
            // The TickCount difference is the time in milliseconds since this object was created.
            int milliseconds = Environment.TickCount - mInitTime;

            // Math.Max keeps the per-file time defined when there are no files, and integer
            // division drops the remainder.
            return string.Format("STATUS  TotalFiles: {0}   TotalParseErrors: {1}   TotalResultErrors: {2}   TotalNotChecked: {3}   Time: {4}  TimePerFile: {5}",

                NumFiles,
                Formatter.GetCount(NumParseErrors, NumFiles),
                Formatter.GetCount(NumResultErrors, NumFiles),
                Formatter.GetCount(NumNotChecked, NumFiles),
                Formatter.GetTime(milliseconds),
                Formatter.GetTime(milliseconds / Math.Max(1, NumFiles)));
        }

        int mInitTime = Environment.TickCount;
    }
}
