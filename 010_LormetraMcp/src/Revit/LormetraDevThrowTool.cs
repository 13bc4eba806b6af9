using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Development only: throws test exceptions so that the exception watch of
/// <c>lormetra_dev_events</c> can be checked.
/// </summary>
internal sealed class LormetraDevThrowTool : McpTool<ThrowArguments>
{
    public LormetraDevThrowTool()
        : base(
            new ToolDefinition(
                "lormetra_dev_throw",
                "Throw and swallow test exceptions",
                "Development only. Throws and swallows 'count' (1 to " + ThrowArguments.MaxCount
                    .ToString("D", System.Globalization.CultureInfo.InvariantCulture)
                    + ", default 1) InvalidOperationException with the given 'message' inside Lormetra "
                    + "code, so that the exception watch of lormetra_dev_events can be checked (the "
                    + "records of kind 'exception'). Returns how many were thrown and how long it "
                    + "took. Does not touch Revit or a model.",
                "{\"type\":\"object\",\"properties\":{\"count\":{\"type\":\"integer\",\"minimum\":1,"
                    + "\"maximum\":" + ThrowArguments.MaxCount.ToString("D", System.Globalization
                        .CultureInfo.InvariantCulture)
                    + ",\"description\":\"How many exceptions to throw and swallow. Default 1.\"},"
                    + "\"message\":{\"type\":\"string\",\"maxLength\":" + ThrowArguments
                        .MaxMessageLength.ToString("D", System.Globalization.CultureInfo
                        .InvariantCulture) + ",\"description\":\"The message of the exceptions.\"}}}",
                new ToolAnnotations(ReadOnlyHint: true, DestructiveHint: false, IdempotentHint: false),
                outputSchema: null,
                developmentOnly: true))
    {
    }

    /// <summary>
    /// Validate parses only to reject bad arguments before Execute runs; Execute parses again to
    /// get the values.
    /// </summary>
    protected override void Validate(ThrowArguments arguments) => _ = arguments.Parse();

    protected override ToolCallResult Execute(ThrowArguments arguments, McpToolContext context)
    {
        (int count, string message) = arguments.Parse();

        Stopwatch watch = Stopwatch.StartNew();
        int thrown = 0;
        // A throw that is somehow not caught would leave the loop, so thrown is counted per call
        // rather than taken as count.
        for (int index = 0; index < count; index++)
        {
            if (ThrowAndSwallow(message))
            {
                thrown++;
            }
        }

        watch.Stop();
        return ToolCallResult.Structured(
            $"Threw and swallowed {thrown} exception{(thrown == 1 ? string.Empty : "s")} in "
                + $"{watch.ElapsedMilliseconds} ms.",
            new ThrowResult
            {
                Thrown = thrown,
                ElapsedMs = watch.ElapsedMilliseconds,
                Message = message,
            });
    }

    /// <summary>
    /// NoInlining keeps each throw in its own method frame, so the exception watch sees a throw
    /// site in Lormetra code.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool ThrowAndSwallow(string message)
    {
        try
        {
            throw new InvalidOperationException(message);
        }
        catch (InvalidOperationException)
        {
            // The point of the test is that this exception never reaches the host.
            return true;
        }
    }
}

/// <summary>Arguments of <see cref="LormetraDevThrowTool"/>; fields the JSON leaves out are absent.</summary>
internal sealed class ThrowArguments
{
    /// <summary>The most exceptions one call is allowed to throw.</summary>
    public const int MaxCount = 5000;

    /// <summary>The longest message one test exception may carry.</summary>
    public const int MaxMessageLength = 100;

    [JsonPropertyName("count")]
    public int? Count { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    /// <summary>
    /// Checks the fields and fills in the defaults. Throws <see cref="McpInvalidParamsException"/>
    /// so a bad request is rejected outright instead of half-carried-out.
    /// </summary>
    /// <returns>The count and the message to throw.</returns>
    public (int Count, string Message) Parse()
    {
        // A missing count means 1; zero and negative values are rejected, not clamped.
        int count = Count ?? 1;
        if (count < 1 || count > MaxCount)
        {
            throw new McpInvalidParamsException(
                $"Argument 'count' must be between 1 and {MaxCount}.");
        }

        // A missing message gets a default; an empty string is kept as given.
        string message = Message ?? "Lormetra self-test exception";
        // The limit is checked on UTF-16 length, so 100 code units, not 100 visible characters.
        if (message.Length > MaxMessageLength)
        {
            throw new McpInvalidParamsException(
                $"Argument 'message' is too long (more than {MaxMessageLength} characters).");
        }

        return (count, message);
    }
}

/// <summary>The structured content of a <see cref="LormetraDevThrowTool"/> result.</summary>
internal sealed class ThrowResult
{
    [JsonPropertyName("thrown")]
    public int Thrown { get; set; }

    [JsonPropertyName("elapsedMs")]
    public long ElapsedMs { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;
}
