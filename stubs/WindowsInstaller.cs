// Stand-in for Windows Installer's custom action API (Microsoft.Deployment.WindowsInstaller):
// the session's properties and log, the action results and the attribute that marks a custom
// action. Only the members the custom actions and the example host call.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// The result a custom action hands back to the installer.
    /// </summary>
    public enum ActionResult
    {
        Success,
        Failure,
        UnknownError
    }

    /// <summary>
    /// Marks a public static method as a custom action the installer may call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    /// <summary>
    /// The installer session: named string properties and the installer log, which here is the
    /// console.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Every property set so far, by name.
        /// </summary>
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// An unset property reads as an empty string, as in Windows Installer.
        /// </summary>
        public string this[string property]
        {
            get => Properties.TryGetValue(property, out var value) ? value : string.Empty;
            set => Properties[property] = value;
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
