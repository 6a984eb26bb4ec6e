using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace CalleZo.Services;

public static class AsyncOperationExtensions
{
    /// <summary>
    /// Awaits the Bluetooth operation against a timeout task that several steps may share; throws
    /// TimeoutException when the timeout finishes first.
    /// </summary>
    public static async Task<TResult> WithTimeout<TResult>(this IAsyncOperation<TResult> operation, Task timeoutTask)
    {
        Task<TResult> operationTask = operation.AsTask();
        if (await Task.WhenAny(operationTask, timeoutTask) != operationTask)
        {
            throw new TimeoutException("The Bluetooth operation timed out");
        }

        return await operationTask;
    }
}
