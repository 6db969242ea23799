using System;
using Microsoft.Deployment.WindowsInstaller;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <summary>
    /// Wrapper for convenient logging in custom actions.
    /// If not used in a custom action simply logs to Console.Out.
    /// </summary>
    public class CustomActionLogger : ICustomActionLogger
    {
        /// <summary>
        /// Null when built with the parameterless constructor, which sends every message to the
        /// console.
        /// </summary>
        readonly Session _session;

        public CustomActionLogger()
        {
        }

        public CustomActionLogger(Session session)
        {
            _session = session;
        }

        /// <summary>
        /// Logs a message using the Windows Installer Logging (MSI_verbose.log) or falls back to console logging.
        /// </summary>
        /// <param name="msg"></param>
        public void Log(string msg)
        {
            // Both overloads prefix the same tag, so installer and console output can be searched
            // the same way.
            if (_session != null)
            {
                _session.Log("solrovioCustomActionLogging: " + msg);
            }
            else
            {
                Console.WriteLine("solrovioCustomActionLogging: " + msg);
            }
        }

        /// <summary>
        /// Logs a message using the Windows Installer Logging (MSI_verbose.log) or falls back to console logging.
        /// Adds the exceptions messages and the callstack to output.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msg"></param>
        public void Log(Exception ex, string msg)
        {
            // Reads ex.Message and ex.StackTrace directly, so a null exception throws here instead
            // of logging. The stack trace is null for an exception that was never thrown.
            msg +=
                Environment.NewLine
                + "Exception Message: " + ex.Message + Environment.NewLine
                + " Stacktrace: " + ex.StackTrace;

            if (_session != null)
            {
                _session.Log("solrovioCustomActionLogging: " + msg);
            }
            else
            {
                Console.WriteLine("solrovioCustomActionLogging: " + msg);
            }
        }
    }
}
