using System;
using System.Collections.Generic;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Testing
{
    // What a scenario runs with: the tool context, the document it works on, and the steps it has
    // walked so far. Every tool call is written down as a step, shortened when it runs long.

    public sealed class SelfTestContext
    {
        /// <summary>
        /// Step text longer than 300 characters is cut to 300 and gets an ellipsis, so a step is at
        /// most 301 characters.
        /// </summary>
        private const int MaxStepLength = 300;

        private readonly Func<string, string?, McpToolContext, McpToolAnswer> _call;

        private readonly List<string> _steps = new List<string>();

        internal SelfTestContext(
            string scenarioName,
            McpToolContext toolContext,
            string document,
            Func<string, string?, McpToolContext, McpToolAnswer> call)
        {
            ScenarioName = scenarioName;
            ToolContext = toolContext;
            Document = document;
            _call = call;
        }

        public string ScenarioName { get; }

        public McpToolContext ToolContext { get; }

        public string Document { get; }

        internal IReadOnlyList<string> Steps => _steps;

        public void Step(string text)
        {
            // A null step is recorded as an empty string rather than throwing.
            _steps.Add(Shorten(text ?? string.Empty));
        }

        public McpToolAnswer CallTool(string name, string? argumentsJson = null)
        {
            // The call comes first so the step can show its outcome; if the call throws, no step
            // is recorded.
            var answer = _call(name, argumentsJson, ToolContext);
            // Shows "{}" for missing arguments, matching how DirectToolCall treats them.
            var shownArguments = string.IsNullOrWhiteSpace(argumentsJson) ? "{}" : argumentsJson;
            Step($"{name} {shownArguments} -> {answer.Outcome()}");
            return answer;
        }

        private static string Shorten(string text)
            => text.Length <= MaxStepLength ? text : text.Substring(0, MaxStepLength) + "…";
    }
}
