/*
 * Decides whether an installed version string is older than another by padding matching
 * dot-separated parts with leading zeros and then comparing the two strings.
 * IsCurrentVersionOutdated cuts each input at its first space and then its first comma. It lets a
 * prefix match decide "not outdated" early, and returns the padded last version through its out
 * parameter. A last version of "latest" never counts as newer.
 */
using SoftwareUpdater.Models.Interfaces;
using System;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareVersionComparer : ISoftwareVersionComparer
    {

        public bool IsCurrentVersionOutdated(string currentVersion, string lastVersion, out string lastVersionNormalized)
        {
            lastVersionNormalized = lastVersion;

            // For "latest", the out value stays the raw input and no normalization runs.
            if (lastVersion == "latest")
                return false;

            bool? res = null;

            // A prefix match in either direction settles "not outdated" up front, e.g. "1.2"
            // against "1.2.1", but not "2.1" against "2.10". Normalization still runs afterwards
            // so the out value is filled.
            if (StartsWithVersion(lastVersion, currentVersion) 
                || StartsWithVersion(currentVersion, lastVersion))
                res = false;

            // Only the text before the first space, and then before the first comma, is kept:
            // "1.2.3 (456)" gives "1.2.3".
            currentVersion = currentVersion.Split(' ')[0];
            currentVersion = currentVersion.Split(',')[0];

            lastVersion = lastVersion.Split(' ')[0];
            lastVersion = lastVersion.Split(',')[0];

            // Padding makes numeric parts compare by length as well as by digits. "1.9" against
            // "1.10" becomes "1.09" against "1.10", which compares lower, so the version is
            // outdated. Unpadded, "1.9" would sort after "1.10".
            NormalizeVersions(currentVersion, lastVersion, out currentVersion, out  lastVersion);

            if (res == null)
            {
                res = false;

                // The culture-aware comparison ignores case, so letters inside versions compare
                // without regard to case. Equal strings give false.
                if (string.Compare(currentVersion, lastVersion, StringComparison.InvariantCultureIgnoreCase) < 0)
                    res = true;
            }

            // Callers get the cut and padded form, e.g. "2.0 (123)" is returned as "2.0".
            lastVersionNormalized = lastVersion;

            return res.Value;
        }

        /// <summary>
        /// True when version starts with prefix and the prefix does not end inside a number of
        /// version, so "1.2" starts "1.2.1" but "2.1" does not start "2.10".
        /// </summary>
        private static bool StartsWithVersion(string version, string prefix)
        {
            // An empty prefix counts as a match. An empty version on either side therefore makes
            // IsCurrentVersionOutdated return false.
            return version.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)
                && !(prefix.Length > 0 && prefix.Length < version.Length && char.IsDigit(prefix[prefix.Length - 1]) && char.IsDigit(version[prefix.Length]));
        }

        /// <summary>
        /// Only parts at positions both versions share are padded, and only the shorter one of each
        /// pair. Extra trailing parts stay as they are: "2.5.10" and "10.1" become "02.5.10" and
        /// "10.1".
        /// </summary>
        private void NormalizeVersions(string currentVersion1, string lastVersion1, out string currentVersion2, out string lastVersion2)
        {
            var currentVersionParts = currentVersion1.Split('.');
            var lastVersionParts = lastVersion1.Split('.');

            int minimumLength = currentVersionParts.Length;

            if (lastVersionParts.Length < minimumLength)
                minimumLength = lastVersionParts.Length;

            for (int number = 0; number < minimumLength; number++)
            {
                if (currentVersionParts[number].Length < lastVersionParts[number].Length)
                {
                    int zeroCount = lastVersionParts[number].Length - currentVersionParts[number].Length;
                    currentVersionParts[number] = currentVersionParts[number].PadLeft(currentVersionParts[number].Length + zeroCount, '0');
                }
                else if (lastVersionParts[number].Length < currentVersionParts[number].Length)
                {
                    int zeroCount = currentVersionParts[number].Length - lastVersionParts[number].Length;
                    lastVersionParts[number] = lastVersionParts[number].PadLeft(lastVersionParts[number].Length + zeroCount, '0');
                }
            }

            currentVersion2 = string.Join(".", currentVersionParts);
            lastVersion2 = string.Join(".", lastVersionParts);
        }
    }
}
