using Microsoft.Extensions.Logging;
using CalleZo.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WPFLocalizeExtension.Extensions;

namespace CalleZo.Services;

public class GlobalExceptionHandler
{
    private readonly ILogger<GlobalExceptionHandler> _logger;

    public GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger)
    {
        _logger = logger;
    }

    public void Initialize()
    {
        // handles exceptions which arise within the UI thread
        Application.Current.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler((object _, DispatcherUnhandledExceptionEventArgs args) =>
        {
            // don't catch exceptions in the debug, thus the developer can inspect the error via the IDE
            if (Debugger.IsAttached) return;

            // Marking the exception handled keeps the dispatcher running until the user closes the
            // dialog.
            args.Handled = true;
            DisplayMessageAndLogError(args.Exception);
        });

        // handles exceptions which arise within the main thread, i.e. exceptions on application startup errors
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler((object _, UnhandledExceptionEventArgs args) =>
        {
            // This event fires when the process is already terminating, so the dialog shown here
            // cannot keep the application alive.
            if (args.ExceptionObject is Exception ex)
            {
                DisplayMessageAndLogError(ex);
            }
        });

        // handles exceptions thrown by tasks which finish with faulted status but don't have a handler registered for it via: task.ContinueWith(task => {})
        TaskScheduler.UnobservedTaskException += (object _, UnobservedTaskExceptionEventArgs args) =>
        {
            // Only logged; these exceptions show no dialog and do not shut the application down.
            _logger.LogWarningWithVersion(args.Exception, "Unobserved Task Exception");
        };
    }

    private void DisplayMessageAndLogError(Exception ex)
    {
        _logger.LogErrorWithVersion(ex, "Unexpected Error Occurred");
        ShowErrorMessage();
    }

    private static void ShowErrorMessage()
    {
        // Runs on the UI thread, since handlers may be called from other threads.
        Application.Current.Dispatcher.Invoke(() =>
        {
            MessageBoxResult result = MessageBox.Show(LocExtension.GetLocalizedValue<string>("UncaughtExceptionMessageBoxMessage"), "CalleZo", MessageBoxButton.OK, MessageBoxImage.Error);
            if (result == MessageBoxResult.OK)
            {
                // Any fatal error ends the application once the user acknowledges the message.
                Application.Current.Shutdown();
            }
        });
    }
}
