/*
 * Connects the taskbar icon declared as an application resource to its view model and icon file,
 * and shows info balloons through it. ShowMessage does nothing until Initialize has run.
 */
using Hardcodet.Wpf.TaskbarNotification;
using CalleZo.ViewModels;
using System;
using System.Drawing;
using System.Windows;

namespace CalleZo.Services;

public class NotificationIcon : INotificationIcon
{
    private readonly NotificationIconViewModel _notificationIconViewModel;

    private TaskbarIcon? _taskBarIcon;

    public NotificationIcon(NotificationIconViewModel notificationIconViewModel)
    {
        _notificationIconViewModel = notificationIconViewModel ?? throw new ArgumentNullException(nameof(notificationIconViewModel));
    }

    public void Initialize()
    {
        // Get XAML-created instance of taskbar icon
        _taskBarIcon = (TaskbarIcon)Application.Current.FindResource("NotificationIconKey");
        _taskBarIcon.DataContext = _notificationIconViewModel;
        // The relative path is resolved against the current working directory.
        _taskBarIcon.Icon = new Icon("Resources/jalberia-icon.ico");
    }

    public void ShowMessage(string title, string text)
    {
        _taskBarIcon?.ShowBalloonTip(title, text, BalloonIcon.Info);
    }
}
