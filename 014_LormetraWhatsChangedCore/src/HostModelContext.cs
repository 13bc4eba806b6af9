/*
 * Holds the current model's title, path and project GUID, which only Update replaces, all three
 * together.
 */
using System;

namespace Lormetra.WhatsChanged.Core;

public sealed class HostModelContext
{
    public string Title { get; private set; } = string.Empty;
    public string Path { get; private set; } = string.Empty;
    public Guid? ProjectGuid { get; private set; }

    public void Update(string title, string path, Guid? projectGuid)
    {
        Title = title;
        Path = path;
        ProjectGuid = projectGuid;
    }
}
