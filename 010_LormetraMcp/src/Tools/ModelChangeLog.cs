using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>One Revit transaction as seen by the fingerprint.</summary>
internal sealed class TransactionEvent
{
    public TransactionEvent(TransactionOutcome outcome, IReadOnlyList<string> names)
    {
        Kind = outcome;
        Names = names;
    }

    /// <summary>
    /// The enum stays out of the JSON; Outcome carries its string form.
    /// </summary>
    [JsonIgnore]
    public TransactionOutcome Kind { get; }

    /// <summary>The transaction names; a rolled-back group lists the transactions it took with it.</summary>
    [JsonPropertyName("names")]
    public IReadOnlyList<string> Names { get; }

    /// <summary>How the transaction ended: committed, rolledBack, groupRolledBack, undone or redone.</summary>
    [JsonPropertyName("outcome")]
    public string Outcome =>
        Kind switch
        {
            TransactionOutcome.Committed => "committed",
            TransactionOutcome.RolledBack => "rolledBack",
            TransactionOutcome.GroupRolledBack => "groupRolledBack",
            TransactionOutcome.Undone => "undone",
            _ => "redone",
        };
}

/// <summary>What a collection of data left behind in, and around, the document.</summary>
internal sealed class ModelWatchResult
{
    /// <summary>Upper bound of the changed element ids that are returned; the full count is in <see cref="ChangedElements" />.</summary>
    public const int MaxListedIds = 20;

    /// <summary>Upper bound of the transactions that are returned; the full count is in <see cref="TransactionCount" />.</summary>
    public const int MaxListedTransactions = 50;

    private readonly IReadOnlyList<long> _changed;

    internal ModelWatchResult(
        IReadOnlyList<long> changedElementIds,
        bool modifiedBefore,
        bool modifiedAfter,
        IReadOnlyList<TransactionEvent> listedEvents,
        int totalEvents,
        int committed,
        int rolledBack,
        int undoneOrRedone)
    {
        _changed = changedElementIds;
        ModifiedBefore = modifiedBefore;
        ModifiedAfter = modifiedAfter;
        // An empty list becomes null so the field is dropped from the JSON.
        Transactions = listedEvents.Count > 0 ? listedEvents : null;
        TransactionCount = totalEvents;
        CommittedTransactions = committed;
        RolledBackTransactions = rolledBack;
        UndoneOrRedone = undoneOrRedone;
    }

    /// <summary>How many elements the collection changed, a transaction committing or rolling back; the up-to-twenty listed in <see cref="ChangedElementIds" /> are a sample.</summary>
    [JsonPropertyName("changedElements")]
    public int ChangedElements => _changed.Count;

    [JsonPropertyName("changedElementIds")]
    public IReadOnlyList<long>? ChangedElementIds => _changed.Count > 0 ? _changed.Take(MaxListedIds).ToArray() : null;

    [JsonIgnore]
    public IReadOnlyList<long> AllChangedElementIds => _changed;

    /// <summary>Whether the document already had uncommitted changes when the collection started.</summary>
    [JsonPropertyName("modifiedBefore")]
    public bool ModifiedBefore { get; }

    /// <summary>Whether the document had uncommitted changes after the collection.</summary>
    [JsonPropertyName("modifiedAfter")]
    public bool ModifiedAfter { get; }

    /// <summary>True when the collection turned an unmodified document into one with a pending change: what the fingerprint warns about.</summary>
    [JsonIgnore]
    public bool MarkedModified => !ModifiedBefore && ModifiedAfter;

    /// <summary>The transactions, up to <see cref="MaxListedTransactions" />; the full count is in <see cref="TransactionCount" />.</summary>
    [JsonPropertyName("transactions")]
    public IReadOnlyList<TransactionEvent>? Transactions { get; }

    [JsonPropertyName("transactionCount")]
    public int TransactionCount { get; }

    [JsonPropertyName("committedTransactions")]
    public int CommittedTransactions { get; }

    [JsonPropertyName("rolledBackTransactions")]
    public int RolledBackTransactions { get; }

    /// <summary>
    /// How many transactions an undo or a redo reversed or replayed while the collection was running.
    /// </summary>
    [JsonIgnore]
    public int UndoneOrRedone { get; }
}

/// <summary>Collects the transactions and changed elements seen while data is collected.</summary>
internal sealed class ModelChangeLog
{
    private readonly HashSet<long> _seen = new HashSet<long>();
    private readonly List<long> _changed = new List<long>();
    private readonly List<TransactionEvent> _listed = new List<TransactionEvent>();
    private int _total;
    private int _committed;
    private int _rolledBack;
    private int _undoneOrRedone;

    /// <summary>Counts one transaction, lists it while there is room, and remembers each changed element once.</summary>
    public void Record(TransactionOutcome outcome, IEnumerable<string> names, IEnumerable<long> changedElementIds)
    {
        // The total keeps counting past MaxListedTransactions; only the list is capped. For
        // example, 70 transactions give a total of 70 and list 50.
        _total++;
        switch (outcome)
        {
            case TransactionOutcome.Committed:
                _committed++;
                break;
            case TransactionOutcome.RolledBack:
            case TransactionOutcome.GroupRolledBack:
                _rolledBack++;
                break;
            // Every other outcome, that is undone or redone, lands here; both are counted as one
            // total.
            default:
                _undoneOrRedone++;
                break;
        }

        if (_listed.Count < ModelWatchResult.MaxListedTransactions)
        {
            _listed.Add(new TransactionEvent(outcome, names.ToArray()));
        }

        foreach (long id in changedElementIds)
        {
            // An element changed by several transactions is counted once, in the order it was
            // first seen.
            if (_seen.Add(id))
            {
                _changed.Add(id);
            }
        }
    }

    /// <summary>
    /// Copies the lists so later Record calls do not alter a returned result.
    /// </summary>
    public ModelWatchResult Result(bool modifiedBefore, bool modifiedAfter) =>
        new ModelWatchResult(
            _changed.ToArray(),
            modifiedBefore,
            modifiedAfter,
            _listed.ToArray(),
            _total,
            _committed,
            _rolledBack,
            _undoneOrRedone);
}
