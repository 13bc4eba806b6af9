using AccessPolicy;
using App.Updates;
using Localization;

namespace Enforcement
{
    /// <summary>
    /// Plugin settings whose value is a fixed localized string; ApplySetting leaves the guard
    /// unchanged.
    /// </summary>
    public sealed class ModelGuardSettings : PluginBase
    {
        public string ReadSettingValue()
        {
            return StringTable.Text110();
        }

        public string ReadNormalizedSetting()
        {
            return PolicyContext.Translate(this.ReadSettingValue());
        }

        public string ReadDisplaySetting()
        {
            return PolicyContext.TranslateDirect(this.ReadSettingValue());
        }

        public void Attach(DocumentGuardBase guard)
        {
        }
    }
}
