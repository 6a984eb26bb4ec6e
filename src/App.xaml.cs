/*
 * Runs the WPF application as a single instance. A named mutex decides whether this process is the
 * first one. If it is, the process serves a named pipe, shows the notification icon, starts device
 * watching and starts auto-connecting. If not, it signals the running instance through the pipe
 * and exits. Global resources, the language and the exception handler are set up before that
 * check, so message boxes on either path can use localized text.
 */
#pragma warning disable CS8618
using System;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using CalleZo.Interfaces;
using CalleZo.Logging;
using CalleZo.Services;
using CalleZo.Views;
using WPFCustomMessageBox;
using WPFLocalizeExtension.Extensions;

namespace CalleZo;

public class App : Application
{
	/// <summary>
	/// Used both as the mutex name and as the pipe name, so a second instance reaches the first one
	/// through the same string.
	/// </summary>
	public const string MutexGuid = "UniqueMutex_InstanceLock_47jK9wD3Rf1";

	/// <summary>
	/// All collaborators are injected by the host's container, and App itself is registered as a
	/// singleton, so these live for the whole process.
	/// </summary>
	readonly DevicesWindow _devicesWindow;
	readonly INotificationIcon _notificationIcon;
    private readonly IAutoConnector _autoConnector;
    readonly IDeviceWatcher _watcher;
    readonly ILogger<App> _logger;
    readonly IConfigurationManager _configurationManager;
	readonly GlobalExceptionHandler _globalExceptionHandler;
	readonly IPipeCommunicator _pipeCommunicator;

    public App(DevicesWindow devicesWindow, INotificationIcon notificationIcon, IAutoConnector autoConnector, IDeviceWatcher watcher, ILogger<App> logger, IConfigurationManager configuration, GlobalExceptionHandler globeExceptionHandler, IPipeCommunicator pipeCommunicator)
	{
		_devicesWindow = devicesWindow;
		_notificationIcon = notificationIcon;
		_autoConnector = autoConnector;
        _watcher = watcher;
        _logger = logger;
        _configurationManager = configuration;
  		_globalExceptionHandler = globeExceptionHandler;
		_pipeCommunicator = pipeCommunicator;
	}

	/// <summary>
	/// The mutex is requested with initial ownership during static initialization. If another
	/// process already holds the name, this thread does not get ownership, and the zero-timeout
	/// wait below detects that.
	/// </summary>
	private static readonly Mutex mutex = new Mutex(true, MutexGuid); 

	protected override async void OnStartup(StartupEventArgs e)
	{
		base.OnStartup(e);
		// Without this, closing the last window would end the process, while the app keeps running
		// from its notification icon and ends only through the explicit Shutdown calls.
		Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

		LoadGlobalResourceDictionary("/Resources/GlobalResources.xaml");
		Helpers.LanguageSelector.SetLanguage(_configurationManager.AppConfiguration.Language);
		_globalExceptionHandler.Initialize();

		// A zero timeout makes WaitOne return at once: true when this thread owns the mutex,
		// including ownership taken at construction, and false when another instance holds it.
		if (mutex is not null && !mutex.WaitOne(TimeSpan.Zero, true))
        {
			try
			{
                // Contacts the pipe server of the running instance, whose server side in this code
                // is given a WindowFocusAction.
                await _pipeCommunicator.CreatePipeClientAndInvokeAction(MutexGuid);
            }
			catch (Exception ex)
			{
				MessageBox.Show(LocExtension.GetLocalizedValue<string>("AppAlreadyRunningErrorMessage"), "CalleZo", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
				_logger.LogErrorWithVersion(ex, "Error invoking pipe action!");
			}
			finally
			{
				// Runs whether or not the pipe call succeeded, so a second instance never stays
				// alive.
				Shutdown();
			}
        }
        else
        {
			// Not awaited, so startup continues while the server waits for connections from later
			// instances.
			_pipeCommunicator.CreatePipeServerAndWaitForConnection(MutexGuid, new WindowFocusAction(_devicesWindow));
			_notificationIcon.Initialize();
			StartWatcher();
			_autoConnector.Start();
		}
	}

    /// <summary>
    /// Each time starting fails and the user picks the retry button, the method calls itself again.
    /// It keeps prompting until the watcher starts or the user picks the close button, which shuts
    /// the application down.
    /// </summary>
    void StartWatcher()
    {
        try
        {
            _watcher.Start();
        }
        catch
        {
            var result = CustomMessageBox.ShowOKCancel(LocExtension.GetLocalizedValue<string>("BluetoothMessageBoxText"), "CalleZo", LocExtension.GetLocalizedValue<string>("BluetoothMessageBoxRetryButtonText"), LocExtension.GetLocalizedValue<string>("BluetoothMessageBoxCloseButtonText"), MessageBoxImage.Warning);
            if (result == MessageBoxResult.OK)
            {
                StartWatcher();
            }
            else
            {
                Shutdown();
            }
        }
    }

	[SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "<Pending>")]
	private static void LoadGlobalResourceDictionary(string relativeUri)
	{
		var uri = new Uri(relativeUri, UriKind.Relative);

		// LoadComponent loads the compiled XAML at the relative URI, and the cast throws if its
		// root element is not a ResourceDictionary.
		var resource = (ResourceDictionary)LoadComponent(uri);

		// add globalresource dictionary to merged dictionaries so that rest of the application can make use of resources
		Current.Resources.MergedDictionaries.Add(resource);
	}
}
