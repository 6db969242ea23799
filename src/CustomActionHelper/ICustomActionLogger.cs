using System;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <summary>
    /// Simple Custom Action Logger interface Included / wraps / copies the MSI Logging functionality.
    /// </summary>
    public interface ICustomActionLogger
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="msg">Log message.</param>
        void Log(string msg);

        /// <summary>
        /// Logs a message and an exception.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <param name="msg">Messsage</param>
        void Log(Exception ex, string msg);
    }
}
