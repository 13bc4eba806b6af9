/*
 * Model storage kind: standalone, a workshared local copy, or cloud.
 */
namespace Lormetra.WhatsChanged.Core.Models
{
    public enum WorksharingModelKind
    {
        Standalone,
        WorksharedLocal,
        Cloud,
    }
}
