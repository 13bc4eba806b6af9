using System.Collections.Generic;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>Outcome of evaluating one installed plugin; <see cref="Candidate"/> is set only for UpdateAvailable.</summary>
    public sealed class PluginCheckEntry
    {
        public PluginCheckEntry(LormetraProduct product, PluginEvaluationStatus status, UpdateCheckFailure failure, PluginUpdateCandidate candidate)
        {
            Status = status;
            Candidate = candidate;
        }

        public PluginEvaluationStatus Status { get; }
        public PluginUpdateCandidate Candidate { get; }
    }

    /// <summary>Result of one batch evaluation: an entry per installed plugin and the candidates among them.</summary>
    public sealed class BatchUpdateReport
    {
        public BatchUpdateReport(bool isDisabled, IReadOnlyList<PluginUpdateCandidate> candidates, IReadOnlyList<PluginCheckEntry> entries)
        {
            Candidates = candidates;
            Entries = entries;
        }

        public IReadOnlyList<PluginUpdateCandidate> Candidates { get; }
        public IReadOnlyList<PluginCheckEntry> Entries { get; }
    }
}
