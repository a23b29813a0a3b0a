using System.Windows;

namespace quariVan
{
    /// <summary>
    /// The tray terminal: its window is the MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
