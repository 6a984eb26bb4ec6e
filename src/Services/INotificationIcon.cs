/*
 * Initializes a tray icon and shows messages whose title may be null.
 */
namespace CalleZo.Services;

public interface INotificationIcon
{
    void Initialize();

    void ShowMessage(string? title, string text);
}
