/*
 * Checks for and installs the tools the updater relies on: the Xcode command line tools, Homebrew
 * and mas. It also relaunches the program with elevated rights when needed. Read-only checks run
 * through the terminal, while steps that need root go through the shared authorization context,
 * which starts /bin/sh or the program itself elevated. InstallBrew depends on order: it adds the
 * user to admin if needed, appends a passwordless sudoers rule, may remove old Homebrew
 * directories and runs the installer up to twice. It then removes the rule and any group
 * membership it added.
 */
using System;
using Dalrotia.Connect.Installer.Security;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Interfaces;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;

namespace SoftwareUpdater.BLL.Services
{
    public class ToolsInstaller : IToolsInstaller
    {
        #region Fields

        /// <summary>
        /// The sudoers rule DisablePassReq appends after the user name, and EnablePassReq removes.
        /// </summary>
        const string NoPasswordRule = " ALL=(ALL:ALL) NOPASSWD: ALL";

        readonly ISoftwareUpdaterLogger _logger;
        readonly ITerminal _terminal;
        IAuthorizationContext _authContext;
        #endregion

        #region Constructors

        public ToolsInstaller(ISoftwareUpdaterLogger logger, ITerminal terminal)
        {
            _logger = logger;
            _terminal = terminal;
            // All instances share the single AuthorizationContext.Instance, so DisableElevation on
            // one affects every other.
            _authContext = AuthorizationContext.Instance;
        }

        #endregion

        #region Public Methods

        public bool IsElevated()
        {
            return _authContext.IsElevated;
        }

        public void RunElevated(bool isBrewed, bool IsMased , bool IsCmd)
        {
            // Check whether the current instance is running with elevated privileges (i.e. Administrator).
            if (!IsElevated())
            {
                // Each flag has a fixed slot. A flag that is off leaves its slot null, and the
                // fifth slot is never filled here.
                string[] arguments = new string[] { "-elevated", null, null ,null ,null };

                _logger.Debug("Im running elevated priv. IsBrewed:"+isBrewed.ToString()+" IsMased:"+IsMased.ToString() + " IsCommand:"+IsCmd.ToString());
                if (isBrewed)
                    arguments[1] = "-brewed";

                if (IsMased)
                    arguments[2] = "-mased";

                // When the process is already elevated, the method does nothing and no new process
                // starts.
                if (IsCmd)
                    arguments[3] = "-cmd";

                // Get fully-qualified location of the current executable.
                var cmInstallerPath = Process.GetCurrentProcess().MainModule.FileName;

                // Start a new instance of the current application using the authorization context.
                _authContext.StartElevatedProcess(cmInstallerPath, arguments);
            }
        }

        public string GetDirectoryOwner(string path)
        {
            // The path is escaped and single-quoted, and awk prints the third column of ls -ld.
            // The returned owner name keeps its trailing newline.
            string command = "ls -ld '" + (path == null ? path : path.Replace("'", "'\\''")) + "' | awk '{print $3}' ";
            return _terminal.CreateAndExecuteBashScript(command, false, null, false, false).StandardOutput.ToString();
        }


        public bool IsCommandLineToolsInstallationInProgress()
        {
            // Only standard error is read. The "install requested" message there is the single
            // case that returns true.
            var res = _terminal.CreateAndExecuteBashScript("xcode-select --install", false, null, false, false);

            if (res.StandardError.Contains("install requested for command line developer tools"))
                return true;

            return false;
        }

        public bool IsCommandLineToolsInstalled()
        {
            //PHASE 1

            // StandardOutput: /Library/Developer/CommandLineTools
            // StandardError:
            var phase1 = _terminal.ExecuteCommand("xcode-select", "-p", false, null, false, false);
            // Any standard error from "xcode-select -p" means the tools are not installed.
            if (!string.IsNullOrEmpty(phase1.StandardError))
                return false;

            //PHASE 2

            // StandardOutput: ............. file lists..................
            // StandardError: ls: ..../CommandLineTools: No such file or directory
            var phase2 = _terminal.ExecuteCommand("ls", phase1.StandardOutput, false, null, false, false);

            // The path printed in phase 1 is listed with ls. An error from ls means that directory
            // does not exist.
            return string.IsNullOrEmpty(phase2.StandardError);
        }

        public void InstallCommandLineTools()
        {
            var res = _terminal.ExecuteCommand("xcode-select", "--install", false, null, false, false);
            // The expected "install requested" note is not logged. Any other standard error, even
            // an empty one, is logged as an error.
            if (!res.StandardError.StartsWith("xcode-select: note: install requested for command line developer tools", StringComparison.InvariantCultureIgnoreCase))
                _logger.Error("CommandLineTools installation returned StandardError: " + res.StandardError);
        }

