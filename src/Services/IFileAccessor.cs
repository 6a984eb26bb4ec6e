/*
 * Checks, reads and saves files by name, with contents as strings.
 */
namespace CalleZo.Services;

public interface IFileAccessor
{
    bool FileExists(string fileName);

    string Read(string fileName);

    void Save(string fileName, string value);
}
