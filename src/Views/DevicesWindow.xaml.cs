using System.ComponentModel;
using System.Windows;
using CalleZo.Interfaces;
using CalleZo.ViewModels;

namespace CalleZo.Views;

/// <summary>
/// One window for the whole run: closing it only hides it, and it shows itself when the window
/// mediator asks for it.
/// </summary>
public partial class DevicesWindow : WindowBase
{
    private readonly IWindowMediator _windowMediator;

    public DevicesWindow(DevicesViewModel devicesViewModel, IWindowMediator windowMediator)
    {
        InitializeComponent();
        DataContext = devicesViewModel;
        _windowMediator = windowMediator;
        _windowMediator.OnFocusDevicesWindow += (_, _) => ShowAndBringToFront();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        e.Cancel = true;
        Hide();
    }

    private void MenuItemSettings_Click(object sender, RoutedEventArgs e)
    {
        _windowMediator.FocusConfigurationWindow();
    }

    private void MenuItemEula_Click(object sender, RoutedEventArgs e)
    {
        _windowMediator.FocusEulaWindow();
    }

    private void MenuItemCloseWindow_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void MenuItemCloseApp_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }
}