        public bool IsBrewInstalled()
        {
            // Running "brew" with no arguments is only a probe. Only " command not found" in
            // standard error counts as missing, so a usage error still means installed.
            TerminalCommandResult result = _terminal.CreateAndExecuteBashScript("brew", false, null, false, false);

            //StandardError = " Error: Invalid usage"
            //StandardOutput = ""
            //StandardError = " command not found"
            //StandardOutput = ""
            _logger.Debug(" IsBrewInstalled stdError ");
            _logger.Debug(result.StandardError + " ::: ");
            _logger.Debug(result.StandardOutput);
            var is_cmd_not_found = result.StandardError.Contains(" command not found").ToString();
            _logger.Debug(" ==== "+is_cmd_not_found);

            if (result.StandardError.Contains(" command not found"))
                return false;

            return true;
        }

        private bool IsUserAdmin(string logSession, string username)
        {
            // The command and its full output are logged under logSession because every logging
            // flag is true.
            TerminalCommandResult result = _terminal.CreateAndExecuteBashScript("groups " + QuoteForShell(username), true, logSession, true, true);
            char[] delimiter = { ' ', '\n' };
            // Splits the groups output on spaces and line ends and looks for an exact "admin" token.
            return Array.IndexOf(result.StandardOutput.Split(delimiter), "admin") != -1;
        }

        /// <summary>
        /// Deletes the last line of /etc/sudoers only when it is the line DisablePassReq appended
        /// for userName; any other last line is left in place.
        /// </summary>
        private void EnablePassReq(string userName)
        {
            // Regex metacharacters are escaped so sed matches the line literally: "a.b
            // ALL=(ALL:ALL) NOPASSWD: ALL" gets "a\.b" at its start.
            string appendedLine = System.Text.RegularExpressions.Regex.Replace(userName + NoPasswordRule, @"[\\/.*\[\]^$]", @"\$0");
            // The "$" address limits the delete to the last line, and "-i ''" edits the file in
            // place without keeping a backup copy.
            string commandArg = "sed -i '' -e " + QuoteForShell("${/^" + appendedLine + "$/d;}") + " /etc/sudoers";
            var arguments = new string[] { "-c", commandArg };
            _authContext.StartElevatedProcess("/bin/sh", arguments);
        }

        private void DisablePassReq(string userName)
        {
            //sudo to make adjustment (computer will ask for username and password)
            string commandArg = "echo " + QuoteForShell(userName + NoPasswordRule) + " >> /etc/sudoers";
            // The single quoting stops the shell from expanding anything in the appended line.
            var arguments = new string[] { "-c", commandArg };
            _authContext.StartElevatedProcess("/bin/sh", arguments);
        }

