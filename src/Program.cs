/*
 * Entry point that installs a Dispatcher synchronization context, builds a generic host that logs
 * to the event log at Warning and above, registers windows, view models and services, then
 * resolves App and runs it. Three GUIDs read from the application settings configure the device
 * watcher and the connection manager. These two are built through ActivatorUtilities, so the GUIDs
 * are passed alongside dependencies resolved from the container.
 */
#pragma warning disable CS8618
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows.Threading;
using CalleZo.Interfaces;
using CalleZo.Services;
using CalleZo.Views;

namespace CalleZo;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        // The view models are built before the application runs and capture this thread's
        // context to hand device events to the UI thread.
        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

        IHost host = Host.CreateDefaultBuilder()
            .ConfigureServices(ConfigureServices)
            .ConfigureLogging(logging =>
            {
                logging.AddEventLog();
                // Entries below Warning are dropped for all providers, including those added by
                // CreateDefaultBuilder.
                logging.SetMinimumLevel(LogLevel.Warning);
            })
            .Build();

        // If App could not be resolved, GetService returns null and Main returns without running
        // anything.
        host.Services.GetService<App>()?.Run();
    }

    [SuppressMessage("Usage", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
    static void ConfigureServices(IServiceCollection services)
    {
        // The settings values are unboxed to Guid, so this cast throws at startup if a stored
        // value is not a Guid.
        Guid notificationServiceUuid = (Guid)Properties.Settings.Default["NotificationServiceUuid"];
        Guid notificationCharacteristicUuid = (Guid)Properties.Settings.Default["NotificationCharacteristicUuid"];
        Guid writeCharacteristicUuid = (Guid)Properties.Settings.Default["WriteCharacteristicUuid"];

        services.AddSingleton<App>();

        services.AddSingleton<DevicesWindow>();
        services.AddSingleton<ViewModels.DevicesViewModel>();

        services.AddTransient<ConfigurationWindow>();
        services.AddTransient<ViewModels.ConfigurationViewModel>();

        services.AddTransient<EulaWindow>();

        services.AddTransient<ViewModels.NotificationIconViewModel>();
        services.AddSingleton<INotificationIcon, NotificationIcon>();

        // The only explicit constructor argument is a list holding the notification service UUID;
        // the remaining parameters are resolved from the container.
        services.AddSingleton<IDeviceWatcher>((IServiceProvider x) => ActivatorUtilities.CreateInstance<DeviceWatcher>(x, new List<Guid> { notificationServiceUuid }));

        // Registered under its concrete type, with the three UUIDs supplied as explicit
        // constructor arguments.
        services.AddSingleton((IServiceProvider x) => ActivatorUtilities.CreateInstance<ConnectionManager>(x, notificationServiceUuid, notificationCharacteristicUuid, writeCharacteristicUuid));

        services.AddTransient<IButtonEventHandler, ButtonEventHandlerTrial>();

        services.AddTransient<ITrialCounter, TrialCounter>();

        services.AddTransient<IFileAccessor, FileAccessor>();
        // The isolated store is scoped to the current user and this assembly.
        services.AddSingleton(IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null));

        services.AddTransient<IInputInjector, InputInjector>();

        // This FileAccessor and its store are created directly here, outside the container.
        var fileAccessor = new FileAccessor(IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null));
        // When a service type is registered more than once, resolving a single instance returns
        // the last registration, so this singleton is what IFileAccessor resolves to rather than
        // the transient one above.
        services.AddSingleton((IFileAccessor)fileAccessor);

        // Being the later registration, this singleton is what a single ITrialCounter resolves to.
        services.AddSingleton<ITrialCounter, TrialCounter>();

        services.AddSingleton<IConfigurationManager, ConfigurationManager>();

        services.AddTransient<INotificationService, NotificationService>();

        services.AddSingleton<IAutoConnector, AutoConnector>();

        services.AddSingleton<IAlertNotifier, TrialAlertNotifier>();

        services.AddSingleton<IWindowMediator, WindowMediator>();

        services.AddSingleton<GlobalExceptionHandler, GlobalExceptionHandler>();

        // Transient, so each resolution creates a new communicator; App receives its own at
        // construction.
        services.AddTransient<IPipeCommunicator, PipeCommunicator>();
    }
}
