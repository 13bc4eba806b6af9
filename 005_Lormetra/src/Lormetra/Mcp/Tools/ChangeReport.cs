using System.Collections.Generic;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// What Revit itself thought about a mutation, as opposed to what the tool did: the warnings and errors Revit raised
    /// during a run, plus a note for workshared models, given to the caller as structured data.
    /// </summary>
    public sealed class ChangeReport
    {
        public const int MaxMessages = 20;

        /// <summary>Note for a dry run on a workshared model.</summary>
        public const string WorksharingDryRunNote =
            "Workshared model: Revit checks out the inspected elements during a dry run, and they stay checked out " +
            "until the user synchronizes.";

        private readonly List<string> _warnings = new();
        private readonly List<string> _errors = new();
        /// <summary>
        /// Drop counts keep HasErrors and IsEmpty true to what Revit raised even after the lists
        /// are full.
        /// </summary>
        private int _warningsDropped;
        private int _errorsDropped;

        /// <summary>Warning texts Revit raised during the run, in order, de-duplicated, capped at <see cref="MaxMessages"/>.</summary>
        public IReadOnlyList<string> RevitWarnings => _warnings;

        /// <summary>Error texts Revit raised during the run, in order, de-duplicated, capped at <see cref="MaxMessages"/>.</summary>
        public IReadOnlyList<string> RevitErrors => _errors;

        /// <summary>Note on worksharing for the caller, or <c>null</c> when none is needed.</summary>
        public string WorksharingNote { get; internal set; }

        /// <summary>True when Revit raised at least one error.</summary>
        public bool HasErrors => _errors.Count > 0 || _errorsDropped > 0;

        /// <summary>True when Revit said nothing and no note was needed, which is the common case.</summary>
        public bool IsEmpty =>
            WorksharingNote == null && _warnings.Count == 0 && _errors.Count == 0 && _warningsDropped == 0 && _errorsDropped == 0;

        /// <summary>Files one warning, in order of arrival, and keeps a count of anything past the cap.</summary>
        internal void AddWarning(string text) => Add(_warnings, ref _warningsDropped, text);

        /// <summary>Files one error, in order of arrival, and keeps a count of anything past the cap.</summary>
        internal void AddError(string text) => Add(_errors, ref _errorsDropped, text);

        /// <summary>Everything filed so far as one human-readable line per message, worksharing note leading, then warnings, then errors.</summary>
        public IReadOnlyList<string> ToMessages()
        {
            var messages = new List<string>();
            if (WorksharingNote != null) messages.Add(WorksharingNote);
            messages.AddRange(_warnings.Select(w => $"Revit warning: {w}"));
            if (_warningsDropped > 0) messages.Add($"Revit raised {_warningsDropped} more warning(s).");
            messages.AddRange(_errors.Select(e => $"Revit error: {e}"));
            if (_errorsDropped > 0) messages.Add($"Revit raised {_errorsDropped} more error(s).");
            return messages;
        }

        private static void Add(List<string> target, ref int dropped, string text)
        {
            var trimmed = text?.Trim();
            // Duplicates are dropped before the cap check, so repeats never count as dropped;
            // comparison is ordinal on the trimmed text.
            if (string.IsNullOrEmpty(trimmed) || target.Contains(trimmed, System.StringComparer.Ordinal)) return;

            // After 20 distinct messages, each further distinct one only raises the count reported
            // by ToMessages.
            if (target.Count >= MaxMessages) dropped++;
            else target.Add(trimmed);
        }
    }
}
