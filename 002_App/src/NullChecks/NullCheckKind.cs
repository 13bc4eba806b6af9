namespace NullChecks;

/// <summary>
///     The kinds of checks that can be made against a value
/// </summary>
public enum NullCheckKind {
    /// <summary>
    /// Each kind has an explicit number, so reordering members keeps values.
    /// </summary>
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    IS_NOT_NULL = 3
}
