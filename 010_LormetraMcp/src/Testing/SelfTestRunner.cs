using System.Diagnostics;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Testing;

/// <summary>
/// Runs the registered self-test scenarios, inside Revit, on a copy of a test model.
/// </summary>
/// <remarks>
/// A scenario gets a <see cref="SelfTestContext"/> and runs inside the runner's
/// <see cref="ISelfTestIsolation"/>, which keeps it off the caller's model. A scenario that throws
/// is reported as failed or skipped; it does not stop the other scenarios.
/// </remarks>
internal sealed class SelfTestRunner
{
    private readonly IReadOnlyList<SelfTestScenario> _scenarios;
    private readonly Func<string, string, McpToolContext, McpToolAnswer> _call;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelfTestRunner"/> class.
    /// </summary>
    /// <param name="scenarios">The scenarios; names must be unique.</param>
    /// <param name="isolation">How a scenario is kept off the caller's model.</param>
    /// <param name="call">Runs a tool, as the server would.</param>
    public SelfTestRunner(IEnumerable<SelfTestScenario> scenarios, ISelfTestIsolation isolation, Func<string, string, McpToolContext, McpToolAnswer> call)
    {
        // The scenarios are copied once into an array, so a caller's later change to its sequence
        // never alters what runs, and the enumerable is read only once.
        _scenarios = (scenarios ?? throw new ArgumentNullException(nameof(scenarios))).ToArray();
        Isolation = isolation ?? throw new ArgumentNullException(nameof(isolation));
        _call = call ?? throw new ArgumentNullException(nameof(call));

        // Names must be unique because a filter and the report identify a scenario only by its
        // name. With two scenarios named fix_a, the first group with a count above one is fix_a,
        // and construction throws.
        IGrouping<string, SelfTestScenario>? duplicated = _scenarios.GroupBy(s => s.Name).FirstOrDefault(g => g.Count() > 1);
        if (duplicated is not null)
        {
            throw new ArgumentException($"Scenario '{duplicated.Key}' is registered twice.", nameof(scenarios));
        }
    }

    /// <summary>Gets how scenarios are kept off the caller's model. Read by the self-test tool before a run.</summary>
    public ISelfTestIsolation Isolation { get; }

    /// <summary>Gets the scenario names, in registration order.</summary>
    public IReadOnlyList<string> Names => _scenarios.Select(s => s.Name).ToArray();

    /// <summary>Returns true when at least one scenario's name contains the filter text.</summary>
    /// <param name="filter">The filter, or null for every scenario.</param>
    public bool Matches(string? filter) => _scenarios.Any(s => IsSelected(s, filter));

    /// <summary>Runs the selected scenarios in registration order and returns the report.</summary>
    /// <param name="context">How scenarios reach Revit and the dispatcher.</param>
    /// <param name="document">The document title or path every scenario must leave untouched.</param>
    /// <param name="filter">Runs only scenarios whose name contains this text, or null for all.</param>
    public SelfTestReport Run(McpToolContext context, string document, string? filter)
    {
        Stopwatch clock = Stopwatch.StartNew();
        List<SelfTestResult> results = new();
        // The filter is applied in registration order, so the report lists results in the same
        // order as Names.
        foreach (SelfTestScenario scenario in _scenarios.Where(s => IsSelected(s, filter)))
        {
            results.Add(RunOne(scenario, context, document));
        }

        // Every result counts as exactly one of passed, failed or skipped, so Passed plus Failed
        // plus Skipped equals Total. A skipped result carries a message, so it is never counted as
        // passed.
        return new SelfTestReport
        {
            Total = results.Count,
            Passed = results.Count(r => r.Passed),
            Failed = results.Count(r => !r.Passed && !r.Skipped),
            Skipped = results.Count(r => r.Skipped),
            DurationMs = clock.ElapsedMilliseconds,
            Results = results
        };
    }

    /// <summary>
    /// Runs one scenario in its own isolation and converts whatever it does into one result.
    /// A scenario that throws does not take the run down with it.
    /// </summary>
    private SelfTestResult RunOne(SelfTestScenario scenario, McpToolContext context, string document)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // Each scenario gets a fresh context, so steps recorded by one scenario never appear in
        // another's result.
        SelfTestContext scenarioContext = new(scenario.Name, context, document, _call);
        string? message = null;
        bool skipped = false;
        try
        {
            // The scenario runs inside the isolation, so whatever it changes goes through the
            // isolation before any exception reaches the handlers below.
            Isolation.Run(scenarioContext, () => scenario.Run(scenarioContext));
        }
        catch (SelfTestSkippedException skip)
        {
            message = skip.Message;
            skipped = true;
        }
        catch (SelfTestFailedException failed)
        {
            message = failed.Message;
        }
        catch (McpErrorException toolError)
        {
            // For a tool error, the message starts with the error's kind, taken from its code, so
            // a report tells a protocol or tool failure apart from a failed assertion.
            message = McpErrorCodes.KindOf(toolError.Code) + ": " + toolError.Message;
        }
        catch (Exception unexpected)
        {
            message = "Unexpected " + unexpected.GetType().Name + ": " + unexpected.Message;
        }

        // Passed is derived only from the absence of a message. Steps are copied even on failure,
        // so the report shows how far the scenario got.
        return new SelfTestResult
        {
            Name = scenario.Name,
            Description = scenario.Description,
            Passed = message is null,
            Skipped = skipped,
            DurationMs = clock.ElapsedMilliseconds,
            Message = message,
            Steps = scenarioContext.Steps.ToArray()
        };
    }

    private static bool IsSelected(SelfTestScenario scenario, string? filter)
        => string.IsNullOrEmpty(filter) || scenario.Name.IndexOf(filter!, StringComparison.OrdinalIgnoreCase) >= 0;
}
