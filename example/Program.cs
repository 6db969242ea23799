/*
 * Runs one custom action from the command line: it looks up the public static method of
 * CustomActions named by the first argument and marked with CustomActionAttribute, fills a new
 * Session from the PROPERTY=value arguments, invokes the method with it, then prints the result
 * and every session property. Exit code 0 means Success, 1 any other result and 2 a bad command
 * line.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;
using Solrovio.Setup.CustomActions;

namespace CustomActionHost
{
    /// <summary>
    /// Does the Windows Installer's part for one custom action: makes a session with the given
    /// properties, calls the action and prints its result and the properties after it.
    /// Usage: CustomActionHost.exe CustomActionName [PROPERTY=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var action = args.Length > 0
                ? typeof(CustomActions).GetMethod(args[0], BindingFlags.Public | BindingFlags.Static)
                : null;
            // A public static method without the attribute is refused as well, so helper methods
            // of the class can't be run as actions.
            if (action == null || action.GetCustomAttribute<CustomActionAttribute>() == null)
            {
                Console.Error.WriteLine("Usage: CustomActionHost.exe CustomActionName [PROPERTY=value ...]");
                Console.Error.WriteLine("Custom actions: " + string.Join(", ", typeof(CustomActions)
                    .GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(m => m.GetCustomAttribute<CustomActionAttribute>() != null)
                    .Select(m => m.Name)));
                return 2;
            }

            var session = new Session();
            foreach (var property in args.Skip(1))
            {
                var separator = property.IndexOf('=');
                // A separator at 0 rejects "=value", which has an empty name; only the first '='
                // splits, so "A=b=c" sets A to "b=c".
                if (separator <= 0)
                {
                    Console.Error.WriteLine("Not a PROPERTY=value argument: " + property);
                    return 2;
                }

                session[property.Substring(0, separator)] = property.Substring(separator + 1);
            }

            var result = (ActionResult) action.Invoke(null, new object[] { session });

            Console.WriteLine("ActionResult: " + result);
            foreach (var property in session.Properties)
            {
                Console.WriteLine(property.Key + "=" + property.Value);
            }

            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
