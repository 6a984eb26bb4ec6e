/*
 * Shows a trial warning box on the UI thread and keeps at most one such box open at a time.
 */
using System.Threading.Tasks;
using System.Windows;

namespace CalleZo.Services;

public class TrialAlertNotifier : IAlertNotifier
{
    public readonly object _lockObject = new();

    public bool AlertDisabled { get; set; } = false;

    public async Task ShowTrialAlert(string message)
    {
        // Checking and setting the flag under the lock lets only one concurrent caller through.
        // The others return at once while a box is showing.
        lock (_lockObject)
        {
            if (AlertDisabled)
            {
                return;
            }

            AlertDisabled = true;
        }

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var result = MessageBox.Show(message,
                            "CalleZo",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning
                            );
            // Clearing the flag once the box is closed with OK allows the next alert.
            if (result == MessageBoxResult.OK)
            {
                lock (_lockObject)
                {
                    AlertDisabled = false;
                }
            }
        });
    }
}
