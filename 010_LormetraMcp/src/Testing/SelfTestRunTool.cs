using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Testing;

/// <summary>
/// <c>{plugin}_dev_run_tests</c>: runs the plugin's self-test scenarios against a copy of the
/// model. Marked as a development tool. Agents see the name and the description.
/// </summary>
internal sealed class SelfTestRunTool : McpTool<SelfTestRunArguments>
{
    private readonly SelfTestRunner _runner;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelfTestRunTool"/> class.
    /// </summary>
    /// <param name="pluginId">The plugin channel prefix, for example lormetra.</param>
    /// <param name="runner">The registered scenarios.</param>
    public SelfTestRunTool(string pluginId, SelfTestRunner runner)
        : base(
            new ToolDefinition(
                name: pluginId + "_dev_run_tests",
                title: "Run self-tests",
                description: "Development only. Runs the plugin's self-test scenarios inside Revit on a copy of a test model and returns a report: passed or failed and why, with the steps of each scenario. Every scenario is rolled back, the model stays as it was. Scenarios: " + string.Join(", ", runner.Names) + ".",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"},\"filter\":{\"type\":\"string\",\"description\":\"Run only scenarios whose name contains this text. Defaults to all.\"}}}",
                annotations: new ToolAnnotations(readOnlyHint: false, destructiveHint: false, openWorldHint: true),
                outputSchema: null,
                developmentOnly: true))
    {
        _runner = runner;
    }

    /// <summary>
    /// Fails fast, before anything reaches a worker, when the filter matches no scenario.
    /// </summary>
    protected override void Validate(SelfTestRunArguments arguments)
    {
        // This check runs before any work reaches Revit. A null or empty filter matches whenever
        // at least one scenario is registered, so with zero scenarios even an unfiltered call is
        // refused here.
        if (!_runner.Matches(arguments.Filter))
        {
            throw new McpInvalidParamsException($"No scenario name contains '{arguments.Filter}'. Scenarios: {string.Join(", ", _runner.Names)}.");
        }
    }

    /// <summary>
    /// Refuses to run when the isolation says the model cannot be used, and otherwise runs the
    /// selected scenarios and returns the report.
    /// </summary>
    protected override ToolCallResult Execute(SelfTestRunArguments arguments, McpToolContext context)
    {
        // The refusal is returned as a tool error result, not thrown, so the agent reads the
        // reason as an ordinary answer.
        string? refusal = _runner.Isolation.CannotRun(context, arguments.Document);
        if (refusal is not null)
        {
            return ToolCallResult.Error(refusal);
        }

        // The document is passed on as it arrived. CannotRun is the step that decides, before this
        // line, whether that document can be used.
        SelfTestReport report = _runner.Run(context, arguments.Document!, arguments.Filter);
        // The summary is the text form of the answer, and the report object is the structured form
        // the agent can parse.
        return ToolCallResult.Structured(report.Summary(), report);
    }
}

/// <summary>Arguments of the test runner tool.</summary>
internal sealed class SelfTestRunArguments : McpDocumentArguments
{
    /// <summary>Gets or sets the scenario name filter; null or empty runs every scenario.</summary>
    [JsonPropertyName("filter")]
    public string? Filter { get; set; }
}
