/*
 * Contract for writing a ChangeReport to a caller-supplied stream, with the localized string set
 * passed in.
 */
using System.IO;
using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    public interface IChangeReportExporter
    {
        void Export(ChangeReport report, Stream output, IPluginStrings strings);
    }
}
