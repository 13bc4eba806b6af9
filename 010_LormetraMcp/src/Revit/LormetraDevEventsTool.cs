using System.Globalization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// lormetra_dev_events: reads the journal of Revit events that <see cref="RevitEventLog"/> and
/// <see cref="ExceptionWatch"/> fill. 'fill' first adds that many 'test' records, so a test can
/// overrun the ring on purpose.
/// </summary>
internal sealed class LormetraDevEventsTool : McpTool<EventArguments>
{
    public const string Name = "lormetra_dev_events";

    private readonly EventRing _ring;

    public LormetraDevEventsTool(EventRing ring)
        : base(new ToolDefinition(
            name: Name,
            title: "Revit events seen by the server",
            description: "Development only. Lists the Revit events this server has seen (dialogs, failures, documents opened, saved and closed, exceptions), oldest first, with a number each. 'since' (a number from 'lastNumber' or a time) reads only what came later, 'kinds' limits the kinds, 'clear' empties the journal after reading, 'fill' adds that many test records first.",
            inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                + "\"since\":{\"type\":[\"integer\",\"string\"],\"description\":\"A record number or a time; only later events are returned.\"},"
                + "\"kinds\":{\"type\":\"array\",\"items\":{\"type\":\"string\",\"enum\":[" + string.Join(",", EventKinds.All.Select(k => "\"" + k + "\"")) + "]}},"
                + "\"clear\":{\"type\":\"boolean\",\"description\":\"Empty the journal after reading.\"},"
                + "\"fill\":{\"type\":\"integer\",\"minimum\":0,\"maximum\":" + EventArguments.MaxFill.ToString(CultureInfo.InvariantCulture) + ",\"description\":\"Add this many test records before reading.\"}}}",
            annotations: new ToolAnnotations(readOnlyHint: false, destructiveHint: false, idempotentHint: false),
            outputSchema: null,
            developmentOnly: true))
    {
        _ring = ring;
    }

    protected override void Validate(EventArguments arguments) => arguments.Parse();

    protected override ToolCallResult Execute(EventArguments arguments, McpToolContext context)
    {
        EventPlan plan = arguments.Parse();
        for (int i = 1; i <= plan.Fill; i++)
        {
            _ring.Add(EventKinds.Test, "fill " + i.ToString(CultureInfo.InvariantCulture));
        }

        EventPage page = _ring.Read(plan.Query);
        return ToolCallResult.Structured(EventsResult.Text(page), new EventsResult(page));
    }
}
