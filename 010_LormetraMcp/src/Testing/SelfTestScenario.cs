using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Testing;

/// <summary>
/// One scenario: a named Revit sequence with assertions.
/// </summary>
public sealed class SelfTestScenario
{
    /// <summary>
    /// The pattern needs a lowercase letter first, then single underscores between lowercase
    /// alphanumeric parts. fix_unhide_apply passes; Fix, fix__a, _a and a_ are rejected.
    /// </summary>
    private static readonly Regex NamePattern = new("^[a-z][a-z0-9]*(_[a-z0-9]+)*$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Initializes a new instance of the <see cref="SelfTestScenario"/> class.
    /// </summary>
    /// <param name="name">snake_case; filters are matched against this.</param>
    /// <param name="description">What the scenario proves; the report shows it.</param>
    /// <param name="run">The sequence. Throwing <see cref="SelfTestFailedException"/> is a failed scenario.</param>
    public SelfTestScenario(string name, string description, Action<SelfTestContext> run)
    {
        // A null name also takes the pattern's error path, so every bad name gives the same
        // message.
        if (name is null || !NamePattern.IsMatch(name))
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

    /// <summary>Gets the snake_case name the filter and the report refer to.</summary>
    public string Name { get; }

    /// <summary>Gets what the scenario proves.</summary>
    public string Description { get; }

    /// <summary>Gets the sequence.</summary>
    public Action<SelfTestContext> Run { get; }
}
