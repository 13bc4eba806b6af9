using Autodesk.Revit.DB;
using HiddenReasons;
using RevitStandIn;
using Serilog;

namespace Lormetra.WhyHidden.Tests;

/// <summary>
/// The add-in's services joined as Host.Start registers them: the 17 checks in registration order,
/// the analyzer over them, the diagnoser and the fixer. Host.Start itself can't run here: its
/// registration of the WPF window needs PresentationFramework, and UpdatePreferences reads the
/// hidden texts.
/// </summary>
internal static class AddIn
{
    public static readonly ILogger Log = new LoggerConfiguration().CreateLogger();

    public static HiddenReasonCheck[] Checks() =>
    [
        new ViewSpecificReasonProvider(), new DirectHideReason(), new CategoryHiddenReason(), new RevitLinkHiddenReason(),
        new ViewFilterHiddenReason(), new ViewRangeReasonProvider(), new SectionBoxHiddenReason(), new PhaseHiddenReason(),
        new DesignOptionReason(), new WorksetReasonProvider(), new ViewDisciplineHiddenReason(), new CropRegionReason(),
        new AnnotationCropReason(Log), new DetailLevelReason(), new OverrideGraphicsReason(), new TemporaryHideHiddenReason(),
        new ViewTemplateReasonProvider(),
    ];

    public static VisibilityDiagnoser Diagnoser() => new(new HiddenReasonAnalyzer(Checks(), Log));

    /// <summary>Opens a model (JSON text or the sample's file name) from a copy in a temp folder.</summary>
    public static Document Open(HostSession session, string modelOrFile, string folder)
    {
        var path = Path.Combine(folder, "model.json");
        File.WriteAllText(path, modelOrFile.TrimStart().StartsWith('{') ? modelOrFile : File.ReadAllText(Path.Combine(AppContext.BaseDirectory, modelOrFile)));
        return session.OpenModel(path).Document;
    }
}
