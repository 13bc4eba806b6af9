using Lormetra.WhatsChanged.Commands;
using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Infrastructure;

using Nice3point.Revit.Extensions.UI;
using Nice3point.Revit.Toolkit.External;

namespace Lormetra.WhatsChanged
{
    /// <summary>
    /// The add-in's start: one button on the Lormetra tab that runs <see cref="WhatsChangedCommand"/>.
    /// </summary>
    public sealed class Application : ExternalApplication
    {
        public override void OnStartup()
        {
            IPluginStrings strings = new LocalizationService(new UserSettingsStore()).Current;
            Application.CreatePanel("WhatsChanged", "Lormetra")
                .AddPushButton<WhatsChangedCommand>(strings.RibbonButtonLabel)
                .SetToolTip(strings.RibbonButtonTooltip);
        }
    }
}
