namespace Lormetra.Mcp.Testing;

using System;
using System.Text.Json.Serialization;
using System.Threading;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

/// <summary>
/// The arguments of <c>lormetra_dev_block</c>, a development tool that touches no model.
/// </summary>
internal sealed class DevBlockArguments
{
    /// <summary>
    /// How long to hold the main thread.
    /// </summary>
    [JsonPropertyName("seconds")]
    [JsonRequired]
    public int Seconds { get; set; }
}

/// <summary>
/// A development tool that holds the thread calling Execute for a set time and leaves the model
/// alone.
/// </summary>
internal sealed class LormetraDevBlockTool : McpTool<DevBlockArguments>
{
    /// <summary>
    /// The longest a block may sit there, so a mistyped second never wedges a session.
    /// </summary>
    public const int MaxSeconds = 60;

    private readonly Action<TimeSpan> _sleep;

    /// <summary>
    /// By default the thread truly sleeps. Tests can pass in their own wait through the internal
    /// constructor.
    /// </summary>
    public LormetraDevBlockTool() : this(Thread.Sleep)
    {
    }

    /// <summary>
    /// Takes the wait to use.
    /// </summary>
    internal LormetraDevBlockTool(System.Action<System.TimeSpan> sleep) : base(
            new ToolDefinition(
                "lormetra_dev_block",
                "Hold Revit busy",
                "Development only. Holds the Revit main thread for the given number of seconds, so a parallel tool call can check the 'Revit is busy' answer. Does not change the model.",
                "{\"type\":\"object\",\"properties\":{\"seconds\":{\"type\":\"integer\",\"minimum\":1,\"maximum\":60,\"description\":\"How long to hold the main thread, 1 to 60 seconds.\"}},\"required\":[\"seconds\"]}",
                new ToolAnnotations(true, false, true),
                null,
                true))
    {
        _sleep = sleep;
    }

    protected override void Validate(DevBlockArguments arguments)
    {
        // This repeats the schema's 1 to 60 bounds on the server side, because a client may send
        // arguments without checking them against the schema.
        if (arguments.Seconds < 1 || arguments.Seconds > MaxSeconds)
        {
            throw new McpInvalidParamsException("seconds must be from 1 to " + MaxSeconds + ".");
        }
    }

    protected override ToolCallResult Execute(DevBlockArguments arguments, McpToolContext context)
    {
        // This blocks the thread Execute runs on for the whole time, between 1 and 60 seconds.
        _sleep(TimeSpan.FromSeconds(arguments.Seconds));
        return ToolCallResult.Text("Held the Revit main thread for " + arguments.Seconds + " s.");
    }
}
