// Stand-in for the SnowflakeID generator: 64-bit snowflake ids as decimal text, made of 41 bits of
// milliseconds since 2020-01-01 UTC, 10 bits of worker id and a 12-bit sequence. Ids from one process
// are unique and increasing; when the clock stands still or steps back, the last time is reused.
using System;
using System.Globalization;

namespace SnowflakeID
{
    public static class SnowflakeIDGenerator
    {
        private static readonly long epoch = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        private static readonly object gate = new();
        private static long lastMilliseconds = -1;
        private static long sequence;

        public static string GetCode(int workerId)
        {
            lock (gate)
            {
                long milliseconds = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - epoch, lastMilliseconds);
                if (milliseconds != lastMilliseconds) sequence = 0;
                else if (++sequence > 4095)
                {
                    milliseconds++; // the sequence is used up: borrow the next millisecond
                    sequence = 0;
                }
                lastMilliseconds = milliseconds;
                long id = (milliseconds << 22) | ((long)(workerId & 1023) << 12) | sequence;
                return id.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
