namespace Lormetra.WhatsChanged.Core.Models
{
    /// <summary>
    /// Why a scan runs. Single source of truth for scan-request reasons —
    /// controller and runner branch on this, never on reason strings.
    /// </summary>
    public enum ScanTriggerKind
    {
        /// <summary>
        /// The kind decides how the controller and runner treat the scan; add branches for a new
        /// member in both.
        /// </summary>
        InitialOpen,
        LinkAdded,
        LinkReload,
        LinkStabilization,
        Manual,
    }
}
