/*
 * Finds and installs Apple's own updates with macOS's softwareupdate tool, run through ITerminal.
 * FindOutdateBuiltInSoftware parses the "softwareupdate -l" listing with SoftwareParserHelper and
 * merges it into the caller's list in place, so the list can grow. UpdateSoftware then installs
 * one update by the BuiltInPackageName that the find step copied or appended, logging under a
 * fresh session id that it also hands to the terminal.
 */
using System.Collections.Generic;
using SoftwareUpdater.BLL.Helpers;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class AppleBuiltInSoftwareUpdater : IBuiltInSoftwareUpdater
    {
        #region Fields

        ITerminal _terminal;
        ISoftwareUpdaterLogger _logger;
        #endregion

        #region Constructors

        public AppleBuiltInSoftwareUpdater(ITerminal terminal, ISoftwareUpdaterLogger logger)
        {
            _terminal = terminal;
            _logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An update from "softwareupdate -l" that names an installed Apple app marks that app
        /// outdated; one that names no app (a system update) joins the list as an Apple entry.
        /// </summary>
        public void FindOutdateBuiltInSoftware(List<Software> installedSoftware)
        {
            var terminalResult = _terminal.CreateAndExecuteBashScript("softwareupdate -l", false, null, false, false);
            var updates = SoftwareParserHelper.ExtractBuiltInSoftwareListFromStardardOutput(terminalResult.StandardOutput);

            foreach (var update in updates)
            {
                // Only AppleBuiltIn entries are matched, by exact name, and the first match wins
                // if names repeat.
                var sw = installedSoftware.Find(isw => isw.SoftwareType == SoftwareType.AppleBuiltIn && isw.Name == update.Name);
                if (sw != null)
                {
                    sw.IsUpToDate = false;
                    // The listed version becomes NewVersion, and the installed Version is left as
                    // it was.
                    sw.NewVersion = update.Version;
                    // This is kept because the install command takes the package name, not the
                    // display name.
                    sw.BuiltInPackageName = update.BuiltInPackageName;
                    sw.IsUpdateRecommended = update.IsUpdateRecommended;
                    sw.IsRestartRequired = update.IsRestartRequired;
                }
                else
                {
                    // It is set here so that an appended update shows as outdated whatever the
                    // parser left in IsUpToDate.
                    update.IsUpToDate = false;
                    installedSoftware.Add(update);
                }
            }
        }

        public SoftwareUpdatesResult UpdateSoftware(Software software)
        {
            var sessionId = _logger.GetNextSessionId();

            _logger.Info(sessionId, string.Format("Updating Apple Software: '{0}'", software.Name));

            // Bash cannot escape a quote inside single quotes, so each ' becomes '\'' (close,
            // escaped quote, reopen). A package named A'B is passed as 'A'\''B'. A null name
            // formats as empty quotes.
            var package = software.BuiltInPackageName == null ? null : software.BuiltInPackageName.Replace("'", "'\\''");
            var terminalResult = _terminal.CreateAndExecuteBashScript(string.Format("softwareupdate -i '{0}'", package), false, sessionId, false, false);

            var res = new SoftwareUpdatesResult();
            // Success is read only from "Done with " in standard output; otherwise standard error
            // is the reported error.
            if (terminalResult.StandardOutput.Contains("Done with "))
            {
                res.IsUpdated = true;
                _logger.Info(sessionId, string.Format("Apple Software '{0}' updated.", software.Name));
            }
            else
            {
                res.Error = terminalResult.StandardError;
                _logger.Error(sessionId, string.Format("Apple Software '{0}' update failed: {1}", software.Name, res.Error));
            }

            return res;
        }
        #endregion
    }
}
