/*
 * Builds names from the local clock to the millisecond, so two calls within one millisecond
 * collide.
 */
using System;

namespace Facilities.classes
{
    public static class FileNameFacilities
    {
        public static string FileNameFromCurrentDateTime()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
    }
}
