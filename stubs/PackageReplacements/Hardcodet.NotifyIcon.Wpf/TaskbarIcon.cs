// Replacement for the Hardcodet.NotifyIcon.Wpf package (not served here): its TaskbarIcon and
// BalloonIcon, handing on to H.NotifyIcon.Wpf's TaskbarIcon.
using System.Windows;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification;

public enum BalloonIcon
{
    None = NotificationIcon.None,
    Info = NotificationIcon.Info,
    Warning = NotificationIcon.Warning,
    Error = NotificationIcon.Error,
}

public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
{
    public void ShowBalloonTip(string? title, string message, BalloonIcon symbol) => ShowNotification(title ?? string.Empty, message, (NotificationIcon)symbol);

    /// <summary>
    /// An icon declared in a resource dictionary is never loaded into a window, so it is put into
    /// the tray once it has an icon.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == IconProperty && !IsCreated)
        {
            ForceCreate(enablesEfficiencyMode: false);
        }
    }
}
