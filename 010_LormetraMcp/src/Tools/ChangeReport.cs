using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// What Revit itself said while an operation ran.
/// </summary>
/// <remarks>
/// Warnings and errors are kept apart, each list without repeats and capped at
/// <see cref="MaxMessages"/>; what goes over the cap is only counted.
/// </remarks>
public sealed class ChangeReport
{
    /// <summary>Messages are there to be read by a model, not to flood the response.</summary>
    public const int MaxMessages = 20;

    /// <summary>
    /// Explains why inspected elements of a workshared model stay checked out after a dry run.
    /// </summary>
    public const string WorksharingDryRunNote =
        "Workshared model: Revit checks out the inspected elements during a dry run, "
        + "and they stay checked out until the user synchronizes.";

    private readonly List<string> _warnings = new();
    private readonly List<string> _errors = new();
    private int _warningsDropped;
    private int _errorsDropped;

    public IReadOnlyList<string> RevitWarnings => _warnings;

    public IReadOnlyList<string> RevitErrors => _errors;

    /// <summary>
    /// Workshared-model explanation (also emitted via <see cref="ToMessages"/> first).
    /// Not a model diagnostic and not a failure.
    /// </summary>
    public string? WorksharingNote { get; internal set; }

    /// <summary>
    /// Errors beyond the cap still count, so a report whose errors were all dropped still reports
    /// failure.
    /// </summary>
    public bool HasErrors => _errors.Count > 0 || _errorsDropped > 0;

    public bool IsEmpty =>
        WorksharingNote == null && _warnings.Count == 0 && _errors.Count == 0
            && _warningsDropped == 0 && _errorsDropped == 0;

    internal void AddWarning(string text) => Add(_warnings, ref _warningsDropped, text);

    internal void AddError(string text) => Add(_errors, ref _errorsDropped, text);

    public IReadOnlyList<string> ToMessages()
    {
        var messages = new List<string>();
        if (WorksharingNote != null)
        {
            messages.Add(WorksharingNote);
        }
        // The worksharing note comes first, then warnings, then errors, each followed by its
        // overflow count.
        messages.AddRange(_warnings.Select(w => "Revit warning: " + w));
        if (_warningsDropped > 0)
        {
            messages.Add($"Revit raised {_warningsDropped} more warning(s).");
        }
        messages.AddRange(_errors.Select(e => "Revit error: " + e));
        if (_errorsDropped > 0)
        {
            messages.Add($"Revit raised {_errorsDropped} more error(s).");
        }
        return messages;
    }

    private static void Add(List<string> target, ref int dropped, string? text)
    {
        var line = text?.Trim();
        // Repeats and blank text are ignored before the cap is checked, so they never add to the
        // dropped count.
        if (string.IsNullOrEmpty(line) || target.Contains(line, StringComparer.Ordinal))
        {
            return;
        }
        // The first 20 distinct messages are kept; later distinct ones are only counted.
        if (target.Count >= MaxMessages)
        {
            dropped++;
            return;
        }
        target.Add(line);
    }
}
