using System.Threading.Tasks;

namespace CalleZo.DataTransferObjects;

/// <summary>
/// A request waiting for the device's reply: the op codes that answer it and the task the reply
/// completes.
/// </summary>
public class ResponseData
{
    public ResponseData(string[] opCodes, TaskCompletionSource<string[]> taskCompletionSource)
    {
        OpCodes = opCodes;
        TaskCompletionSource = taskCompletionSource;
    }

    public string[] OpCodes { get; }

    public TaskCompletionSource<string[]> TaskCompletionSource { get; }
}
