/*
 * Shows a text message; DevicesViewModel uses it for connection results.
 */
namespace CalleZo.Interfaces;

public interface INotificationService
{
    void ShowMessage(string message);
}
