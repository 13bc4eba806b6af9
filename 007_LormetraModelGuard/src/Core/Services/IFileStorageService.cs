/*
 * Declares file and directory operations: existence checks, directory creation, reads, plain and
 * atomic whole-file writes, create-if-absent returning a bool, deletion, and file listing filtered
 * by a search pattern.
 */
using System.Collections.Generic;

namespace Lormetra.ModelGuard.Core.Services;

public interface IFileStorageService
{
    bool FileExists(string path);

    bool DirectoryExists(string path);

    void EnsureDirectory(string path);

    string ReadAllText(string path);

    void WriteAllTextAtomic(string path, string content);

    void WriteAllText(string path, string content);

    bool TryCreateNew(string path, string content);

    void DeleteFile(string path);

    IReadOnlyList<string> GetFiles(string directoryPath, string searchPattern);
}
