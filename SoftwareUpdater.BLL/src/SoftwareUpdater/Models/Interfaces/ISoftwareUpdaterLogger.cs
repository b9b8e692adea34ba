/*
 * Log levels come with and without a session id. GetNextSessionId hands out the id that groups one
 * operation's lines, as each updater does for each update, passing the same id to the terminal.
 */
using System;

namespace SoftwareUpdater.Models.Interfaces
{
    public interface ISoftwareUpdaterLogger
    {
        string GetNextSessionId();

        void Info(string message);

        void Info(string sessionId, string message);

        void Warning(string message);

        void Warning(string sessionId, string message);

        void Debug(string message);

        void Debug(string sessionId, string message);

        void Error(string message);

        void Error(string sessionId, string message);

        void Exception(Exception ex);

        void Exception(string sessionId, Exception ex);
    }
}
