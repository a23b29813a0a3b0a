using System.Drawing;

namespace quariVan.Properties
{
    /// <summary>
    /// The application's resources: the tray icon, embedded from Resources/AppIcon.ico.
    /// </summary>
    internal static class Resources
    {
        internal static Icon AppIcon
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("quariVan.Resources.AppIcon.ico")); }
        }
    }
}
