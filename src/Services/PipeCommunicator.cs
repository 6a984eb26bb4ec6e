/*
 * Sends a one-call signal between processes over a named pipe, using PipeMethodCalls with JSON
 * serialization. One side calls CreatePipeServerAndWaitForConnection to host an IPipeAction in the
 * background. The other side calls CreatePipeClientAndInvokeAction with the same pipe name, which
 * runs that action's Invoke on the server side. The server is rebuilt after each client leaves, so
 * the action can be triggered again and again.
 */
using Microsoft.Extensions.Logging;
using PipeMethodCalls;
using PipeMethodCalls.NetJson;
using CalleZo.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CalleZo.Logging;

namespace CalleZo.Services;

public class PipeCommunicator : IPipeCommunicator
{
    /// <summary>
    /// Milliseconds the client waits for a server to accept its connection.
    /// </summary>
    private const double ConnectionTimeout = 3000;

    private readonly ILogger<PipeCommunicator> _logger;

    public PipeCommunicator(ILogger<PipeCommunicator> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task CreatePipeClientAndInvokeAction(string pipeName)
    {
        using PipeClient<IPipeAction> client = new PipeClient<IPipeAction>(new NetJsonPipeSerializer(), pipeName);

        using CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        // If no server accepts within the timeout, the connect is cancelled and this method fails
        // with the resulting exception.
        cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(ConnectionTimeout));

        await client.ConnectAsync(cancellationTokenSource.Token);

        await client.InvokeAsync(action => action.Invoke());
    }

    [SuppressMessage("Reliability", "CA2016:\"CancellationToken\"-Parameter an Methoden weiterleiten.", Justification = "Don't want the server to close the pipe when execution is cancelled!")]
    [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "Server will react to events that might occur")]
    public void CreatePipeServerAndWaitForConnection(string pipeName, IPipeAction action)
    {
        Task.Run(async () =>
        {
            try
            {
                // Each pass serves one client: a new server waits for a connection and then for
                // the client to close, and is disposed before the next pass. Any exception ends
                // the loop and is only logged.
                while (true)
                {
                    using (var pipeServer = new PipeServer<IPipeAction>(new NetJsonPipeSerializer(), pipeName, () => action))
                    {
                        await pipeServer.WaitForConnectionAsync();
                        await pipeServer.WaitForRemotePipeCloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithVersion(ex, "Error creating pipe server!");
            }
        });
    }
}
