using System.Windows;

namespace eSign.UI
{
    /// <summary>
    /// The WPF application that hosts eSign's windows: MainUIProgram runs it with MainWindow, and the
    /// server's programs run it to open their dialogs from its Startup event.
    /// </summary>
    public class SignApp : Application
    {
    }
}
