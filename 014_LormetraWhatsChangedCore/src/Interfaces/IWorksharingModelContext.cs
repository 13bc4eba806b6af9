/*
 * Read-only view of the current model's worksharing details and workset visibility.
 */
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    public interface IWorksharingModelContext
    {
        WorksharingModelInfo Current { get; }
        WorksetVisibilityInfo WorksetVisibility { get; }
    }
}
