/*
 * Filter key constants, one per change kind plus All, and each value equals its own member name.
 */
namespace Lormetra.WhatsChanged.Core.Localization
{
    public static class ChangeFilterKeys
    {
        public const string All = "All";
        public const string Added = "Added";
        public const string Deleted = "Deleted";
        public const string Modified = "Modified";
        public const string LinkReplaced = "LinkReplaced";
    }
}
