/*
 * Shows windows on request. The devices window is raised through an event that its listeners
 * handle. The configuration and EULA windows are either reused when already open or resolved from
 * the service provider.
 */
using System;
using System.Linq;
using CalleZo.Interfaces;
using CalleZo.Views;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace CalleZo.Services;
public class WindowMediator : IWindowMediator
{
    private readonly IServiceProvider _serviceProvider;

    public event EventHandler<EventArgs>? OnFocusDevicesWindow;

    public WindowMediator(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public void FocusDevicesWindow()
    {
        OnFocusDevicesWindow?.Invoke(this, EventArgs.Empty);
    }

    public void FocusConfigurationWindow()
    {
        CreateOrFocusWindow<ConfigurationWindow>();
    }

    public void FocusEulaWindow()
    {
        CreateOrFocusWindow<EulaWindow>();
    }

    private void CreateOrFocusWindow<T>() where T : WindowBase
    {
        // An open window of type T is reused; otherwise one is taken from the service provider. If
        // none is registered, nothing happens.
        var window = GetWindow<T>() ?? _serviceProvider.GetService<T>();
        window?.ShowAndBringToFront();
    }

    private static WindowBase? GetWindow<T>() where T : Window
    {
        // SingleOrDefault throws if two windows of type T are open, and a match that is not a
        // WindowBase yields null.
        return Application.Current
            .Windows
            .Cast<Window>()
            .SingleOrDefault(w => w is T) as WindowBase;
    }
}
