/*
 * Starts the WPF application by hooking a handler that shows unhandled UI-thread exceptions in a
 * message box, then opens the main window, passing it the first argument that doesn't start with a
 * dash.
 */
using System.Windows;
using System.Linq;

namespace DrareRen.MdViewer;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnUnhandledException;

        // Arguments beginning with '-' are skipped as switches, so for "-x notes.md" the window
        // receives "notes.md", and with no such argument it receives null.
        var fileArg = e.Args.FirstOrDefault(a => !a.StartsWith('-'));
        var mainWindow = new MainWindow(fileArg);
        MainWindow = mainWindow;
        mainWindow.Show();
    }

    private static void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show("Ein unerwarteter Fehler ist aufgetreten:\n\n" + e.Exception.Message,
                        AppInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking the exception handled keeps WPF from shutting the application down after the
        // dialog closes.
        e.Handled = true;
    }
}
