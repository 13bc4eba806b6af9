namespace AccessPolicy;

/// <summary>
/// Component whose state can be refreshed or reloaded.
/// </summary>
public interface IRefreshable
{
    /// <summary>
    /// Refreshes the component.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Reloads the component.
    /// </summary>
    void Reload();
}
