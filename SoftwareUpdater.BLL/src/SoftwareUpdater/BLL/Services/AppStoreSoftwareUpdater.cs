/*
 * Finds and installs App Store updates with the mas command line tool, which it runs as bash
 * scripts through ITerminal. FindOutdateAppStoreSoftware parses the "mas outdated" listing with
 * SoftwareParserHelper and marks matching AppStore entries of the caller's list in place; it
 * returns nothing and adds no entries. UpdateSoftware upgrades one app by its MasId, and in this
 * class only the find step sets that id. Each update takes a fresh logger session id, and that id
 * goes both to its log lines and to the terminal call.
 */
using System.Collections.Generic;
using SoftwareUpdater.BLL.Helpers;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class AppStoreSoftwareUpdater : IAppStoreSoftwareUpdater
    {
        #region Fields

        ITerminal _terminal;
        ISoftwareUpdaterLogger _logger;
        #endregion

        #region Constructors

        public AppStoreSoftwareUpdater(ITerminal terminal, ISoftwareUpdaterLogger logger)
        {
            _terminal = terminal;
            _logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Marks each App Store app that "mas outdated" lists as outdated, with its new version and
        /// App Store id.
        /// </summary>
        public void FindOutdateAppStoreSoftware(List<Software> installedSoftware)
        {
            // There is no session id, because the listing belongs to no update, and the false
            // flags leave the command and its output unlogged.
            var terminalResult = _terminal.CreateAndExecuteBashScript("mas outdated", false, null, false, false);
            var masList = SoftwareParserHelper.ExtractMasSoftwareListFromStardardOutput(terminalResult.StandardOutput);

            foreach (var masSw in masList)
            {
                // Only AppStore entries are matched, and only by exact name. If names repeat, Find
                // takes the first match; a mas entry with no installed match is dropped.
                var sw = installedSoftware.Find(isw => isw.SoftwareType == SoftwareType.AppStore && isw.Name == masSw.Name);
                if (sw != null)
                {
                    sw.IsUpToDate = false;
                    // "(old->new)" gives both versions; a single version in parentheses is the
                    // one available.
                    sw.NewVersion = string.IsNullOrEmpty(masSw.NewVersion) ? masSw.Version : masSw.NewVersion;
                    sw.MasId = masSw.MasId;
                }
            }
        }

        public SoftwareUpdatesResult UpdateSoftware(Software software)
        {
            var sessionId = _logger.GetNextSessionId();

            _logger.Info(sessionId, string.Format("Updating App Store Software: '{0}'", software.Name));

            var terminalResult = _terminal.CreateAndExecuteBashScript("mas upgrade " + software.MasId, false, sessionId, false, false);

            var res = new SoftwareUpdatesResult();
            // Success is read only from "==> Installed" in standard output. Any other output
            // counts as a failure, and standard error becomes the message.
            if (terminalResult.StandardOutput.Contains("==> Installed"))
            {
                res.IsUpdated = true;
                _logger.Info(sessionId, string.Format("App Store Software '{0}' updated.", software.Name));
            }
            else
            {
                res.Error = terminalResult.StandardError;
                _logger.Error(sessionId, string.Format("App Store Software '{0}' update failed: {1}", software.Name, res.Error));
            }

            // IsUpdateCancelled, RunInstallerRequired and InstallerPath are never set here, so
            // they keep their defaults.
            return res;
        }
        #endregion
    }
}
