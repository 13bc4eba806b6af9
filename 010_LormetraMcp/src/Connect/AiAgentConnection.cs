namespace Lormetra.Mcp.Connect;

using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Logging;

/// <summary>Outcome of asking the adapter about the integration.</summary>
public sealed class AiClientStatus
{
    /// <summary>The displayed client name.</summary>
    [JsonPropertyName("client")]
    public string Client { get; set; } = "";

    /// <summary>&quot;registered&quot;, &quot;notRegistered&quot; or &quot;error&quot;.</summary>
    [JsonPropertyName("state")]
    public string State { get; set; } = "";

    /// <summary>Whether the client is on this machine.</summary>
    [JsonPropertyName("installed")]
    public bool Installed { get; set; }

    /// <summary>Where its configuration lives.</summary>
    [JsonPropertyName("configPath")]
    public string? ConfigPath { get; set; }

    /// <summary>What it runs for this server now.</summary>
    [JsonPropertyName("registeredCommand")]
    public string? RegisteredCommand { get; set; }

    /// <summary>Whether the adapter changed the configuration.</summary>
    [JsonPropertyName("changed")]
    public bool Changed { get; set; }

    /// <summary>Whether that client was running — a restart is then needed.</summary>
    [JsonPropertyName("clientRunning")]
    public bool ClientRunning { get; set; }

    /// <summary>The reason when <see cref="State"/> is &quot;error&quot;.</summary>
    [JsonPropertyName("error")]
    public string? Error { get; set; }

    /// <summary>Whether the client already refers to this server.</summary>
    [JsonIgnore]
    public bool IsRegistered => State == "registered";
}

/// <summary>Everything the icon menu needs to show the AI connection honestly.</summary>
public sealed class AiAgentStatus
{
    /// <summary>
    /// Only this assembly builds a status; callers receive it from the connection.
    /// </summary>
    internal AiAgentStatus(string? adapterPath, string? adapterVersion,
        IReadOnlyList<AiClientStatus> clients, AiAgentProblem problem, string? message,
        bool agentMode = false)
    {
        AdapterPath = adapterPath;
        AgentMode = agentMode;
        AdapterVersion = adapterVersion;
        Clients = clients;
        Problem = problem;
        Message = message;
    }

    /// <summary>The adapter used, or <c>null</c> when it was not found.</summary>
    public string? AdapterPath { get; }

    /// <summary>Whether the agent mode flag exists in this adapter.</summary>
    public bool AgentMode { get; }

    /// <summary>The adapter's version, or <c>null</c> when it could not be read.</summary>
    public string? AdapterVersion { get; }

    /// <summary>The state of every supported client.</summary>
    public IReadOnlyList<AiClientStatus> Clients { get; }

    /// <summary>Whether applying the setting is possible at all.</summary>
    public bool IsAvailable =>
        AdapterPath != null &&
        Problem is not (AiAgentProblem.AdapterNotFound or AiAgentProblem.Failed
            or AiAgentProblem.Timeout)
        && Clients.Any(c => c.Installed);

    /// <summary>Whether every installed client already refers to this server.</summary>
    public bool IsOn => Clients.Any(c => c.Installed)
        && Clients.Where(c => c.Installed).All(c => c.IsRegistered);

    /// <summary>Whether a client that is running must be restarted to use the change.</summary>
    public bool NeedsRestart => Clients.Any(c => c.Changed && c.ClientRunning);

    /// <summary>The installed clients already connected to this server.</summary>
    public IReadOnlyList<string> ConnectedClients =>
        [.. Clients.Where(c => c.Installed && c.IsRegistered).Select(c => c.Client)];

    /// <summary>What is wrong, or <see cref="AiAgentProblem.None"/>.</summary>
    public AiAgentProblem Problem { get; }

    /// <summary>The detail behind <see cref="Problem"/>, shown in the status line.</summary>
    public string? Message { get; }
}

/// <summary>
/// Connects and disconnects MCP clients on this machine by running the adapter program.
///
/// The adapter is an executable that belongs to the add-in. Running it is what keeps the
/// behaviour identical to <c>lormetra-mcp register</c>: whatever the CLI registers now is what is
/// applied here, without Revit having to know the list of clients or how each one is configured.
/// </summary>
public sealed class AiAgentConnection
{
    /// <summary>The name of the adapter program.</summary>
    public const string AdapterFileName = "Lormetra.Mcp.Adapter.exe";

