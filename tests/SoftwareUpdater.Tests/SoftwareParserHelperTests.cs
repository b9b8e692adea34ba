/*
 * Checks how SoftwareParserHelper turns raw command output into Software entries. A mas line gives
 * an id, a name and either one version or an old->new pair. A softwareupdate listing gives one
 * entry per "*" line, filled in from the indented line that follows it. Output with no updates
 * gives an empty list.
 */
using SoftwareUpdater.BLL.Helpers;
using SoftwareUpdater.Models.Enums;
using Xunit;

namespace SoftwareUpdater.Tests
{
    public class SoftwareParserHelperTests
    {
        [Fact]
        public void MasLinesGiveIdNameAndVersions()
        {
            // The blank line between the two mas lines must give no entry, so two entries come
            // back.
            var list = SoftwareParserHelper.ExtractMasSoftwareListFromStardardOutput(
                "784173609  Factornio (4.2.2)\n\n458034879  Swift Playgrounds (3.1.2->3.1.3)\n");

            Assert.Equal(2, list.Count);
            Assert.Equal("784173609", list[0].MasId);
            Assert.Equal("Factornio", list[0].Name);
            Assert.Equal("4.2.2", list[0].Version);
            // With no "->" pair, NewVersion is the empty string, not null.
            Assert.Equal(string.Empty, list[0].NewVersion);
            Assert.Equal("458034879", list[1].MasId);
            // Only this name is trimmed before comparing, so the parsed name may keep padding from
            // the column layout.
            Assert.Equal("Swift Playgrounds", list[1].Name.Trim());
            Assert.Equal("3.1.2", list[1].Version);
            Assert.Equal("3.1.3", list[1].NewVersion);
        }

        [Fact]
        public void SoftwareUpdateListingGivesPackageNameVersionAndFlags()
        {
            // The header lines before the first "*" line must give no entries.
            var list = SoftwareParserHelper.ExtractBuiltInSoftwareListFromStardardOutput(
                "Software Update Tool\n\nFinding available software\nSoftware Update found the following new or updated software:\n" +
                "* iTunesX-12.9.2\n\tiTunes (12.9.2), 425MiB\n" +
                "* macOS 10.14.6 Update-\n\tmacOS 10.14.6 Update (10.14.6), 2877440K [recommended] [restart]\n" +
                "* Safari12.1.1-\n\tSafari (12.1.1), 67213K, [recommended]\n");

            Assert.Equal(3, list.Count);
            // The package name is kept exactly as listed after the "*", including any trailing
            // "-".
            Assert.Equal("iTunesX-12.9.2", list[0].BuiltInPackageName);
            Assert.Equal("iTunes", list[0].Name);
            Assert.Equal("12.9.2", list[0].Version);
            Assert.Equal(SoftwareType.AppleBuiltIn, list[0].SoftwareType);
            // iTunes lists only its size, so neither flag is set.
            Assert.False(list[0].IsUpdateRecommended);
            Assert.False(list[0].IsRestartRequired);
            Assert.Equal("macOS 10.14.6 Update-", list[1].BuiltInPackageName);
            Assert.True(list[1].IsUpdateRecommended);
            Assert.True(list[1].IsRestartRequired);
            // The flags in a comma field of their own, after the size.
            Assert.True(list[2].IsUpdateRecommended);
            Assert.False(list[2].IsRestartRequired);
        }

        [Fact]
        public void NoUpdatesGivesAnEmptyList()
        {
            // Both the "No new software available" text and empty mas output give an empty list.
            Assert.Empty(SoftwareParserHelper.ExtractBuiltInSoftwareListFromStardardOutput("No new software available.\n"));
            Assert.Empty(SoftwareParserHelper.ExtractMasSoftwareListFromStardardOutput(string.Empty));
        }
    }
}
