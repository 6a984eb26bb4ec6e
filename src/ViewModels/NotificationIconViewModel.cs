/*
 * Gives the tray menu four commands: three hand straight to the window mediator to bring the
 * devices, settings or terms window forward, and the fourth ends the whole application. It keeps
 * no state beyond these commands.
 */
using System.Windows;
using CalleZo.Interfaces;
using CommunityToolkit.Mvvm.Input;

namespace CalleZo.ViewModels;

/// <summary>
/// Commands of the tray icon's menu.
/// </summary>
public class NotificationIconViewModel
{
    public NotificationIconViewModel(IWindowMediator windowMediator)
    {
        ShowDevicesWindowCommand = new RelayCommand(windowMediator.FocusDevicesWindow);
        ShowConfigurationWindowCommand = new RelayCommand(windowMediator.FocusConfigurationWindow);
        ShowEulaWindowCommand = new RelayCommand(windowMediator.FocusEulaWindow);
        // Shutdown ends the run, whereas closing DevicesWindow only hides it.
        ExitApplicationCommand = new RelayCommand(() => Application.Current.Shutdown());
    }

    public IRelayCommand ShowDevicesWindowCommand { get; }

    public IRelayCommand ShowConfigurationWindowCommand { get; }

    public IRelayCommand ShowEulaWindowCommand { get; }

    public IRelayCommand ExitApplicationCommand { get; }
}
