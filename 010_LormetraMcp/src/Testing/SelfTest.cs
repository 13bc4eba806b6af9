namespace Lormetra.Mcp.Testing;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

/// <summary>
/// Thrown by an assertion that failed, so a runner tells it apart from a bug that merely
/// happened to throw something else.
/// </summary>
public sealed class SelfTestFailedException(string message) : Exception(message)
{
}

/// <summary>
/// Thrown when what a scenario needs is not on this model: no wall, no level, and so on.
/// Counts as a skip, never as a pass.
/// </summary>
public sealed class SelfTestSkippedException(string message) : Exception(message)
{
}

/// <summary>
/// The little checks a scenario is made of. They throw on failure, so a scenario cannot
/// "succeed" by returning.
/// </summary>
public static class SelfTestAssert
{
    /// <summary>
    /// Fails with a message.
    /// </summary>
    public static void Fail(string message) =>
        throw new SelfTestFailedException(message);

    /// <summary>
    /// Skips, with the reason recorded.
    /// </summary>
    public static void Skip(string reason) =>
        throw new SelfTestSkippedException(reason);

    /// <summary>
    /// Asserts equality.
    /// </summary>
    public static void Equal<T>(T expected, T actual, string what)
    {
        if (!EqualityComparer<T>.Default.Equals(expected, actual))
        {
            Fail($"{what}: expected {Show(expected)}, got {Show(actual)}.");
        }
    }

    /// <summary>
    /// Asserts a condition.
    /// </summary>
    public static void True(bool condition, string expectation)
    {
        if (!condition)
        {
            Fail("Expected: " + expectation + ".");
        }
    }

    /// <summary>
    /// Asserts the opposite of a condition.
    /// </summary>
    public static void False(bool condition, string expectation) =>
        True(!condition, expectation);

    /// <summary>
    /// Asserts that a text carries a part of itself.
    /// </summary>
    public static void Contains(string? text, string part, string what)
    {
        if (text == null || text.IndexOf(part, StringComparison.Ordinal) < 0)
        {
            Fail($"{what}: expected to contain '{part}', got: {text ?? "(null)"}");
        }
    }

    /// <summary>
    /// Asserts that a call reached its tool and ran, <c>isError</c> false.
    /// </summary>
    public static void Succeeded(McpToolAnswer answer, string what)
    {
        if (answer == null)
        {
            throw new ArgumentNullException(nameof(answer));
        }
        if (answer.ErrorCode.HasValue || answer.IsToolError)
        {
            Fail(what + ": expected success, got " + answer.Outcome());
        }
    }

    /// <summary>
    /// Asserts an answer that came back as a result but said no: <c>isError</c>, with the
    /// reason in the text where a model can act on it.
    /// </summary>
    public static void ToolError(McpToolAnswer answer, string part, string what)
    {
        if (answer == null)
        {
            throw new ArgumentNullException(nameof(answer));
        }
        if (!answer.IsToolError || answer.Text.IndexOf(part, StringComparison.Ordinal) < 0)
        {
            Fail($"{what}: expected isError containing '{part}', got {answer.Outcome()}");
        }
    }

    /// <summary>
    /// Asserts a protocol error, for the requests that never become a result.
    /// </summary>
    public static void ProtocolError(McpToolAnswer answer, int code, string what)
    {
        if (answer == null)
        {
            throw new ArgumentNullException(nameof(answer));
        }
        if (answer.ErrorCode != code)
        {
            Fail($"{what}: expected error {McpErrorCodes.KindOf(code)}, got {answer.Outcome()}");
        }
    }

    private static string Show<T>(T value) =>
        value?.ToString() ?? "(null)";
}

/// <summary>
/// What a scenario reaches through: its name, the tool context, and a way to call a tool by
/// name and read back the answer.
/// </summary>
/// <remarks>
/// Every step the scenario takes is recorded, so a failure can show what ran before it.
/// </remarks>
public sealed class SelfTestContext
{
    /// <summary>
    /// Keeps each recorded step short, so a failure summary stays readable when the arguments or
    /// answers are long.
    /// </summary>
    private const int MaxStepLength = 300;
    private readonly List<string> _steps = [];
    private readonly Func<string, string?, McpToolContext, McpToolAnswer> _call;

    internal SelfTestContext(
        string scenarioName,
        McpToolContext toolContext,
        string document,
        System.Func<string, string?, McpToolContext, McpToolAnswer> call)
    {
        ScenarioName = scenarioName;
        ToolContext = toolContext;
        Document = document;
        _call = call;
    }

    /// <summary>
    /// The scenario's name.
    /// </summary>
    public string ScenarioName { get; }

    /// <summary>
    /// The tool context a call runs under.
    /// </summary>
    public McpToolContext ToolContext { get; }

    /// <summary>
    /// The document every scenario works in.
    /// </summary>
    public string Document { get; }

    /// <summary>
    /// What ran before, in order.
    /// </summary>
    internal IReadOnlyList<string> Steps => _steps;

    /// <summary>
    /// Records a step without calling a tool.
    /// </summary>
    public void Step(string text) =>
        _steps.Add(Shorten(text ?? string.Empty));

