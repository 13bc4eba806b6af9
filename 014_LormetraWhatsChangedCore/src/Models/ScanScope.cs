/*
 * Scan extent: the full set of documents, or linked documents only.
 */
namespace Lormetra.WhatsChanged.Core.Models
{
    public enum ScanScope
    {
        Full,
        LinksOnly,
    }
}
