/*
 * Marks installed software as third party and checks it against Homebrew casks, then updates it
 * with "brew cask install --force". FindOutdatedSoftware intersects installed cask names with the
 * output of "brew search --casks" and picks the highest installed copy under /Applications for
 * each match. It then reads that cask's latest version from "brew cask info" and sets IsUpToDate
 * and NewVersion through the version comparer. UpdateSoftware runs the install and builds a result
 * from the output. On a checksum mismatch it deletes the download file named in the error and
 * calls itself once more. Every shell call goes through the terminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class ThirdPartySoftwareUpdater : IThirdPartySoftwareUpdater
    {
        #region Fields

        ITerminal _terminal;
        ISoftwareUpdaterLogger _logger;
        ISoftwareVersionComparer _versionComparer;
        #endregion

        #region Constructors

        public ThirdPartySoftwareUpdater(ITerminal terminal, ISoftwareVersionComparer versionComparer, ISoftwareUpdaterLogger logger)
        {
            _terminal = terminal;
            _logger = logger;
            _versionComparer = versionComparer;
        }

        #endregion

        #region Public Methods

        public void FindThirdPartySoftware(List<Software> installedSoftware)
        {
            foreach (var sw in installedSoftware)
            {
                // Only entries still marked NotFound are relabelled; every other type stays as it
                // is.
                if (sw.SoftwareType == SoftwareType.NotFound)
                    sw.SoftwareType = SoftwareType.ThirdParty;
            }
        }

        public void FindOutdatedSoftware(List<Software> installedSoftware)
        {
            // list the brew cask names of all installed software
            var swList = installedSoftware.Select(isw => isw.GetBrewCaskName()).ToList();

            // list all available Brew casks
            var brewList = GetBrewCaskList();
            // A null list means the brew search failed and was logged, and then nothing is marked.
            // The Intersect below yields distinct names that match installed names exactly and
            // case-sensitively, so each cask is checked once even when several copies are
            // installed.
            if (brewList != null)
            {
                // software which are installed in the system and also available in BrewCasks list
                var filteredSWList = swList.Intersect(brewList).ToList();
                // iterate all intersected casks from brew list and installed software 

                foreach (var fltSw in filteredSWList)
                {
                    // find the installed software, from the installed software list
                    var sw = GetSoftwareInstalledInApplicationsFolder(installedSoftware, fltSw);

                    // in case if user already installed the software but it's not marked as userApproved use sw type mark it as third party
                    if (sw != null && sw.SoftwareType != SoftwareType.UserApproved)
                    {
                        // This makes one brew call per matching cask. A null result leaves
                        // IsUpToDate and NewVersion unchanged.
                        var lastVersionFromBrew = GetLastSoftwareVersionFromBrew(sw.GetBrewCaskName());

                        // just update the type of software if it's already not userApproved instead of third-party
                        if (sw.SoftwareType == SoftwareType.NotFound)
                            sw.SoftwareType = SoftwareType.ThirdParty;

                        if (lastVersionFromBrew != null)
                        {
                            string normalizedLastVersion;
                            // The installed version is compared against the brew version, and the
                            // normalized brew version comes back through the out value.
                            sw.IsUpToDate = !_versionComparer.IsCurrentVersionOutdated(sw.Version, lastVersionFromBrew, out normalizedLastVersion);
                            if (!sw.IsUpToDate)
                            {
                                
                                sw.NewVersion = lastVersionFromBrew;
                                // The shorter of the raw and normalized versions is shown. The
                                // normalized one wins when cutting at a space or comma removed
                                // text: for example, "2.0 (123)" against "1.5" gives "2.0".
                                if (normalizedLastVersion.Length < lastVersionFromBrew.Length)
                                    sw.NewVersion = normalizedLastVersion;
                            }
                        }
                    }
                }
            }
        }

        public SoftwareUpdatesResult UpdateSoftware(Software software)
        {
            // Each call gets a new session id, including the nested call made for a retry.
            var sessionId = _logger.GetNextSessionId();

            _logger.Info(sessionId, string.Format("Updating Third Party Software: '{0}'", software.Name));

            // The cask name is escaped and placed in single quotes, so spaces or quotes in it
            // reach brew as one argument.
            var terminalResult = _terminal.CreateAndExecuteBashScript("brew " + string.Format("cask install --force '{0}'", EscapeForSingleQuotes(software.GetBrewCaskName())), false, sessionId, false, false);

            var res = CreateUpdateResult(sessionId, software.Name, terminalResult, software.GetBrewCaskName());

            // The retry path is taken only on the first attempt (UpdatesRetryCount of 0) and only
            // when standard error reports a checksum mismatch for this exact cask.
            if (!res.IsUpdated && software.UpdatesRetryCount == 0
                && res.Error.Contains(string.Format("Error: Checksum for Cask '{0}' does not match.", software.GetBrewCaskName())))
            {
                // A null return means no retry ran, so the first failed result is kept.
                var resAfterDeletion = TryToDeleteAndReinstallCask(software, res.Error);

                if (resAfterDeletion != null)
                    res = resAfterDeletion;
            }

            return res;
        }
        
        private SoftwareUpdatesResult TryToDeleteAndReinstallCask(Software software, string error)
        {
            try
            {
                // The method acts only when brew asks for the file to be removed. The path comes
                // from the first trimmed line that starts with "File:", compared without regard to
                // case.
                if (error.Contains("To retry an incomplete download, remove the file above."))
                {
                    string filePath = string.Empty;

                    using (System.IO.StringReader reader = new System.IO.StringReader(error))
                    {
                        var line = reader.ReadLine()?.Trim();
                        while (line != null)
                        {
                            if (line.StartsWith("File:", StringComparison.InvariantCultureIgnoreCase))
                            {
                                filePath = line.Substring("File:".Length).Trim();
                                break;
                            }
                            line = reader.ReadLine()?.Trim();
                        }
                    }

                    // No "File:" line means no retry; null is returned.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        if (System.IO.File.Exists(filePath))
                            System.IO.File.Delete(filePath);

                        // Raising the count before the nested call stops that call from entering
                        // this path again, since UpdateSoftware retries only at a count of 0.
                        software.UpdatesRetryCount++;
                        return UpdateSoftware(software);
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures here are logged, and null is returned so the caller keeps its first
                // result.
                _logger.Exception(ex);
            }

            return null;
        }

        public void UpdateAll()
        {

        }
        #endregion

        #region Private Methods

        static string EscapeForSingleQuotes(string value)
        {
            // Each quote becomes quote, backslash-quote, quote, which closes the single-quoted
            // string, adds a literal quote and reopens it: "it's" gives "it'\''s". Null passes
            // through unchanged.
            return value == null ? value : value.Replace("'", "'\\''");
        }

        Software GetSoftwareInstalledInApplicationsFolder(List<Software> installedSoftware, string brewCaskName)
        {
            // A match needs the same cask name, ignoring case, and a Path under "/Applications".
            var swMatches = installedSoftware.FindAll(isw => isw.GetBrewCaskName().Equals(brewCaskName, System.StringComparison.InvariantCultureIgnoreCase) 
                && isw.Path.StartsWith("/Applications", System.StringComparison.InvariantCultureIgnoreCase));
            // When several copies match, the fold replaces the kept copy whenever its version is
            // outdated against the next one, so the highest version is returned. With no match,
            // null is returned.
            if (swMatches != null && swMatches.Count > 0)
            {
                //make sure that always the latest version will be updated!
                return swMatches.Aggregate((latest, sw) => _versionComparer.IsCurrentVersionOutdated(latest.Version, sw.Version, out _) ? sw : latest);
            }
            return null;
        }

        string GetLastSoftwareVersionFromBrew(string brewCaskName)
        {
            try
            {
                // The first output line that starts with the cask name is read, and the text after
                // its first colon up to the next colon is returned: "name: 100.0" gives "100.0".
                var terminalResult = _terminal.CreateAndExecuteBashScript("brew " + string.Format("cask info '{0}'", EscapeForSingleQuotes(brewCaskName)), false, null, false, false);
                var info = terminalResult.StandardOutput.Split('\n');

                foreach (var line in info)
                {
                    if (line.StartsWith(brewCaskName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var chunks = line.Split(':');

                        // A matching line with no colon is passed over, and the search moves on to
                        // the next line.
                        if (chunks.Length >= 2)
                            return chunks[1].Trim();

                    }
                }
            }
            catch (Exception e) { _logger.Exception(e); }

            return null;
        }

        List<string> GetBrewCaskList()
        {
            try
            {
                // Each output line is taken as one cask name. Blank lines stay in the list.
                var terminalResult = _terminal.CreateAndExecuteBashScript("brew search --casks", false, null, false, false);
                var info = terminalResult.StandardOutput.Split('\n');

                return new List<string>(info);
            }
            catch (Exception e) { _logger.Exception(e); }

            return null;
        }

        private SoftwareUpdatesResult CreateUpdateResult(string sessionLogId, string softwareName, TerminalCommandResult terminalResult, string brewCaskName)
        {
            var res = new SoftwareUpdatesResult();

            // Success is judged only from the phrase in standard output. Any other outcome copies
            // standard error into Error.
            if (terminalResult.StandardOutput.Contains(" was successfully installed"))
            {
                res.IsUpdated = true;

                if (TryToExtractInstallerPath(terminalResult, res, brewCaskName))
                    _logger.Info(sessionLogId, string.Format("Third Party Software '{0}' updated. Run Installer Required. InstallerPath= {1}", softwareName, res.InstallerPath));
                else
                    _logger.Info(sessionLogId, string.Format("Third Party Software '{0}' updated.", softwareName));
            }
            else
            {
                res.IsUpdated = false;
                res.Error = terminalResult.StandardError;

                _logger.Error(sessionLogId, string.Format("Third Party Software '{0}' update failed: {1}", softwareName, res.Error));
            }

            return res;
        }

        bool TryToExtractInstallerPath(TerminalCommandResult terminalResult, SoftwareUpdatesResult res, string brewCaskName)
        {
            //e.g.
            //To complete the installation of Cask eclipse-ide, you must also
            // run the installer at:

            //    '/usr/local/Caskroom/eclipse-ide/2018-12/Eclipse.app'


            var to_complete_install = string.Format("To complete the installation of Cask {0}", brewCaskName);
            var run_installer_str = "run the installer at";

            // The two phrases are checked with case-sensitive Contains, but the position is then
            // found ignoring case.
            if (terminalResult.StandardOutput.Contains(to_complete_install) && terminalResult.StandardOutput.Contains(run_installer_str))
            {
                // The index points just past "run the installer at". The +1 below skips the colon
                // that follows it in brew's message.
                var indexOfInstallerStr = terminalResult.StandardOutput.IndexOf(run_installer_str, StringComparison.InvariantCultureIgnoreCase) + run_installer_str.Length;

                // Empty lines are dropped, and the first remaining line that ends with ".app'" is
                // taken as the installer path.
                var lines = terminalResult.StandardOutput.Substring(indexOfInstallerStr + 1).Split(new char[] {'\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var path = line.Trim();
                    if (path.EndsWith(".app'", StringComparison.InvariantCultureIgnoreCase))
                    {
                        res.RunInstallerRequired = true;
                        // The surrounding single quotes are removed: "'/Applications/X.app'" gives
                        // "/Applications/X.app".
                        res.InstallerPath = path.Substring(1, path.Length - 2);
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
