/*
 * Runs shell commands as child processes and returns their captured standard output and standard
 * error. CreateAndExecuteBashScript writes the command into a bash script under a relative Scripts
 * directory, makes the script executable for its owner, runs it through ExecuteCommand and deletes
 * it afterwards. ExecuteCommand retries Execute, which starts the process with redirected streams,
 * reads both outputs to the end and waits for exit. Flags on each call decide what is logged, and
 * log entries are grouped by the session id.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SoftwareUpdater.BLL.Services
{
    public class Terminal : ITerminal
    {
        #region Fields

        ISoftwareUpdaterLogger _logger;
        #endregion

        #region  Constructors

        public Terminal(ISoftwareUpdaterLogger logger)
        {
            _logger = logger;
        }
        #endregion

        #region Public Methods

        public TerminalCommandResult CreateAndExecuteBashScript(string commandAndArguments, bool logCommand = false, string sessionId = null, bool logStandardOutput = false, bool logStandardError = false)
        {
            // The cast keeps only the low 16 bits of the UTC tick count, so the name is "Script_"
            // followed by a number from 0 to 65535.
            var script_name = "Script_" + (UInt16)DateTime.UtcNow.Ticks;

            // The relative path resolves against the process's current directory. The Scripts
            // directory must already exist there, or the StreamWriter throws.
            var script_path = Path.Combine("Scripts", script_name);
            try
            {
                using (StreamWriter sw = new StreamWriter(script_path, false))
                {
                    sw.WriteLine("#!/bin/bash");
                    sw.WriteLine("");
                    // Adding the usual system and /usr/local/bin directories to PATH lets tools
                    // installed there be found even when the launching environment has a short
                    // PATH.
                    sw.WriteLine("export \"PATH=$PATH:/usr/local/bin:/usr/bin:/bin:/usr/sbin:/sbin\"");
                    sw.WriteLine("");
                    sw.WriteLine(commandAndArguments);
                    sw.WriteLine("");
                }

                //only the owner may read, change or execute the script
                ExecuteCommand("chmod", "700 " + script_path, false, null, false, true);

                if (logCommand)
                    _logger.Info(sessionId, "Executing Script " + script_path + ": " + commandAndArguments);

                // The script file itself is the executable; starting it depends on the
                // "#!/bin/bash" line and the chmod above.
                return ExecuteCommand(script_path, null, logCommand, sessionId, logStandardOutput, logStandardError);
            }
            catch(Exception e)
            {
                // The exception is logged only when standard-error logging was requested, but it
                // is rethrown in every case.
                if (logStandardError)
                    _logger.Exception(e);

                throw e;
            }
            finally
            {
                // This runs after both success and failure, so the script does not outlive the
                // call. File.Delete does not throw when the file is already gone.
                File.Delete(script_path);
            }
        }

        /// <summary>
        /// Tries up to three times, 2 seconds apart, until Execute returns without throwing; the
        /// third failure, such as a command that can never start, is thrown to the caller.
        /// </summary>
        public TerminalCommandResult ExecuteCommand(string command, string arguments, bool logCommand = true, string sessionId = null, bool logStandardOutput = true, bool logStandardError = true)
        {
            int exceptionCounts = 0;

            while (true)
            {
                try
                {
                    return Execute(command, arguments, logCommand, sessionId, logStandardOutput, logStandardError);
                }
                catch (Exception ex)
                {
                    exceptionCounts++;
                    // The 2-second pause also follows the third failure, so a command that never
                    // starts takes about 6 seconds before its exception reaches the caller.
                    Thread.Sleep(2000);

                    _logger.Error(sessionId, ex.Message);
                    if (exceptionCounts == 3)
                        throw;
                    continue;
                }
            }
        }

        TerminalCommandResult Execute(string command, string arguments, bool logCommand = true, string sessionId = null, bool logStandardOutput = true, bool logStandardError = true)
        {
            if (logCommand)
                _logger.Info(sessionId, string.Format("Running terminal command: {0} {1}", command, arguments));

            // UseShellExecute must be false for stream redirection to work. Standard input is
            // redirected but nothing is written to it.
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = command,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };

            // With null or empty arguments, the process starts with no arguments.
            if (!string.IsNullOrEmpty(arguments))
                startInfo.Arguments = arguments;

            var terminalCommandResult = new TerminalCommandResult();

            using (Process process = Process.Start(startInfo))
            {
                // Standard error is read alongside standard output, so a command that fills one
                // pipe while the other is being read cannot block.
                var standardErrorTask = process.StandardError.ReadToEndAsync();
                using (StreamReader reader = process.StandardOutput)
                {
                    terminalCommandResult.StandardOutput = reader.ReadToEnd();
                }

                using (StreamReader errorReader = process.StandardError)
                {
                    // Result blocks until the background read of standard error has reached its
                    // end.
                    terminalCommandResult.StandardError = standardErrorTask.Result;
                }

                // Both streams are already at their end here, so WaitForExit only waits for the
                // process itself to finish.
                process.WaitForExit();
            }

            if (logStandardOutput)
                _logger.Info(sessionId, "StandardOutput: " + terminalCommandResult.StandardOutput);

            // The exit code is never read. Only non-empty standard error is logged as an error.
            if (logStandardError && !string.IsNullOrEmpty(terminalCommandResult.StandardError))
            {
                _logger.Error(sessionId, string.Format("Error running command: {0} {1}", command, arguments));
                _logger.Error(sessionId, "StandardError: " + terminalCommandResult.StandardError);
            }

            return terminalCommandResult;
        }

        #endregion
    }
}
