using System.Windows;

namespace melveVex
{
    /// <summary>
    /// The administration tool: its window is the MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
