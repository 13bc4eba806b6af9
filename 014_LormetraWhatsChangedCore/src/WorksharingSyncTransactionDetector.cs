namespace Lormetra.WhatsChanged.Core;

/// <summary>Classifies Revit Worksharing sync transactions so baseline-only rows can be suppressed.</summary>
public static class WorksharingSyncTransactionDetector
{
    /// <summary>
    /// Matching is by substring, so a broad token such as "центральн" matches any transaction name
    /// that contains it.
    /// </summary>
    private static readonly string[] SyncTransactionTokens =
    [
        "synchronize",
        "sync with central",
        "reload latest",
        "reload from",
        "синхрон",
        "обновить центральн",
        "получить измен",
        "центральн"
    ];

    /// <summary>True when the transaction name matches a known Worksharing sync token (case-insensitive).</summary>
    public static bool IsSyncTransaction(string? transactionName)
    {
        if (string.IsNullOrWhiteSpace(transactionName))
            return false;

        foreach (var token in SyncTransactionTokens)
        {
            if (transactionName.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
        }

        return false;
    }

    /// <summary>True when the list is non-empty and every transaction name in it is a sync transaction.</summary>
    public static bool AreAllSyncTransactions(IEnumerable<string?> transactionNames)
    {
        // Avoids enumerating a lazy sequence twice; an empty list counts as not all sync.
        var names = transactionNames as IList<string?> ?? transactionNames.ToList();
        if (names.Count == 0)
            return false;

        return names.All(IsSyncTransaction);
    }
}
