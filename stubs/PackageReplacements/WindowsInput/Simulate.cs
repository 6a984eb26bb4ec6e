// Replacement for the WindowsInput package (not served here): builds a sequence of typed text,
// pauses and key chords and sends it to the window that has the focus. On Windows it sends real
// input through user32's SendInput; elsewhere there is no keyboard to type into, so a stand-in
// keyboard records what would have been typed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WindowsInput.Events;

namespace WindowsInput;

public static class Simulate
{
    public static EventBuilder Events() => new();
}

public sealed class EventBuilder
{
    private readonly List<Func<Task>> _steps = new();

    public EventBuilder Click(string text) => Add(() => Keyboard.Type(text));

    public EventBuilder ClickChord(IEnumerable<KeyCode> keys)
    {
        KeyCode[] chord = keys.ToArray();
        return Add(() => Keyboard.PressChord(chord));
    }

    public EventBuilder Wait(int milliseconds)
    {
        _steps.Add(() => Task.Delay(milliseconds));
        return this;
    }

    public async Task Invoke()
    {
        foreach (Func<Task> step in _steps)
        {
            await step();
        }
    }

    private EventBuilder Add(Action step)
    {
        _steps.Add(() =>
        {
            step();
            return Task.CompletedTask;
        });
        return this;
    }
}

/// <summary>
/// Off Windows: what would have been typed, in order. Text stands as it is; a chord stands as its
/// keys joined by '+', such as "Shift+Tab".
/// </summary>
public static class StandInKeyboard
{
    private static readonly List<string> _typed = new();

    public static IReadOnlyList<string> Typed
    {
        get
        {
            lock (_typed)
            {
                return _typed.ToList();
            }
        }
    }

    public static void Clear()
    {
        lock (_typed)
        {
            _typed.Clear();
        }
    }

    internal static void Record(string entry)
    {
        lock (_typed)
        {
            _typed.Add(entry);
        }
    }
}

internal static class Keyboard
{
    private const uint InputKeyboard = 1;
    private const uint KeyUp = 0x0002;
    private const uint Unicode = 0x0004;

    [StructLayout(LayoutKind.Sequential)]
    private struct KeyboardInput
    {
        public ushort VirtualKey;
        public ushort ScanCode;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    /// <summary>
    /// Sized like the native INPUT, whose union is as large as its mouse member.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Input
    {
        public uint Type;
        public KeyboardInput Keyboard;
        private readonly long _padding;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, Input[] inputs, int size);

    /// <summary>
    /// Each character goes as a Unicode key press and release.
    /// </summary>
    public static void Type(string text)
    {
        if (!OperatingSystem.IsWindows())
        {
            StandInKeyboard.Record(text);
            return;
        }

        Send(text.SelectMany(c => new[] { Key(0, c, Unicode), Key(0, c, Unicode | KeyUp) }));
    }

    /// <summary>
    /// Presses the keys in order and releases them in reverse.
    /// </summary>
    public static void PressChord(KeyCode[] chord)
    {
        if (!OperatingSystem.IsWindows())
        {
            StandInKeyboard.Record(string.Join("+", chord));
            return;
        }

        Send(chord.Select(key => Key((ushort)key, 0, 0)).Concat(chord.Reverse().Select(key => Key((ushort)key, 0, KeyUp))));
    }

    private static Input Key(ushort virtualKey, ushort scanCode, uint flags) => new()
    {
        Type = InputKeyboard,
        Keyboard = new KeyboardInput { VirtualKey = virtualKey, ScanCode = scanCode, Flags = flags },
    };

    private static void Send(IEnumerable<Input> inputs)
    {
        Input[] array = inputs.ToArray();
        if (array.Length > 0 && SendInput((uint)array.Length, array, Marshal.SizeOf<Input>()) != array.Length)
        {
            throw new InvalidOperationException($"SendInput failed with error {Marshal.GetLastWin32Error()}");
        }
    }
}
