using Microsoft.Deployment.WindowsInstaller;
using System;

namespace AdvancedCustomAction.Example
{
    /// <summary>
    /// Plays the installer's part, which msiexec does on Windows: sets the properties on a session and
    /// calls the custom action of the given name.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            var action = args.Length > 0 ? typeof(CustomActions).GetMethod(args[0]) : null;
            if (action == null)
            {
                Console.Error.WriteLine("usage: ACTION [NAME=VALUE ...], ACTION being a method of CustomActions");
                return 2;
            }

            var session = new Session();
            for (var i = 1; i < args.Length; i++)
            {
                var split = args[i].IndexOf('=');
                session[args[i].Substring(0, split)] = args[i].Substring(split + 1);
            }

            var result = (ActionResult)action.Invoke(null, new object[] { session });
            Console.WriteLine("{0}: {1}", args[0], result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
