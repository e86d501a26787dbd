/*
 * Converts a DateTime to UTC, then returns its Unix time in seconds.
 */
using System;

namespace ralnoTia.Service {
    public static class DateTimeExtensions {
        public static long ToUnixTimeSeconds(this DateTime dateTime) {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
