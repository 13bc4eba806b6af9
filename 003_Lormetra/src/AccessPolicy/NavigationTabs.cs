/*
 * Fixed tab names used as identifiers for the navigation tabs.
 */
namespace AccessPolicy;

/// <summary>
/// Names of the navigation tabs.
/// </summary>
public static class NavigationTabs
{
    public const string Overview = "Overview";
    public const string Rules = "Rules";
    public const string Policies = "Policies";
    public const string Administrators = "Administrators";
    public const string Terminal = "Terminal";
    public const string Log = "Log";
    public const string Connection = "Connection";
    /// <summary>
    /// This value differs from its constant name and contains spaces.
    /// </summary>
    public const string HowToUse = "How to use";
}
