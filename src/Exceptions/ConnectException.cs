using System;

namespace CalleZo.Exceptions;

/// <summary>
/// A connection to the device could not be made or used.
/// </summary>
public class ConnectException : Exception
{
    public ConnectException(string message) : base(message)
    {
    }
}
