using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Arguments of <c>lormetra_dev_throw</c>.
/// </summary>
internal sealed class ThrowArguments
{
    /// <summary>The highest accepted 'count'.</summary>
    public const int MaxCount = 5000;

    /// <summary>The longest accepted 'message'.</summary>
    public const int MaxMessageLength = 100;

    [JsonPropertyName("count")]
    public int? Count { get; init; }

    [JsonPropertyName("message")]
    public string? Message { get; init; }

    /// <summary>
    /// Checks and reads the arguments.
    /// </summary>
    /// <returns>How many to throw and with which message.</returns>
    public (int Count, string Message) Parse()
    {
        // A missing count means one; 0, negatives and anything over MaxCount are refused, so a
        // call throws at most 5000 exceptions.
        int count = Count ?? 1;
        if (count < 1 || count > MaxCount)
        {
            throw new McpInvalidParamsException($"Argument 'count' must be between 1 and {MaxCount}.");
        }

        // Only a missing message takes the default; an empty message is kept as given.
        string message = Message ?? "Lormetra self-test exception";
        if (message.Length > MaxMessageLength)
        {
            throw new McpInvalidParamsException($"Argument 'message' is too long (more than {MaxMessageLength} characters).");
        }

        return (count, message);
    }
}

/// <summary>
/// Result of <c>lormetra_dev_throw</c>.
/// </summary>
internal sealed class ThrowResult
{
    [JsonPropertyName("thrown")]
    public int Thrown { get; init; }

    [JsonPropertyName("elapsedMs")]
    public long ElapsedMs { get; init; }

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;
}

/// <summary>
/// Throws and swallows a test exception inside Lormetra code, so that the remote agent can check the exception
/// watch of <c>lormetra_dev_events</c> against an event that is certainly there. Development only.
/// </summary>
internal sealed class LormetraDevThrowTool : McpTool<ThrowArguments>
{
    public LormetraDevThrowTool()
        : base(
            new ToolDefinition(
                "lormetra_dev_throw",
                "Throw and swallow test exceptions",
                $"Development only. Throws and swallows 'count' (1 to {ThrowArguments.MaxCount}, default 1) InvalidOperationException"
                    + " with the given 'message' inside Lormetra code, so that the exception watch of lormetra_dev_events can"
                    + $" be checked (the records of kind 'exception'). Returns how many were thrown and how long it"
                    + $" took. Does not touch Revit or a model.",
                $"{{\"type\":\"object\",\"properties\":{{\"count\":{{\"type\":\"integer\",\"minimum\":1,\"maximum\":{ThrowArguments.MaxCount},\"description\":\"How many exceptions to throw and swallow. Default 1.\"}},\"message\":{{\"type\":\"string\",\"maxLength\":{ThrowArguments.MaxMessageLength},\"description\":\"The message of the exceptions.\"}}}}}}",
                new ToolAnnotations(readOnly: true, destructive: false, idempotent: false)))
    {
    }

    protected override void Validate(ThrowArguments arguments)
    {
        // Parse runs here to refuse bad arguments before Execute, and runs again in Execute to get
        // the values.
        arguments.Parse();
    }

    protected override ToolCallResult Execute(ThrowArguments arguments, McpToolContext context)
    {
        (int count, string message) = arguments.Parse();
        Stopwatch stopwatch = Stopwatch.StartNew();
        int thrown = 0;
        for (int index = 0; index < count; index++)
        {
            // Each throw counts only when the catch returns true, so thrown equals count unless an
            // exception escapes the loop.
            if (ThrowAndSwallow(message))
            {
                thrown++;
            }
        }

        stopwatch.Stop();
        string summary = $"Threw and swallowed {thrown} exception{(thrown == 1 ? string.Empty : "s")} in {stopwatch.ElapsedMilliseconds} ms.";
        return ToolCallResult.Structured(summary, new ThrowResult { Thrown = thrown, ElapsedMs = stopwatch.ElapsedMilliseconds, Message = message });
    }

    /// <summary>
    /// NoInlining keeps each throw in its own Lormetra method frame, so the watched exceptions come
    /// from a real method of this assembly.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool ThrowAndSwallow(string message)
    {
        try
        {
            // The exception is really thrown and caught, so first-chance exception handlers see
            // every one of them.
            throw new InvalidOperationException(message);
        }
        catch (InvalidOperationException)
        {
            return true;
        }
    }
}
