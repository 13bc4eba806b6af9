/*
 * Runs registered self-test scenarios and exposes them as an MCP tool. SelfTestRunner keeps the
 * scenarios, rejecting duplicate names, and runs those whose name contains a filter, each inside
 * the isolation's Run wrapper. It turns their exceptions into passed, failed or skipped results
 * that carry the steps recorded by each scenario's SelfTestContext. SelfTestRunTool rejects a
 * filter that matches nothing in Validate. In Execute it first asks the isolation whether it can
 * run, then returns a text summary together with the structured report. SelfTestScenario insists
 * on a snake_case name and a non-blank description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Testing
{
    internal sealed class SelfTestRunner
    {
        private readonly IReadOnlyList<SelfTestScenario> _scenarios;
        private readonly Func<string, string, McpToolContext, McpToolAnswer> _call;

        public SelfTestRunner(IEnumerable<SelfTestScenario> scenarios, ISelfTestIsolation isolation,
                              Func<string, string, McpToolContext, McpToolAnswer> call)
        {
            // Copied to an array, so the set of scenarios is fixed at construction.
            _scenarios = (scenarios ?? throw new ArgumentNullException(nameof(scenarios))).ToArray();
            Isolation = isolation ?? throw new ArgumentNullException(nameof(isolation));
            _call = call ?? throw new ArgumentNullException(nameof(call));

            // Names compare exactly and case-sensitively, and the first repeated name found is
            // reported.
            var duplicated = _scenarios.GroupBy(s => s.Name).FirstOrDefault(g => g.Count() > 1);
            if (duplicated != null)
            {
                throw new ArgumentException($"Scenario '{duplicated.Key}' is registered twice.", nameof(scenarios));
            }
        }

        public ISelfTestIsolation Isolation { get; }

        /// <summary>
        /// Builds a new array on each call; the tool description captures the list once, at
        /// construction.
        /// </summary>
        public IReadOnlyList<string> Names => _scenarios.Select(s => s.Name!).ToArray();

        /// <summary>
        /// With no scenarios registered this is false even for an empty filter, so Validate then
        /// rejects every call.
        /// </summary>
        public bool Matches(string filter) => _scenarios.Any(s => IsSelected(s, filter));

        public SelfTestReport Run(McpToolContext context, string? document, string? filter)
        {
            var clock = Stopwatch.StartNew();
            var results = new List<SelfTestResult>();

            // Scenarios run one after another in registration order; a throwing scenario becomes a
            // failed result and the loop goes on.
            foreach (var scenario in _scenarios.Where(s => IsSelected(s, filter)))
            {
                results.Add(RunOne(scenario, context, document));
            }

            // A skipped result counts as neither passed nor failed. Example: five results with one
            // skip and one failure give Total 5, Passed 3, Failed 1, Skipped 1.
            return new SelfTestReport
            {
                Total = results.Count,
                Passed = results.Count(r => r.Passed),
                Failed = results.Count(r => !r.Passed && !r.Skipped),
                Skipped = results.Count(r => r.Skipped),
                DurationMs = clock.ElapsedMilliseconds,
                Results = results,
            };
        }

        private SelfTestResult RunOne(SelfTestScenario scenario, McpToolContext context, string? document)
        {
            var clock = Stopwatch.StartNew();
            // Created outside the try, so the steps it recorded reach the result even when the
            // scenario throws.
            var scenarioContext = new SelfTestContext(scenario.Name, context, document, _call);

            string? problem = null;
            var skipped = false;
            try
            {
                // The isolation receives the same context the scenario sees and runs the scenario
                // through the given delegate.
                Isolation.Run(scenarioContext, () => scenario.Run(scenarioContext));
            }
            catch (SelfTestSkippedException skip)
            {
                // A skip stores its message too, which leaves problem non-null and Passed false.
                problem = skip.Message;
                skipped = true;
            }
            catch (SelfTestFailedException failed)
            {
                problem = failed.Message;
            }
            catch (McpErrorException mcp)
            {
                // MCP errors are prefixed with the kind derived from their code.
                problem = $"{McpErrorCodes.KindOf(mcp.Code)}: {mcp.Message}";
            }
#pragma warning disable CA1031 // The scenario reports its own failure; the report must run on.
            catch (Exception ex)
            {
                problem = $"Unexpected {ex.GetType().Name}: {ex.Message}";
            }
#pragma warning restore CA1031

            return new SelfTestResult
            {
                Name = scenario.Name,
                Description = scenario.Description,
                Passed = problem == null,
                Skipped = skipped,
                DurationMs = clock.ElapsedMilliseconds,
                Message = problem,
                Steps = scenarioContext.Steps.ToArray(),
            };
        }

        /// <summary>
        /// A null or empty filter selects every scenario; otherwise a case-insensitive substring
        /// match applies, so "UNHIDE" selects fix_unhide_apply.
        /// </summary>
        private static bool IsSelected(SelfTestScenario scenario, string? filter) =>
            string.IsNullOrEmpty(filter) || scenario.Name!.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal sealed class SelfTestRunArguments : McpDocumentArguments
    {
        [JsonPropertyName("filter")]
        public string? Filter { get; set; }
    }

    internal sealed class SelfTestRunTool : McpTool<SelfTestRunArguments>
    {
        private readonly SelfTestRunner _runner;

        public SelfTestRunTool(string pluginId, SelfTestRunner runner)
            : base(new ToolDefinition(
                $"{pluginId}_dev_run_tests",
                "Run self-tests",
                $"Development only. Runs the plugin's self-test scenarios inside Revit on a copy of a test model and returns a report: passed or failed and why, with the steps of each scenario. Every scenario is rolled back, the model stays as it was. Scenarios: {string.Join(", ", runner.Names)}.",
                "{\"type\":\"object\",\"properties\":{\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"},\"filter\":{\"type\":\"string\",\"description\":\"Run only scenarios whose name contains this text. Defaults to all.\"}}}",
                new ToolAnnotations(false, false, true),
                null,
                true))
        {
            _runner = runner;
        }

        protected override void Validate(SelfTestRunArguments arguments)
        {
            // An unmatched filter becomes an invalid-params error listing the valid names instead
            // of an empty report.
            if (!_runner.Matches(arguments.Filter))
            {
                throw new McpInvalidParamsException($"No scenario name contains '{arguments.Filter}'. Scenarios: {string.Join(", ", _runner.Names)}.");
            }
        }

        protected override ToolCallResult Execute(SelfTestRunArguments arguments, McpToolContext context)
        {
            // A non-null reason from the isolation is returned as a tool error, and no scenario
            // runs.
            var blocked = _runner.Isolation.CannotRun(context, arguments.Document);
            if (blocked != null)
            {
                return ToolCallResult.Error(blocked);
            }

            var report = _runner.Run(context, arguments.Document, arguments.Filter);
            return ToolCallResult.Structured(report.Summary(), report);
        }
    }

    public sealed class SelfTestScenario
    {
        public SelfTestScenario(string name, string description, Action<SelfTestContext> run)
        {
            // A name needs a lowercase letter first, then lowercase letters or digits in segments
            // joined by single underscores: "fix_unhide_apply" passes, but "Fix", "a__b" and "a_"
            // fail.
            if (name == null || !NamePattern.IsMatch(name))
            {
                throw new ArgumentException($"Scenario name '{name}' must be snake_case, for example fix_unhide_apply.", nameof(name));
            }
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("Scenario description must not be empty.", nameof(description));
            }

            Name = name;
            Description = description;
            Run = run ?? throw new ArgumentNullException(nameof(run));
        }

        public string Name { get; }

        public string Description { get; }

        public Action<SelfTestContext> Run { get; }

        private static readonly System.Text.RegularExpressions.Regex NamePattern =
            new("^[a-z][a-z0-9]*(_[a-z0-9]+)*$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
    }
}
