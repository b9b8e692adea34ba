/*
 * The text a command wrote to standard output and to standard error.
 */
namespace SoftwareUpdater.Models.Entities
{
    public class TerminalCommandResult
    {
        public string StandardOutput { get; set; }

        public string StandardError { get; set; }
    }
}
