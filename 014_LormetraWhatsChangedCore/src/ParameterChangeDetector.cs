namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Names the parameters whose values differ between a baseline and a capture.
/// </summary>
public static class ParameterChangeDetector
{
    /// <summary>
    /// A key counts as changed when its display values differ after canonicalization (a key on one
    /// side only counts too), unless both sides hold equal raw values, which means only the display
    /// format moved. Keys come in first-seen order, old side first.
    /// </summary>
    public static IEnumerable<string> ChangedKeys(
        IReadOnlyDictionary<string, string> oldParameters,
        IReadOnlyDictionary<string, string> oldRawParameters,
        IReadOnlyDictionary<string, string> newParameters,
        IReadOnlyDictionary<string, string> newRawParameters)
    {
        foreach (var key in oldParameters.Keys.Concat(newParameters.Keys).Distinct(StringComparer.Ordinal))
        {
            oldParameters.TryGetValue(key, out var oldValue);
            newParameters.TryGetValue(key, out var newValue);
            if (ParameterCanonicalizer.AreSemanticallyEqual(oldValue ?? string.Empty, newValue ?? string.Empty))
                continue;

            if (oldRawParameters.TryGetValue(key, out var oldRaw)
                && newRawParameters.TryGetValue(key, out var newRaw)
                && ParameterCanonicalizer.AreSemanticallyEqual(oldRaw, newRaw))
                continue;

            yield return key;
        }
    }
}