    private readonly AiAgentConnectionOptions _options;
    private readonly IProcessRunner _runner;
    private readonly Func<string, bool> _fileExists;
    private readonly Func<string, string?> _getVariable;
    private readonly McpLogger _log;

    /// <summary>Builds a connection that runs the adapter found through the options.</summary>
    public AiAgentConnection(AiAgentConnectionOptions options)
        : this(options, new SystemProcessRunner(), File.Exists, Environment.GetEnvironmentVariable)
    {
    }

    /// <summary>
    /// The runner, file check and variable lookup are passed in so the search and the run can be
    /// replaced without touching the real machine; only the options are checked for null.
    /// </summary>
    internal AiAgentConnection(AiAgentConnectionOptions options, IProcessRunner runner,
        Func<string, bool> fileExists, Func<string, string?> getVariable)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _runner = runner;
        _fileExists = fileExists;
        _getVariable = getVariable;
        _log = new McpLogger(options.Log);
    }

    /// <summary>Reads what the adapter says about the integration.</summary>
    public Task<AiAgentStatus> GetStatusAsync(CancellationToken cancellationToken = default) =>
        RunAsync("status", cancellationToken);

    /// <summary>Connects the supported clients, exactly as <c>lormetra-mcp register</c> would.</summary>
    public Task<AiAgentStatus> EnableAsync(CancellationToken cancellationToken = default) =>
        RunAsync("register", cancellationToken);

    /// <summary>Disconnects the supported clients, exactly as <c>lormetra-mcp unregister</c> would.</summary>
    public Task<AiAgentStatus> DisableAsync(CancellationToken cancellationToken = default) =>
        RunAsync("unregister", cancellationToken);

    /// <summary>Finds the adapter program, or returns <c>null</c> when it is not there.</summary>
    public string? FindAdapter() => Candidates().FirstOrDefault(_fileExists);

    private IEnumerable<string> Candidates()
    {
        // Candidate order decides which adapter wins: the environment override first, then the
        // configured locations, then the Program Files install.
        var overridden = _getVariable.Invoke("LORMETRA_MCP_ADAPTER_PATH");
        if (overridden is { Length: > 0 })
        {
            yield return AsFile(overridden);
        }

        // Blank configured locations are skipped so they never resolve to a bare file name.
        foreach (var location in _options.AdapterLocations.Where(l => !string.IsNullOrWhiteSpace(l)))
        {
            yield return AsFile(location);
        }

        var programFiles = _getVariable.Invoke("ProgramFiles");
        if (programFiles is { Length: > 0 })
        {
            yield return Path.Combine(programFiles, "Lormetra", "Mcp", AdapterFileName);
        }
    }

    /// <summary>
    /// A location may name the executable itself or the folder holding it; anything not ending in
    /// ".exe", in any letter case, is treated as a folder.
    /// </summary>
    private static string AsFile(string location) =>
        location.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            ? location
            : Path.Combine(location, AdapterFileName);

    private async Task<AiAgentStatus> RunAsync(string command, CancellationToken cancellationToken)
    {
        var adapter = FindAdapter();

        if (adapter == null)
        {
            _log.Warning("AiAgentAdapterNotFound", "AI agent adapter {File} not found", AdapterFileName);
            return new AiAgentStatus(null, null, Array.Empty<AiClientStatus>(),
                AiAgentProblem.AdapterNotFound, null);
        }

        ProcessRunResult result;
        try
        {
            // The adapter is always asked for machine-readable output; the reply is read from
            // stdout only.
            result = await _runner.RunAsync(adapter, command + " --json", _options.Timeout,
                cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is Win32Exception or IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            _log.Error("AiAgentAdapterFailed", ex,
                "AI agent adapter {Path} could not run {Command}", adapter, command);
            return Failure(adapter, AiAgentProblem.Failed, "The adapter could not be started: " + ex.Message);
        }

        // A timeout is checked before parsing, so partial output from a process that was cut off
        // is never read.
        if (result.TimedOut)
        {
            _log.Warning("AiAgentAdapterTimeout",
                "AI agent adapter {Path} did not answer {Command} within {Seconds} s",
                adapter, command, _options.Timeout.TotalSeconds);
            return Failure(adapter, AiAgentProblem.Timeout,
                $"The adapter did not answer within {_options.Timeout.TotalSeconds:0} s.");
        }

        // Empty or non-JSON output gives null, which becomes Failed below, even when the exit code
        // is 0.
        var report = Parse(result.Stdout);
        if (report == null)
        {
            // A crash or an unexpected wording on the adapter side must not pass for success.
            var detail = $"The adapter gave an answer that could not be read (exit code {result.ExitCode}). {result.Stderr.Trim()}".Trim();
            _log.Warning("AiAgentAdapterAnswer", "AI agent adapter {Path} {Command}: {Detail}",
                adapter, command, detail);
            return Failure(adapter, AiAgentProblem.Failed, detail);
        }

        // A report without a clients list is treated as reporting no clients rather than failing.
        var clients = report.Clients ?? [];
        // The top-level error comes first, then one "client: error" entry per failing client; null
        // and empty entries are dropped so they do not count as problems.
        var problems = new[] { report.Error }
            .Concat(clients.Where(c => c.Error is { Length: > 0 }).Select(c => c.Client + ": " + c.Error))
            .Where(p => p is { Length: > 0 })
            .ToArray();
        var installed = clients.Where(c => c.Installed).ToArray();

        string? message = null;
        AiAgentProblem problem;
        // A failure outranks every other outcome: any top-level or per-client error, or a non-zero
        // exit code with an otherwise readable report, yields Failed, and the status then cannot
        // count as available.
        if (problems.Length > 0 || result.ExitCode != 0)
        {
            problem = AiAgentProblem.Failed;
            message = problems.Length > 0
                ? string.Join(" ", problems)
                : $"The adapter finished with exit code {result.ExitCode}.";
        }
        else if (installed.Length == 0)
        {
            problem = AiAgentProblem.NoClients;
        }
        else if (installed.Any(c => c.IsRegistered))
        {
            // Some but not all installed clients registered gives Partial; clients that are not
            // installed are ignored here.
            problem = installed.All(c => c.IsRegistered) ? AiAgentProblem.None : AiAgentProblem.Partial;
        }
        else
        {
            // No installed client is registered, which is the expected result after unregister, so
            // this is not treated as a problem.
            problem = AiAgentProblem.None;
        }

        _log.Info("AiAgentCommand", "AI agent {Command}: {Clients}{Problem}",
            command, string.Join(", ", clients.Select(c => c.Client + "=" + c.State + (c.Changed ? " (changed)" : ""))),
            problem == AiAgentProblem.None ? "" : $"; {problem}: {message}");

        // The version and agent-mode flag are kept as reported; the Problem value does not change
        // them.
        return new AiAgentStatus(adapter, report.AdapterVersion, clients, problem, message,
            report.AgentMode);
    }

    /// <summary>
    /// Failure statuses carry no clients and no version, so IsAvailable is false for them.
    /// </summary>
    private static AiAgentStatus Failure(string adapter, AiAgentProblem problem, string message) =>
        new(adapter, null, Array.Empty<AiClientStatus>(), problem, message);

    private static AdapterReport? Parse(string stdout)
    {
        if (string.IsNullOrWhiteSpace(stdout))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<AdapterReport>(stdout, JsonOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Trailing commas are accepted so a slightly loose reply still parses.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { AllowTrailingCommas = true };

    /// <summary>
    /// The shape of the adapter's JSON reply; properties it does not define are ignored on read.
    /// </summary>
    private sealed class AdapterReport
    {
        [JsonPropertyName("cli")]
        public int Cli { get; set; }

        [JsonPropertyName("adapterVersion")]
        public string? AdapterVersion { get; set; }

        [JsonPropertyName("agentMode")]
        public bool AgentMode { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        [JsonPropertyName("clients")]
        public List<AiClientStatus>? Clients { get; set; }
    }
}
