/*
 * Checks that a long id turns into a Guid ending in the id's digits, with a leading 1 for a folder
 * and 0 otherwise, and that ToLong turns it back.
 */
using System;
using EPiServerOMAConnector.Common.Util;
using Xunit;

namespace EPiServerOMAConnector.Tests
{
    public class CommonTests
    {
        [Fact]
        public void IdsTurnIntoGuidsAndBackWithTheFolderFlag()
        {
            Assert.Equal(new Guid("00000000-0000-0000-0000-000000000042"), 42L.ToGuid(false));
            Assert.Equal(new Guid("10000000-0000-0000-0000-000000000042"), 42L.ToGuid(true));

            // ToLong returns the id and sets isFolder from the leading digit, so the folder flag
            // survives a round trip in both directions.
            Assert.Equal(42L, 42L.ToGuid(true).ToLong(out bool isFolder));
            Assert.True(isFolder);
            Assert.Equal(42L, 42L.ToGuid(false).ToLong(out isFolder));
            Assert.False(isFolder);
        }
    }
}
