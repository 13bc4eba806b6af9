using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Autodesk.Revit.DB;
using HiddenReasons;
using RevitStandIn;
using Serilog;

// ExternalEvent.Create binds to the host session made last, so sessions are not made in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

/// <summary>A client on the add-in's pipe: one JSON message per line each way.</summary>
internal sealed class PipeClient : IDisposable
{
    private readonly NamedPipeClientStream _pipe;
    private readonly StreamReader _reader;
    private readonly StreamWriter _writer;
    private int _nextId;

    public PipeClient(string pipeName)
    {
        _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        _pipe.Connect(5000);
        _reader = new StreamReader(_pipe, new UTF8Encoding(false));
        _writer = new StreamWriter(_pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        Call("lormetra/hello", new { protocolVersions = new[] { 1 }, client = new { name = "tests", version = "1" } });
    }

    public JsonElement Call(string method, object parameters)
    {
        int id = ++_nextId;
        _writer.WriteLine(JsonSerializer.Serialize(new { jsonrpc = "2.0", id, method, @params = parameters }));
        var line = _reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
        return JsonDocument.Parse(line!).RootElement;
    }

    /// <summary>tools/call: the tool result (content, isError, structuredContent).</summary>
    public JsonElement CallTool(string name, object arguments) =>
        Call("tools/call", new { name, arguments }).GetProperty("result");

    public void Dispose() => _pipe.Dispose();
}
