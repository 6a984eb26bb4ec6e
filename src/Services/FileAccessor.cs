/*
 * Reads and writes whole files as UTF-8 text in an isolated storage store. Read opens an existing
 * file, so it fails when the file is absent, which callers can avoid by checking FileExists first;
 * Save opens with Create, which replaces any existing content.
 */
using System;
using System.IO.IsolatedStorage;
using System.Text;

namespace CalleZo.Services;

public class FileAccessor : IFileAccessor
{
    private readonly IsolatedStorageFile _store;

    public FileAccessor(IsolatedStorageFile store)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
    }

    public bool FileExists(string fileName) => _store.FileExists(fileName);

    public string Read(string fileName)
    {
        using IsolatedStorageFileStream stream = new(fileName, System.IO.FileMode.Open, _store);
        // The buffer is sized to the whole stream so the file is decoded as one string.
        byte[] result = new byte[stream.Length];
        stream.Read(result);
        return Encoding.UTF8.GetString(result);
    }

    public void Save(string fileName, string value)
    {
        using IsolatedStorageFileStream stream = new(fileName, System.IO.FileMode.Create, _store);
        stream.Write(Encoding.UTF8.GetBytes(value));
        stream.Flush();
    }
}
