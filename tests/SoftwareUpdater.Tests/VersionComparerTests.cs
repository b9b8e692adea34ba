/*
 * Checks SoftwareVersionComparer.IsCurrentVersionOutdated, which compares the current version with
 * a newer candidate and returns the candidate, normalized, through its out parameter. Each part of
 * the candidate is padded with zeros to the width of the matching current part. "latest" never
 * counts as newer, and anything after a comma in the candidate is dropped.
 */
using SoftwareUpdater.BLL.Services;
using Xunit;

namespace SoftwareUpdater.Tests
{
    public class VersionComparerTests
    {
        private readonly SoftwareVersionComparer _comparer = new SoftwareVersionComparer();

        [Fact]
        public void PadsEachPartWithZerosBeforeComparing()
        {
            // The candidate's 10 is already wider than the current 9, so it stays "1.10", and 10
            // beats 9.
            Assert.True(_comparer.IsCurrentVersionOutdated("1.9.3", "1.10", out string normalized));
            Assert.Equal("1.10", normalized);
            Assert.False(_comparer.IsCurrentVersionOutdated("1.10", "1.9.3", out normalized));
            // The candidate's 9 is padded to the width of the current 10, giving "1.09.3". Since
            // 09 sorts below 10, the current version is not outdated.
            Assert.Equal("1.09.3", normalized);
        }

        [Fact]
        public void PrefixOfEitherVersionIsNotOutdated()
        {
            // When one version only adds a part to the other, neither counts as outdated,
            // whichever way round they are given.
            Assert.False(_comparer.IsCurrentVersionOutdated("1.2", "1.2.1", out _));
            Assert.False(_comparer.IsCurrentVersionOutdated("1.2.1", "1.2", out _));
            // A number that goes on is no prefix: 2.10 is newer than 2.1, and 10 than 1.
            Assert.True(_comparer.IsCurrentVersionOutdated("2.1", "2.10", out _));
            Assert.True(_comparer.IsCurrentVersionOutdated("1", "10", out _));
        }

        [Fact]
        public void LatestIsNeverNewer()
        {
            // "latest" is returned unchanged, and the current version stays up to date.
            Assert.False(_comparer.IsCurrentVersionOutdated("1.0", "latest", out string normalized));
            Assert.Equal("latest", normalized);
        }

        [Fact]
        public void CommaSuffixIsDroppedFromTheNewVersion()
        {
            // Only "2.1" is compared and returned, so 2.0 is outdated.
            Assert.True(_comparer.IsCurrentVersionOutdated("2.0", "2.1,300", out string normalized));
            Assert.Equal("2.1", normalized);
        }
    }
}
