/*
 * Declares loading and saving a UserSettings object as a pair.
 */
using Lormetra.Segments.Core.Models;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface IUserSettingsStore
    {
        UserSettings Load();
        void Save(UserSettings settings);
    }
}
