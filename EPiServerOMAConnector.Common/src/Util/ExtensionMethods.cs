/*
 * Encodes a long id as a Guid by writing its decimal digits as the Guid's 32 hex digits, with a
 * leading 1 marking folders, and decodes it back.
 */
using System;

namespace EPiServerOMAConnector.Common.Util
{
    public static class ExtensionMethods
    {
        public static Guid ToGuid(this long value, bool isFolder)
        {
            string g = string.Empty;
            if (isFolder)
            {
                // Example: 42 with isFolder gives "1" followed by 29 zeros and "42", which is 32
                // digits.
                g = "1" + value.ToString().PadLeft(31, '0');
            }
            else
            {
                g = value.ToString().PadLeft(32, '0');
            }

            return new Guid(g);
        }

        public static long ToLong(this Guid value, out bool isFolder)
        {
            string g = value.ToString("N");
            isFolder = g.Substring(0, 1) == "1";
            long id;
            // If the remaining digits contain hex letters, as in a Guid not made by ToGuid,
            // TryParse fails and id stays 0.
            long.TryParse(g.Substring(1), out id);
            
            return id;
        }
    }
}
