/*
 * Asks for one of three windows; DevicesWindow shows itself on OnFocusDevicesWindow.
 */
using System;

namespace CalleZo.Interfaces;

public interface IWindowMediator
{
    event EventHandler<EventArgs>? OnFocusDevicesWindow;

    void FocusDevicesWindow();

    void FocusConfigurationWindow();

    void FocusEulaWindow();
}
