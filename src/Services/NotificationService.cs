/*
 * Forwards text messages to the notification icon as untitled info balloons.
 */
using CalleZo.Interfaces;

namespace CalleZo.Services;

public class NotificationService : INotificationService
{
    private readonly INotificationIcon _notifyIcon;

    public NotificationService(INotificationIcon notifyIcon)
    {
        _notifyIcon = notifyIcon;
    }

    public void ShowMessage(string message) => _notifyIcon.ShowMessage(null, message);
}
