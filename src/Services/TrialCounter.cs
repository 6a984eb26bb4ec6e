/*
 * Counts trial uses in a file through IFileAccessor, caches the value it reads, and allows ten
 * tries.
 */
using System;

namespace CalleZo.Services;

public class TrialCounter : ITrialCounter
{
    private readonly IFileAccessor _fileAccessor;

    private const string _fileName = "{CCBE5D49-DDC9-4C69-98FD-60F153E25847}";

    private int? count;

    public TrialCounter(IFileAccessor fileAccessor)
    {
        _fileAccessor = fileAccessor ?? throw new ArgumentNullException(nameof(fileAccessor));
    }

    public void IncrementTries()
    {
        SaveTries(GetTries() + 1);
        // Clearing the cache makes the next check read the saved value again.
        count = null;
    }

    public bool AnyTriesLeft()
    {
        return GetTries() < 10;
    }

    private int GetTries()
    {
        if (count is null)
        {
            count = ReadTries();
        }
        return (int)count;
    }

    private int ReadTries()
    {
        // A missing file is created with zero, so a first run starts with all ten tries left.
        if (!_fileAccessor.FileExists(_fileName)) {
            _fileAccessor.Save(_fileName, "0");
        }

        try
        {
            return int.Parse(_fileAccessor.Read(_fileName));
        }
        catch
        {
            // Content that cannot be parsed counts as the limit, so AnyTriesLeft returns false.
            return 10;
        }
    }

    private void SaveTries(int value)
    {
        _fileAccessor.Save(_fileName, value.ToString());
    }
}
