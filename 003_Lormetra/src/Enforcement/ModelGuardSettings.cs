using AccessPolicy;
using App.Updates;
using Localization;

namespace Enforcement
{
    /// <summary>
    /// The approved family paths policy among the watchers; its title is a fixed policy id, and
    /// Attach leaves the guard unchanged (the path guard enforces it).
    /// </summary>
    public sealed class ModelGuardSettings : PluginBase
    {
        public string GetTitle()
        {
            return StringTable.Text110();
        }

        public string GetDisplayName()
        {
            return PolicyContext.Translate(this.GetTitle());
        }

        public string GetDescription()
        {
            return PolicyContext.TranslateDirect(this.GetTitle());
        }

        public void Attach(DocumentGuardBase guard)
        {
        }
    }
}
