/*
 * Checks three behaviours of PlatformClassId on one fixture row: the CSV text from ToString,
 * HasDifference across its Values, and the case-insensitive Contains filter. Row fixes every
 * field, and each test supplies only the Values.
 */
using System.Collections.Generic;
using Interrogator;
using Xunit;

namespace Interrogator.Tests
{
    /// <summary>
    /// The rules behind the Classes grid's rows: the CSV row that Save As writes, the differing-row
    /// rule behind the highlight and Show Differences Only, and the Filter box's match.
    /// </summary>
    public class PlatformClassIdTests
    {
        private static PlatformClassId Row(params string[] values)
        {
            return new PlatformClassId
            {
                Name = "AEECLSID_MEDIAPLAYER",
                ClassId = "0x01020003",
                Families = new List<string> { "Multimedia", "Audio Family" },
                SubFamilies = new List<string> { "Playback" },
                ModuleName = "media",
                Values = new List<string>(values),
                serviceValue = new List<string> { "Service Success" }
            };
        }

        [Fact]
        public void SaveAsRowJoinsListsWithSemicolonsAndEndsWithTheServiceValue()
        {
            // Expected text traced from Row: Families joined by a semicolon, then SubFamilies,
            // ClassId, Name, ModuleName, the Values joined by semicolons, and serviceValue last.
            Assert.Equal("Multimedia;Audio Family,Playback,0x01020003,AEECLSID_MEDIAPLAYER,media,Yes;No;Unknown,Service Success",
                Row("Yes", "No", "Unknown").ToString());
        }

        /// <summary>
        /// A row with a single value, as in the last case, never differs, and the first case shows
        /// that the comparison ignores case.
        /// </summary>
        [Theory]
        [InlineData(false, "Yes", "YES", "yes")]
        [InlineData(true, "Yes", "Yes", "No")]
        [InlineData(false, "No")]
        public void RowDiffersOnlyWhenAValueDiffersIgnoringCase(bool expected, params string[] values)
        {
            Assert.Equal(expected, Row(values).HasDifference());
        }

        /// <summary>
        /// Each true case hits a different field of the fixture, partly or fully: Name, ClassId, a
        /// family, SubFamilies, ModuleName, a Value and serviceValue.
        /// </summary>
        [Theory]
        [InlineData("mediaplayer", true)]
        [InlineData("0X0102", true)]
        [InlineData("AUDIO FAM", true)]
        [InlineData("playback", true)]
        [InlineData("MEDIA", true)]
        [InlineData("unknown", true)]
        [InlineData("service success", true)]
        [InlineData("camera", false)]
        public void FilterMatchesTextInAnyFieldIgnoringCase(string filter, bool expected)
        {
            Assert.Equal(expected, Row("Yes", "Unknown").Contains(filter));
        }
    }
}
