// Stand-in for Windows Installer's session, which exists only inside msiexec on Windows: it holds
// the install's properties in memory and writes the log to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session
    {
        private readonly IDictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// A property that was never set reads as "", as in Windows Installer; a change is logged as
        /// in msiexec's log.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string value;
                return properties.TryGetValue(property, out value) ? value : string.Empty;
            }

            set
            {
                properties[property] = value;
                Log("PROPERTY CHANGE: {0} = '{1}'", property, value);
            }
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
