/*
 * Holds shared text constants for product identity and support contact, plus two enums naming
 * empty-list states and kinds of detected change.
 */
namespace Lormetra.WhatsChanged.Core
{
    public static class PluginSupport
    {
        public const string ProductName = "Lormetra — WhatsChanged";
        public const string ContactEmail = "support@plugin.example";
    }

    public enum EmptyStateKind
    {
        /// <summary>
        /// None is 0, so a default EmptyStateKind reads as None.
        /// </summary>
        None,
        BaselineReady,
        NoChanges,
        FilterEmpty,
        NotScanned,
        ReviewedClean,
        Scanning
    }

    public enum ChangeDisplayKind
    {
        /// <summary>
        /// Unknown is 0, so an unset ChangeDisplayKind falls back to Unknown.
        /// </summary>
        Unknown,
        Added,
        Deleted,
        LinkReplaced,
        Location,
        Dimensions,
        Parameters,
        Geometry,
        Type,
        Level,
        Phase,
        Modified
    }
}
