using System.Windows;

namespace CalleZo.Views;

/// <summary>
/// Base of every window of the program.
/// </summary>
public class WindowBase : Window
{
    /// <summary>
    /// Shows the window, restores it if it is minimised and brings it to the front.
    /// </summary>
    public void ShowAndBringToFront()
    {
        Show();
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
    }
}
