namespace AccessPolicy;

/// <summary>
/// Effect applied when a policy is triggered.
/// </summary>
public enum PolicyMode
{
    /// <summary>
    /// The policy has no effect.
    /// </summary>
    Disabled = 0,

    /// <summary>
    /// The user must confirm or justify the action.
    /// </summary>
    Justify = 1,

    /// <summary>
    /// The action is blocked.
    /// </summary>
    StrictBlock = 2,
}
