/*
 * Converts a DateTime to UTC as an extension method, through ToUniversalTime.
 */
using System;

namespace Infra.TypeExtension
{
    public static class DateTimeExtension
    {
        public static DateTime ToUtc(this DateTime data) => data.ToUniversalTime();
    }
}
