/*
 * Builds output file paths for saved models: a default folder under the user's documents, a check
 * that a folder is a drive-rooted absolute path, and a file name made from the cleaned model name
 * plus a timestamp. CreateUniqueFilePath validates the folder first. It then asks the caller's
 * existence check about numbered names until one is reported free.
 */
using System;
using System.Globalization;
using System.Linq;
using Resources;

namespace Contracts
{
public static class ModelFileNaming
{
    public static string GetDefaultFolder()
    {
        // SpecialFolder.Personal resolves to the user's documents folder.
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        return System.IO.Path.Combine(documents, StringTable.CachedText000(),
            StringTable.DefaultSubfolder(), StringTable.DefaultOutputFolder());
    }

    public static bool IsValidFolderPath(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory)) return false;
        var d = directory.Trim();
        // The excluded prefixes are compared ordinally, so case matters, and they are rejected
        // before the shape check runs.
        if (d.StartsWith(StringTable.ExcludedPathPrefix(), StringComparison.Ordinal)
            || d.StartsWith(StringTable.ExcludedPathPrefixAlt(), StringComparison.Ordinal)) return false;
        // Only drive-rooted paths pass: "C:\out" and "d:/x" are accepted, while "out\x",
        // "\\server\share" and "C:" are rejected, as is any path holding an invalid path
        // character.
        return d.Length >= 3 && char.IsLetter(d[0]) && d[1] == ':' && (d[2] == '\\' || d[2] == '/')
               && d.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0;
    }

    public static string CreateUniqueFilePath(
        string outputDirectory,
        string modelName,
        DateTime nowUtc,
        Func<string, bool> fileExists)
    {
        if (!IsValidFolderPath(outputDirectory))
            throw new ArgumentException("Çıkış klasörü geçerli bir dizin yolu olmalı.", nameof(outputDirectory));
        // Existence is decided by the injected delegate, so callers choose what counts as a taken
        // name.
        if (fileExists == null) throw new ArgumentNullException(nameof(fileExists));

        var modelPart = ModelBaseName(modelName);
        var dateTimePart = nowUtc.ToString(StringTable.FileDateFormat(), CultureInfo.InvariantCulture);
        // When the model part is empty, the separator is left out, giving the prefix followed
        // directly by the timestamp.
        var baseName = modelPart.Length == 0
            ? StringTable.FileNamePrefix() + dateTimePart
            : StringTable.FileNamePrefix() + modelPart + StringTable.FileNameSeparator() + dateTimePart;

        var fullPath = System.IO.Path.Combine(outputDirectory.Trim(), baseName + StringTable.OutputFileExtension());
        // The unnumbered name is tried first, and numbering then starts at 2, so successive
        // collisions try baseName with 2, then 3, and so on.
        var counter = 2;
        while (fileExists(fullPath))
        {
            fullPath = System.IO.Path.Combine(outputDirectory.Trim(),
                string.Format(StringTable.NumberedFileNameFormat(), baseName, counter));
            counter++;
        }

        return fullPath;
    }

    private static string ModelBaseName(string modelName)
    {
        // A null, empty or whitespace model name gives an empty part, which selects the
        // prefix-only file name.
        if (string.IsNullOrWhiteSpace(modelName)) return string.Empty;
        var name = modelName.Trim();
        if (name.EndsWith(StringTable.ModelFileExtension(), StringComparison.OrdinalIgnoreCase))
            name = name.Substring(0, name.Length - 4);

        char[] invalid = System.IO.Path.GetInvalidFileNameChars();
        // Each invalid file-name character becomes an underscore, so "a:b" becomes "a_b". The
        // final Trim drops any spaces left exposed once the extension is removed.
        var cleaned = new string(name.Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray());
        return cleaned.Trim();
    }
}
}
