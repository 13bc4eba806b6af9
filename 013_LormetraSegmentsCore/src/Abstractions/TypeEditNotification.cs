/*
 * Defines a three-way choice for edits to a shared length or color, and four kinds of type-edit
 * notification.
 */
namespace Lormetra.Segments.Core.Abstractions
{
    public enum SharedLengthOrColorEditChoice
    {
        Cancel,
        ChangeEntireType,
        EnableUniqueAndApplyToInstance
    }

    public enum TypeEditNotificationKind
    {
        AllInstances,
        SingleInstance,
        LengthGroup,
        DefaultOnly
    }
}
