using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>One transaction that closed during a watched span, by name and outcome.</summary>
    internal sealed class TransactionEvent
    {
        public TransactionEvent(TransactionOutcome outcome, IReadOnlyList<string> names)
        {
            // Kind stays out of the JSON; Outcome carries it as a string instead.
            Kind = outcome;
            Names = names;
        }

        [JsonIgnore]
        public TransactionOutcome Kind { get; }

        [JsonPropertyName("names")]
        public IReadOnlyList<string> Names { get; }

        [JsonPropertyName("outcome")]
        public string Outcome => Kind switch
        {
            TransactionOutcome.Committed => "committed",
            TransactionOutcome.RolledBack => "rolledBack",
            TransactionOutcome.GroupRolledBack => "groupRolledBack",
            TransactionOutcome.Undone => "undone",
            _ => "redone",
        };
    }

    /// <summary>What a watched span did to the model: whether it counted as edited, and which transactions closed.</summary>
    internal sealed class ModelWatchResult
    {
        /// <summary>The most element ids listed; <see cref="ChangedElements"/> carries the total.</summary>
        public const int MaxListedIds = 20;

        /// <summary>The most <c>transactions</c> events reported from one watched span, so a click cascade cannot flood the result.</summary>
        public const int MaxListedTransactions = 50;

        private readonly IReadOnlyList<long> _changed;

        internal ModelWatchResult(
            IReadOnlyList<long> changedElementIds, bool modifiedBefore, bool modifiedAfter,
            IReadOnlyList<TransactionEvent> listedEvents, int totalEvents,
            int committed, int rolledBack, int undoneOrRedone)
        {
            _changed = changedElementIds;
            ModifiedBefore = modifiedBefore;
            ModifiedAfter = modifiedAfter;
            // Null rather than an empty list, so the serialized result can leave the field out
            // when nothing closed.
            Transactions = listedEvents.Count > 0 ? listedEvents : null;
            TransactionCount = totalEvents;
            CommittedTransactions = committed;
            RolledBackTransactions = rolledBack;
            UndoneOrRedone = undoneOrRedone;
        }

        [JsonPropertyName("changedElements")]
        public int ChangedElements => _changed.Count;

        [JsonPropertyName("changedElementIds")]
        public IReadOnlyList<long> ChangedElementIds =>
            _changed.Count == 0 ? null : _changed.Take(MaxListedIds).ToArray();

        [JsonIgnore]
        public IReadOnlyList<long> AllChangedElementIds => _changed;

        [JsonPropertyName("modifiedBefore")]
        public bool ModifiedBefore { get; }

        [JsonPropertyName("modifiedAfter")]
        public bool ModifiedAfter { get; }

        /// <summary>The span made the model count as edited, so a later close will ask whether to save it.</summary>
        [JsonIgnore]
        public bool MarkedModified => !ModifiedBefore && ModifiedAfter;

        /// <summary>The transactions that closed, in order, each with its name(s); null when none closed.</summary>
        [JsonPropertyName("transactions")]
        public IReadOnlyList<TransactionEvent> Transactions { get; }

        /// <summary>How many transactions closed in all, committed or not; <see cref="Transactions"/> may name fewer.</summary>
        [JsonPropertyName("transactionCount")]
        public int TransactionCount { get; }

        /// <summary>How many transactions committed.</summary>
        [JsonPropertyName("committedTransactions")]
        public int CommittedTransactions { get; }

        /// <summary>How many transactions or groups were rolled back.</summary>
        [JsonPropertyName("rolledBackTransactions")]
        public int RolledBackTransactions { get; }

        /// <summary>How many transactions were undone or redone.</summary>
        [JsonIgnore]
        public int UndoneOrRedone { get; }
    }

    /// <summary>
    /// Tallies transaction outcomes and the elements they changed, between two points in a watch. Event names
    /// are kept only up to <see cref="ModelWatchResult.MaxListedTransactions"/>; the counts are not.
    /// </summary>
    internal sealed class ModelChangeLog
    {
        private readonly HashSet<long> _seen = new HashSet<long>();
        private readonly List<long> _changed = new List<long>();
        private readonly List<TransactionEvent> _listed = new List<TransactionEvent>();
        /// <summary>
        /// These counters keep counting past the listing limit, so TransactionCount can exceed the
        /// number of listed events.
        /// </summary>
        private int _total, _committed, _rolledBack, _undoneOrRedone;

        public void Record(TransactionOutcome outcome, IEnumerable<string> names, IEnumerable<long> changedElementIds)
        {
            // Every call counts once, whatever its outcome, so the total always equals the sum of
            // the three tallies.
            _total++;
            switch (outcome)
            {
                case TransactionOutcome.Committed: _committed++; break;
                case TransactionOutcome.RolledBack:
                // A rolled-back group counts together with a rolled-back transaction.
                case TransactionOutcome.GroupRolledBack: _rolledBack++; break;
                default: _undoneOrRedone++; break;
            }

            // Events past the first 50 are counted but not named.
            if (_listed.Count < ModelWatchResult.MaxListedTransactions)
                _listed.Add(new TransactionEvent(outcome, names.ToArray()));
            foreach (var id in changedElementIds)
                if (_seen.Add(id)) _changed.Add(id);
        }

        public ModelWatchResult Result(bool modifiedBefore, bool modifiedAfter)
            => new ModelWatchResult(
                _changed.ToArray(), modifiedBefore, modifiedAfter,
                _listed.ToArray(), _total, _committed, _rolledBack, _undoneOrRedone);
    }
}