        private static string QuoteForShell(string value)
        {
            // Null becomes ''. Inner quotes are escaped as in the other helper, so "it's" gives
            // "'it'\''s'".
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        private void RemoveBrewDirs()
        {
            // Each entry is started as a separate elevated sh call, one after another.
            string [] commands = new string[] { "\"\"sudo rm -rf  /usr/local/Cellar  \"\"" , "\"\"sudo rm -rf  /usr/local/Homebrew  \"\"" 
                    ,  "\"\"sudo rm -rf  /usr/local/var/homebrew  \"\"" ,  "\"\"sudo rm -rf /usr/local/Frameworks/MasKit*  \"\"" };
            foreach (var command in commands)
            {
                var arguments = new string[] { "-c", command };
                _authContext.StartElevatedProcess("/bin/sh", arguments);
            }
        }

        public void InstallBrew(string logSession , bool isBrewInstalled)
        {
            // TrimEnd drops the newline that whoami prints, so the name can be quoted and compared
            // exactly.
            string curr_username = _terminal.CreateAndExecuteBashScript("whoami", true, logSession, true, true).StandardOutput.TrimEnd();

            //add user to admin group for the installation
            //sudo to make adjustment (computer will ask for username and password)
            bool isUserAdmin=IsUserAdmin(logSession, curr_username);
            // This admin check decides both whether the user is added here and whether the user is
            // removed again at the end.
            if (!isUserAdmin)
            {
                _logger.Debug("User is not an admin , adding to admin group ");
                string[] commands = new string[] { "\"\"dseditgroup -o edit -a " + QuoteForShell(curr_username) + " -t  user  admin \"\"" };
                foreach (var command in commands)
                {
                    var arguments = new string[] { "-c", command };
                    //computer will ask for username and password :-O!
                    _authContext.StartElevatedProcess("/bin/sh", arguments);
                }
            }
            else
            {
                _logger.Debug("User is  admin , SKIPPING  adding to admin group ");
            }

            // The passwordless rule must be in place before the installer runs, and EnablePassReq
            // below removes it again.
            DisablePassReq(curr_username);

            // Leftover Homebrew directories are removed only when the caller reports Homebrew as
            // not installed.
            if(!isBrewInstalled)
                RemoveBrewDirs();

            // The quoted command substitution passes the whole downloaded installer script to ruby
            // -e as one argument.
            string commandArg ="\"$(curl -fsSL https://raw.githubusercontent.com/Homebrew/install/master/install)\"";
            var args = new string[] { "-e" , commandArg };
            _terminal.CreateAndExecuteBashScript("/usr/bin/ruby "+ args[0]+" "+ args[1] + "", true, logSession, true, true);
            // A second run happens only if brew is still not found, and its result is not checked
            // again.
            if (!IsBrewInstalled())
            {
                _terminal.CreateAndExecuteBashScript("/usr/bin/ruby " + args[0] + " " + args[1] + "", true, logSession, true, true);
            }

            //back to old state
            //sudo to make adjustment (computer will ask for username and password)
            EnablePassReq(curr_username);

            // Admin membership is removed only when it was added earlier in this call.
            if (!isUserAdmin)
            {
                string[] commands = new string[] { "\"\"dseditgroup -o edit -d " + QuoteForShell(curr_username) + " -t  user  admin \"\"" };
                foreach (var command in commands)
                {
                    var arguments = new string[] { "-c", command };
                    //computer will ask for username and password :-O!
                    _authContext.StartElevatedProcess("/bin/sh", arguments);
                    _logger.Debug("User was not an admin , removing from admin group ");
                }
            }
            else
            {
                _logger.Debug("User was  an admin , no changes ");
            }
        }

        public bool IsMasInstalled()
        {
            TerminalCommandResult result = _terminal.CreateAndExecuteBashScript("mas", false, null, false, false);

            // This uses the same probe as IsBrewInstalled: only " command not found" means
            // missing.
            if (result.StandardError.Contains(" command not found"))
                return false;

            return true;
        }

        public void InstallMas(string logSession)
        {
            TerminalCommandResult output = _terminal.CreateAndExecuteBashScript("whoami", true, logSession, true, true);
            var username = output.StandardOutput.TrimEnd();

            // The current user is made owner of the two zsh share directories, with elevated
            // rights, before the brew steps run as that user.
            var commandArg = "chown -R " + QuoteForShell(username) + " /usr/local/share/zsh /usr/local/share/zsh/site-functions";
            //sudo to make adjustment (computer will ask for username and password)
            var arguments = new string[] { "-c", commandArg };
            _authContext.StartElevatedProcess("/bin/sh", arguments);

            _logger.Info(logSession, "AppStoreManager installation: Firstly trying to, link mas...");

            // brew link output is always logged, and its standard error is logged as an error even
            // when empty.
            output = _terminal.CreateAndExecuteBashScript("brew link mas", true, logSession, true, true);

            _logger.Info(logSession, "AppStoreManager installation Output: Mas Link " + output.StandardOutput);
            _logger.Error(logSession, "AppStoreManager installation Error: Mas Link " + output.StandardError);

            _logger.Info(logSession, "AppStoreManager installation Output: Try to install Mas again even if it has been linked...");

            output = _terminal.CreateAndExecuteBashScript("brew install mas", true, logSession, true, true);
            // "already installed" in standard error ends the method without logging anything more.
            if (output.StandardError.Contains(" already installed"))
                return;

            // Standard error consisting of exactly "Updating Homebrew..." is not treated as an
            // error.
            if (!string.IsNullOrEmpty(output.StandardError) && output.StandardError != "Updating Homebrew...")
            {
                _logger.Info(logSession, "AppStoreManager installation Output: " + output.StandardOutput);
                _logger.Error(logSession, "AppStoreManager installation Error: " + output.StandardError);
            }
        }

        public void ForceBrewCask(string logSession)
        {
            //force brew cask installing
            _terminal.CreateAndExecuteBashScript("brew cask search", true, logSession, true, true);
        }

        public void DisableElevation()
        {
            // Cancel acts on the shared context, not on a copy held by this instance.
            _authContext.Cancel();
        }

        public bool IsUserPasswordRequired()
        {
            // This blocks the caller for up to about 3 seconds while sudo visudo is probed.
            var isReq = RunVisudoAsync();
            isReq.Wait();

            return isReq.Result;
        }

        private Task<bool> RunVisudoAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // The handle is set only when the script call returns. An exception in the
                    // worker thread is swallowed and the handle stays unset, so the wait below
                    // times out.
                    ManualResetEvent waitHandle = new ManualResetEvent(false);
                    TerminalCommandResult result = null;

                    Thread t = new Thread(() =>
                    {
                        try
                        {
                            result = this._terminal.CreateAndExecuteBashScript("sudo visudo", false, null, false, false);
                            waitHandle.Set();
                        }
                        catch { }
                    });
                    t.Start();

                    // Any standard error within 3 seconds counts as a password being required, and
                    // empty standard error counts as not required. On timeout the worker thread is
                    // aborted.
                    if (waitHandle.WaitOne(3000))
                        return !string.IsNullOrEmpty(result.StandardError);
                    else
                        t.Abort();
                }
                catch (Exception e)
                {
                    this._logger.Exception(e);
                }
                // Timeouts and caught exceptions both end here and report false.
                return false;
            });
        }
        #endregion
    }
}
