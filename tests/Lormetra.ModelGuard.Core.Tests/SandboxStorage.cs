/*
 * Implements IFileStorageService by passing each path through Map and then to a real
 * FileStorageService. Code under test that builds paths from PathConstants therefore lands under a
 * per-instance temp Root. Paths under InstallRoot go to Root/machine, paths under UserDataRoot go
 * to Root/user, and any other path, such as Share, is used as given. Dispose removes the whole
 * Root.
 */
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Services;

namespace Lormetra.ModelGuard.Tests;

/// <summary>
/// Test helper: the real FileStorageService, with the machine-wide install root and the per-user
/// data root of PathConstants moved into a temp folder, so tests never write outside it.
/// </summary>
internal class SandboxStorage : IFileStorageService, IDisposable
{
    private readonly FileStorageService _files = new();

    public string Root { get; } = Path.Combine(Path.GetTempPath(), "lormetra-modelguard-" + Guid.NewGuid().ToString("N"));

    public string Share => Path.Combine(Root, "share");

    public string Map(string path)
    {
        // The match is ordinal and case-sensitive, and InstallRoot is tried first. The text after
        // the matched prefix is appended as it is, so it keeps its leading separator.
        foreach ((string real, string name) in new[] { (PathConstants.InstallRoot, "machine"), (PathConstants.UserDataRoot, "user") })
        {
            if (path.StartsWith(real, StringComparison.Ordinal))
                return Path.Combine(Root, name) + path[real.Length..];
        }
        return path;
    }

    public bool FileExists(string path) => _files.FileExists(Map(path));
    public bool DirectoryExists(string path) => _files.DirectoryExists(Map(path));
    public void EnsureDirectory(string path) => _files.EnsureDirectory(Map(path));
    public string ReadAllText(string path) => _files.ReadAllText(Map(path));
    public void WriteAllTextAtomic(string path, string content) => _files.WriteAllTextAtomic(Map(path), content);
    public void WriteAllText(string path, string content) => _files.WriteAllText(Map(path), content);
    public bool TryCreateNew(string path, string content) => _files.TryCreateNew(Map(path), content);
    public void DeleteFile(string path) => _files.DeleteFile(Map(path));
    public IReadOnlyList<string> GetFiles(string directoryPath, string searchPattern) => _files.GetFiles(Map(directoryPath), searchPattern);

    public void Dispose()
    {
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
    }
}
