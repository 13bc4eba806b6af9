namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Transaction-name convention for plugin transactions.
///
/// Every transaction the plugin starts itself begins with the prefix "Lormetra: ". If the
/// transaction list is non-empty and every name starts with this prefix, the event is
/// plugin-originated. An empty transaction list is a user action - and so is any
/// mixed list.
/// </summary>
public static class PluginTransactionDetector
{
    public const string Prefix = "Lormetra: ";

    /// <summary>
    /// True when the list is non-empty and every name starts with the plugin prefix.
    /// </summary>
    public static bool AreAllPluginTransactions(IEnumerable<string> transactionNames)
    {
        // Stays false for an empty sequence, so an empty list counts as a user action and not as
        // vacuously all-plugin.
        bool any = false;
        foreach (string name in transactionNames)
        {
            // A null name ends the scan as a non-plugin list instead of throwing on StartsWith.
            if (name is null || !name.StartsWith(Prefix, StringComparison.Ordinal))
                return false;
            any = true;
        }
        return any;
    }
}
