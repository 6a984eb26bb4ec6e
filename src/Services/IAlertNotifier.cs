/*
 * Shows a trial alert with the given message; the call can be awaited.
 */
using System.Threading.Tasks;

namespace CalleZo.Services;

public interface IAlertNotifier
{
    Task ShowTrialAlert(string message);
}
