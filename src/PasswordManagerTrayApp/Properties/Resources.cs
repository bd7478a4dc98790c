using System.Drawing;
using System.Reflection;

namespace PasswordManagerTrayApp.Properties
{
    /// <summary>
    /// The program's pictures, read from its embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray and window icon (SystemTrayApp.ico, a blank placeholder).
        /// </summary>
        internal static Icon SystemTrayApp
        {
            get
            {
                return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("SystemTrayApp.ico"));
            }
        }
    }
}