    /// <summary>
    /// Calls a tool by name with JSON arguments and records it.
    /// </summary>
    /// <param name="name">The tool's name, spelled exactly.</param>
    /// <param name="argumentsJson">The arguments as JSON text, empty for none.</param>
    /// <returns>The answer.</returns>
    public McpToolAnswer CallTool(string name, string? argumentsJson = null)
    {
        // The call is made before the step is recorded, so the step shows the real outcome. A
        // throwing _call leaves no step behind.
        var answer = _call(name, argumentsJson, ToolContext);
        // Blank arguments are recorded as "{}", which matches how DirectToolCall reads them.
        var arguments = string.IsNullOrWhiteSpace(argumentsJson) ? "{}" : argumentsJson;
        Step(name + " " + arguments + " -> " + answer.Outcome());
        return answer;
    }

    /// <summary>
    /// Shortens to 300 characters and appends an ellipsis, so a step is at most 301 characters
    /// long.
    /// </summary>
    private static string Shorten(string text) =>
        text.Length > MaxStepLength ? text[..MaxStepLength] + "…" : text;
}

/// <summary>
/// Where the self-test leaves scratch files: under a Lormetra folder of its own, never under
/// a project, so none of it can end up in one's work.
/// </summary>
public static class SelfTestPaths
{
    /// <summary>
    /// How the folder is named on screen.
    /// </summary>
    public const string DisplayName = @"%LocalAppData%\Lormetra\Mcp\selftest";

    /// <summary>
    /// The folder, under Local AppData.
    /// </summary>
    public static string Root =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lormetra", "Mcp", "selftest");

    /// <summary>
    /// Whether a model sits inside the self-test folder.
    /// </summary>
    public static bool IsSelfTestDocument(string? path) =>
        IsInside(path, Root);

    /// <summary>
    /// Whether a path sits under an absolute root, compared without regard to case.
    /// </summary>
    /// <param name="path">The document's saved path, null when it has none.</param>
    /// <param name="root">The directory to look inside, absolute.</param>
    /// <returns>True when the document is saved somewhere under <paramref name="root"/>.</returns>
    internal static bool IsInside(string? path, string root)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }
        try
        {
            // Relative paths are turned away before GetFullPath, which would otherwise resolve
            // them against the current directory.
            if (!Path.IsPathRooted(path))
            {
                return false;
            }
            var full = Path.GetFullPath(path);
            // A separator is added after the trimmed root, so ".../selftest2" does not count as
            // inside ".../selftest".
            var prefix = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The length must be strictly greater, so the root folder itself does not count as
            // inside.
            return full.Length > prefix.Length
                && full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or System.IO.PathTooLongException)
        {
            return false;
        }
    }
}

/// <summary>
/// What one scenario came to.
/// </summary>
public sealed class SelfTestResult
{
    /// <summary>
    /// The scenario's name.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// What it proves, in one line.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Whether it passed.
    /// </summary>
    [JsonPropertyName("passed")]
    public bool Passed { get; set; }

    /// <summary>
    /// How long it took.
    /// </summary>
    [JsonPropertyName("durationMs")]
    public long DurationMs { get; set; }

    /// <summary>
    /// True when a requirement was missing, which counts under Skipped, not Passed.
    /// </summary>
    [JsonPropertyName("skipped")]
    public bool Skipped { get; set; }

    /// <summary>
    /// What ran before the end.
    /// </summary>
    [JsonPropertyName("steps")]
    public IReadOnlyList<string> Steps { get; set; } = Array.Empty<string>();

    /// <summary>
    /// The failure or skip message, null on a pass.
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }
}

/// <summary>
/// The whole run: the counts, and every result.
/// </summary>
public sealed class SelfTestReport
{
    /// <summary>
    /// All scenarios, passed, failed and skipped alike.
    /// </summary>
    [JsonPropertyName("total")]
    public int Total { get; set; }

    /// <summary>
    /// Scenarios that passed.
    /// </summary>
    [JsonPropertyName("passed")]
    public int Passed { get; set; }

    /// <summary>
    /// Scenarios that failed.
    /// </summary>
    [JsonPropertyName("failed")]
    public int Failed { get; set; }

    /// <summary>
    /// Scenarios skipped, e.g. a required element was missing.
    /// </summary>
    [JsonPropertyName("skipped")]
    public int Skipped { get; set; }

    /// <summary>
    /// Every scenario's result, in order.
    /// </summary>
    [JsonPropertyName("results")]
    public IReadOnlyList<SelfTestResult> Results { get; set; } = Array.Empty<SelfTestResult>();

    /// <summary>
    /// Total run time in milliseconds.
    /// </summary>
    [JsonPropertyName("durationMs")]
    public long DurationMs { get; set; }

    /// <summary>
    /// The counts, followed by a line for each failed and each skipped scenario.
    /// </summary>
    public string Summary()
    {
        var text = new System.Text.StringBuilder();
        text.Append("Self-test: ").Append(Passed).Append(" of ").Append(Total).Append(" scenarios passed");
        if (Failed > 0)
        {
            text.Append(", ").Append(Failed).Append(" failed");
        }
        if (Skipped > 0)
        {
            text.Append(", ").Append(Skipped).Append(" skipped");
        }
        text.Append('.');
        // Failed means neither passed nor skipped. Failures are listed before skips.
        foreach (var result in Results.Where(r => !r.Passed && !r.Skipped))
        {
            text.Append("\nFAILED ").Append(result.Name).Append(": ").Append(result.Message);
        }
        foreach (var result in Results.Where(r => r.Skipped))
        {
            text.Append("\nSKIPPED ").Append(result.Name).Append(": ").Append(result.Message);
        }
        return text.ToString();
    }
}
