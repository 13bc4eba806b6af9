/*
 * Holds the assertion helpers a self-test scenario ends with, the exceptions they throw, and the
 * JSON-named records that report each scenario and the whole run. A false assertion throws
 * SelfTestFailedException and Skip throws SelfTestSkippedException, so any code that catches them
 * can tell a failure from a skip. SelfTestReport.Summary turns the counts and results into a short
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Testing
{
    // What one scenario died of: an assertion that did not hold.

    public sealed class SelfTestFailedException : Exception
    {
        public SelfTestFailedException(string message) : base(message)
        {
        }
    }

    // A scenario that could not run at all, for a reason that says nothing about the code under
    // test. Reported apart from a failure.
    public sealed class SelfTestSkippedException : Exception
    {
        public SelfTestSkippedException(string message) : base(message)
        {
        }
    }

    // The assertions a scenario ends with. A false one ends the scenario as a failure, with a
    // message that says what was expected and what came back.

    public static class SelfTestAssert
    {
        public static void Fail(string message)
            => throw new SelfTestFailedException(message);

        public static void Skip(string reason)
            => throw new SelfTestSkippedException(reason);

        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default uses the type's own Equals, so a reference type that
        /// does not override it is compared by reference.
        /// </summary>
        public static void Equal<T>(T expected, T actual, string what)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail($"{what}: expected {Show(expected)}, got {Show(actual)}.");
            }
        }

        public static void True(bool condition, string expectation)
        {
            if (!condition)
            {
                Fail($"Expected: {expectation}.");
            }
        }

        public static void False(bool condition, string expectation)
            => True(!condition, expectation);

        /// <summary>
        /// The match is ordinal and case-sensitive, and null text always fails.
        /// </summary>
        public static void Contains(string? text, string part, string what)
        {
            if (text == null || text.IndexOf(part, StringComparison.Ordinal) < 0)
            {
                Fail($"{what}: expected to contain '{part}', got: {text ?? "(null)"}");
            }
        }

        /// <summary>
        /// A protocol error and an isError result both count as failure here.
        /// </summary>
        public static void Succeeded(McpToolAnswer answer, string what)
        {
            if (answer == null) throw new ArgumentNullException(nameof(answer));
            if (answer.ErrorCode.HasValue || answer.IsToolError)
            {
                Fail($"{what}: expected success, got {answer.Outcome()}");
            }
        }

        public static void ToolError(McpToolAnswer answer, string part, string what)
        {
            if (answer == null) throw new ArgumentNullException(nameof(answer));
            // A protocol error also fails this check, because IsToolError is false when there is
            // no Result.
            if (!answer.IsToolError || answer.Text.IndexOf(part, StringComparison.Ordinal) < 0)
            {
                Fail($"{what}: expected isError containing '{part}', got {answer.Outcome()}");
            }
        }

        public static void ProtocolError(McpToolAnswer answer, int code, string what)
        {
            if (answer == null) throw new ArgumentNullException(nameof(answer));
            // ErrorCode is nullable, so a successful call never matches. For example, expecting
            // -32602 on an answer with no ErrorCode fails with a message that ends in "ok: …".
            if (answer.ErrorCode != code)
            {
                Fail($"{what}: expected error {McpErrorCodes.KindOf(code)}, got {answer.Outcome()}");
            }
        }

        /// <summary>
        /// Null shows as "(null)", so a missing value differs from an empty string in the message.
        /// </summary>
        private static string Show<T>(T value) => value?.ToString() ?? "(null)";
    }

    // What one scenario reports: the steps it walked and how it ended.

    public sealed class SelfTestResult
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Summary treats a result that is neither Passed nor Skipped as a failure.
        /// </summary>
        [JsonPropertyName("passed")]
        public bool Passed { get; set; }

        [JsonPropertyName("durationMs")]
        public long DurationMs { get; set; }

        [JsonPropertyName("skipped")]
        public bool Skipped { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        /// <summary>
        /// These are the step lines the scenario recorded while it ran.
        /// </summary>
        [JsonPropertyName("steps")]
        public IReadOnlyList<string> Steps { get; set; } = Array.Empty<string>();
    }

    // What one run of the self-test found.

    public sealed class SelfTestReport
    {
        [JsonPropertyName("total")]
        public int Total { get; set; }

        [JsonPropertyName("passed")]
        public int Passed { get; set; }

        [JsonPropertyName("failed")]
        public int Failed { get; set; }

        [JsonPropertyName("skipped")]
        public int Skipped { get; set; }

        [JsonPropertyName("durationMs")]
        public long DurationMs { get; set; }

        [JsonPropertyName("results")]
        public IReadOnlyList<SelfTestResult> Results { get; set; } = Array.Empty<SelfTestResult>();

        /// <summary>
        /// The counts come from the properties and are not recomputed from Results. Example: Total
        /// 5, Passed 3, Failed 1, Skipped 1 gives "Self-test: 3 of 5 scenarios passed, 1 failed, 1
        /// skipped.", then one FAILED line and one SKIPPED line.
        /// </summary>
        public string Summary()
        {
            var text = new System.Text.StringBuilder();
            text.Append($"Self-test: {Passed} of {Total} scenarios passed");
            if (Failed > 0) text.Append($", {Failed} failed");
            if (Skipped > 0) text.Append($", {Skipped} skipped");
            text.Append('.');

            // Failures are listed before skips, each on its own line.
            foreach (var result in Results.Where(r => !r.Passed && !r.Skipped))
            {
                text.Append($"\nFAILED {result.Name}: {result.Message}");
            }

            foreach (var result in Results.Where(r => r.Skipped))
            {
                text.Append($"\nSKIPPED {result.Name}: {result.Message}");
            }

            return text.ToString();
        }
    }
}
