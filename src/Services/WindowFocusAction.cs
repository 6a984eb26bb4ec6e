/*
 * Pipe action that shows the devices window and brings it to the front. The call is marshalled
 * onto the UI thread because the pipe server calls it from a background task.
 */
using CalleZo.Interfaces;
using CalleZo.Views;
using System.Windows;

namespace CalleZo.Services;
public class WindowFocusAction : IPipeAction
{
    private readonly DevicesWindow _window;
    public WindowFocusAction(DevicesWindow window)
    {
        _window = window;
    }

    public void Invoke()
    {
        Application.Current.Dispatcher.Invoke(() => _window.ShowAndBringToFront());
    }
}
