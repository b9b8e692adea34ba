/*
 * Runs a command in one of two ways: as a bash script line, which logs nothing by default, or as a
 * program plus arguments, which logs the command and its output by default.
 */
using SoftwareUpdater.Models.Entities;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ITerminal
    {
        TerminalCommandResult CreateAndExecuteBashScript(string commandAndArguments, bool logCommand = false, string sessionId = null, bool logStandardOutput = false, bool logStandardError = false);

        TerminalCommandResult ExecuteCommand(string command, string arguments, bool logCommand = true, string sessionId = null, bool logStandardOutput = true, bool logStandardError = true);
    }
}
