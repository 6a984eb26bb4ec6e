/*
 * Turns a Bluetooth notification buffer into text lines. The buffer is decoded as UTF-8; any
 * buffer containing the disconnection message from settings is dropped; one trailing CRLF, then a
 * CR, then an LF are stripped, and the rest is split on CRLF. Example: "A\r\nB\r\n" becomes
 * "A\r\nB" and then the lines "A" and "B". Blank data gives an empty result.
 */
using System;
using System.Collections.Generic;
using Windows.Storage.Streams;

namespace CalleZo.Services;

public class MessageParser
{
    private readonly string _disconnectionMessage;

    public MessageParser()
    {
        // The disconnection message is read from settings once, when the parser is created.
        _disconnectionMessage = (string)Properties.Settings.Default["DisconnectionMessage"];
    }

    public IEnumerable<string> ParseMessage(IBuffer message)
    {
        string? data = GetDataFromBuffer(message);

        if (data is null)
        {
            return Array.Empty<string>();
        }

        // Ignore disconnection handshake
        if (data.Contains(_disconnectionMessage))
        {
            return Array.Empty<string>();
        }

        // Use CRLF as message delimiter
        if (data.EndsWith("\r\n"))
        {
            data = data[..^"\r\n".Length];
        }

        if (data.EndsWith("\r"))
        {
            data = data[..^"\r".Length];
        }

        if (data.EndsWith("\n"))
        {
            data = data[..^"\n".Length];
        }

        if (string.IsNullOrWhiteSpace(data))
        {
            return Array.Empty<string>();
        }
        
        string[] splitData = data.Split("\r\n");
        return splitData;
    }

    private static string? GetDataFromBuffer(IBuffer dataBuffer)
    {
        using DataReader dataReader = DataReader.FromBuffer(dataBuffer);
        dataReader.UnicodeEncoding = UnicodeEncoding.Utf8;
        // Reads the whole buffer as one string.
        return dataReader.ReadString(dataBuffer.Length);
    }
}
