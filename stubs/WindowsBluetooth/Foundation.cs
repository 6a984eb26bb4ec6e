// Stand-in for the Windows Runtime's async operations, event delegates and buffers, with the
// AsBuffer and await helpers that the Windows SDK projection brings. Not the Windows API itself.
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        internal Task<TResult> Task { get; }
    }

    internal sealed class AsyncOperation<TResult>(Task<TResult> task) : IAsyncOperation<TResult>
    {
        public Task<TResult> Task { get; } = task;

        public static IAsyncOperation<TResult> FromResult(TResult result) => new AsyncOperation<TResult>(System.Threading.Tasks.Task.FromResult(result));
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }

        internal byte[] Bytes { get; }
    }

    internal sealed class ByteBuffer(byte[] bytes) : IBuffer
    {
        public byte[] Bytes { get; } = bytes;

        public uint Length => (uint)Bytes.Length;
    }

    public enum UnicodeEncoding
    {
        Utf8,
    }

    public sealed class DataReader : IDisposable
    {
        private readonly byte[] _bytes;
        private int _position;

        private DataReader(byte[] bytes) => _bytes = bytes;

        public UnicodeEncoding UnicodeEncoding { get; set; }

        public static DataReader FromBuffer(IBuffer buffer) => new(buffer.Bytes);

        /// <summary>
        /// Reads UTF-8, the only encoding the program sets.
        /// </summary>
        public string ReadString(uint codeUnitCount)
        {
            string text = Encoding.UTF8.GetString(_bytes, _position, (int)codeUnitCount);
            _position += (int)codeUnitCount;
            return text;
        }

        public void Dispose()
        {
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new ByteBuffer(source);
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => source.Task;

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.Task.GetAwaiter();
    }
}
