// Replacement for the PipeMethodCalls and PipeMethodCalls.NetJson packages (not served here): a
// client calls a method of the server's handler object over a named pipe.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PipeMethodCalls
{
    public interface IPipeSerializer
    {
        byte[] Serialize(object? value);

        object? Deserialize(byte[] data, Type type);
    }

    public sealed class PipeInvokeFailedException(string message) : Exception(message);

    internal sealed record PipeRequest(string MethodName, byte[][] Arguments);

    internal sealed record PipeResponse(string? Error);

    /// <summary>
    /// Each message goes over the pipe as its length (four bytes) and then its bytes.
    /// </summary>
    internal static class PipeMessages
    {
        public static async Task WriteAsync(PipeStream pipe, byte[] message, CancellationToken cancellationToken)
        {
            byte[] length = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(length, message.Length);
            await pipe.WriteAsync(length, cancellationToken);
            await pipe.WriteAsync(message, cancellationToken);
            await pipe.FlushAsync(cancellationToken);
        }

        /// <summary>
        /// Gives null when the other side has closed the pipe.
        /// </summary>
        public static async Task<byte[]?> ReadAsync(PipeStream pipe, CancellationToken cancellationToken)
        {
            try
            {
                byte[] length = new byte[4];
                await pipe.ReadExactlyAsync(length, cancellationToken);
                byte[] message = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
                await pipe.ReadExactlyAsync(message, cancellationToken);
                return message;
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }
    }

    public sealed class PipeServer<THandling> : IDisposable where THandling : class
    {
        /// <summary>
        /// Off Windows, .NET backs a pipe name with one socket that closes with the name's last
        /// server, so a client arriving between two servers would be reset. An idle server kept
        /// per name holds the socket open, and such a client waits for the next server, as on
        /// Windows.
        /// </summary>
        private static readonly ConcurrentDictionary<string, NamedPipeServerStream> _socketKeepers = new();

        private readonly IPipeSerializer _serializer;
        private readonly Func<THandling> _handlerFactory;
        private readonly NamedPipeServerStream _pipe;
        private Task _serving = Task.CompletedTask;

        public PipeServer(IPipeSerializer serializer, string pipeName, Func<THandling> handlerFactory)
        {
            _serializer = serializer;
            _handlerFactory = handlerFactory;
            if (!OperatingSystem.IsWindows())
            {
                _socketKeepers.GetOrAdd(pipeName, name => new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous));
            }

            _pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Waits for a client, then answers its calls until it closes the pipe.
        /// </summary>
        public async Task WaitForConnectionAsync(CancellationToken cancellationToken = default)
        {
            await _pipe.WaitForConnectionAsync(cancellationToken);
            _serving = ServeAsync();
        }

        public Task WaitForRemotePipeCloseAsync() => _serving;

        private async Task ServeAsync()
        {
            THandling handler = _handlerFactory();
            while (await PipeMessages.ReadAsync(_pipe, CancellationToken.None) is { } message)
            {
                var request = (PipeRequest)_serializer.Deserialize(message, typeof(PipeRequest))!;
                string? error = null;
                try
                {
                    MethodInfo method = typeof(THandling).GetMethod(request.MethodName) ?? throw new MissingMethodException(typeof(THandling).Name, request.MethodName);
                    object?[] arguments = method.GetParameters().Select((parameter, i) => _serializer.Deserialize(request.Arguments[i], parameter.ParameterType)).ToArray();
                    if (method.Invoke(handler, arguments) is Task task)
                    {
                        await task;
                    }
                }
                catch (Exception ex)
                {
                    error = (ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message;
                }

                await PipeMessages.WriteAsync(_pipe, _serializer.Serialize(new PipeResponse(error)), CancellationToken.None);
            }
        }

        public void Dispose() => _pipe.Dispose();
    }

    public sealed class PipeClient<TRequesting> : IDisposable where TRequesting : class
    {
        private readonly IPipeSerializer _serializer;
        private readonly NamedPipeClientStream _pipe;

        public PipeClient(IPipeSerializer serializer, string pipeName)
        {
            _serializer = serializer;
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Keeps trying until a server accepts or the token is cancelled.
        /// </summary>
        public Task ConnectAsync(CancellationToken cancellationToken = default) => _pipe.ConnectAsync(cancellationToken);

        /// <summary>
        /// Runs the called method on the server's handler and waits for it to finish; a failure
        /// there is thrown here as PipeInvokeFailedException.
        /// </summary>
        public async Task InvokeAsync(Expression<Action<TRequesting>> expression, CancellationToken cancellationToken = default)
        {
            var call = (MethodCallExpression)expression.Body;
            byte[][] arguments = call.Arguments.Select(argument => _serializer.Serialize(Expression.Lambda(argument).Compile().DynamicInvoke())).ToArray();
            await PipeMessages.WriteAsync(_pipe, _serializer.Serialize(new PipeRequest(call.Method.Name, arguments)), cancellationToken);

            byte[] message = await PipeMessages.ReadAsync(_pipe, cancellationToken) ?? throw new IOException("The server closed the pipe");
            var response = (PipeResponse)_serializer.Deserialize(message, typeof(PipeResponse))!;
            if (response.Error is not null)
            {
                throw new PipeInvokeFailedException(response.Error);
            }
        }

        public void Dispose() => _pipe.Dispose();
    }
}

namespace PipeMethodCalls.NetJson
{
    public sealed class NetJsonPipeSerializer : IPipeSerializer
    {
        public byte[] Serialize(object? value) => JsonSerializer.SerializeToUtf8Bytes(value);

        public object? Deserialize(byte[] data, Type type) => JsonSerializer.Deserialize(data, type);
    }
}
