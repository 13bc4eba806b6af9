namespace AccessPolicy;

/// <summary>
/// Component whose state can be refreshed or reloaded.
/// </summary>
public interface IRefreshable
{
    /// <summary>
    /// Starts the component's watching; Reload undoes it.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Reloads the component.
    /// </summary>
    void Reload();
}
