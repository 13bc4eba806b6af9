namespace AccessPolicy;

/// <summary>
/// How strings are compared.
/// </summary>
internal enum StringComparisonMode
{
    /// <summary>
    /// Zero is the value of default(StringComparisonMode), so an unset field or a missing setting
    /// comes out as PlatformDefault.
    /// </summary>
    PlatformDefault = 0,
    CaseSensitive = 1,
    CaseInsensitive = 2,
}
