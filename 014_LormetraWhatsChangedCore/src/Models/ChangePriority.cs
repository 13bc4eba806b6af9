/*
 * Change classification enums: one primary kind per element, a LinkReplaced aggregate kind, and
 * tags naming which aspects of a modified element changed.
 */
namespace Lormetra.WhatsChanged.Core.Models
{
    public enum PrimaryChangeType
    {
        Added,
        Deleted,
        Modified,
    }

    public enum AggregatedChangeType
    {
        LinkReplaced,
    }

    public enum ChangeTag
    {
        Geometry,
        Location,
        Parameters,
        Dimensions,
        Type,
        Level,
        Phase,
    }
}
