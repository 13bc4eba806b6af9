/*
 * Finds an external adapter executable, runs it with one command word ("status", "register" or
 * "unregister") and turns the JSON it prints on standard output into an AiAgentStatus. Each public
 * call goes through RunAsync, which searches for the adapter afresh, starts it through the process
 * runner, parses the report and builds the status. A missing adapter, a start exception, a
 * cancelled run, unreadable output or a report carrying an error each become a status with a
 * problem and message, not an exception. The internal constructor lets the process runner, file
 * check and environment lookup be swapped out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Connect
{
    public sealed class AiAgentConnectionOptions
    {
        public IReadOnlyList<string> AdapterLocations { get; set; } = Array.Empty<string>();
        /// <summary>
        /// Passed unchanged to the runner on every call; the runner's Cancelled flag is what
        /// RunAsync reports as a timeout.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
        public IMcpLog Log { get; set; }
    }

    /// <summary>
    /// One entry of the adapter's "clients" array, filled by JSON deserialisation through the
    /// property names below.
    /// </summary>
    public sealed class AiClientStatus
    {
        [JsonPropertyName("client")] public string Client { get; set; } = "";
        [JsonPropertyName("installed")] public bool Installed { get; set; }
        [JsonPropertyName("state")] public string State { get; set; } = "";
        [JsonPropertyName("configPath")] public string ConfigPath { get; set; }
        [JsonPropertyName("registeredCommand")] public string RegisteredCommand { get; set; }
        [JsonPropertyName("changed")] public bool Changed { get; set; }
        [JsonPropertyName("clientRunning")] public bool ClientRunning { get; set; }
        [JsonPropertyName("error")] public string Error { get; set; }

        /// <summary>
        /// Exact, case-sensitive comparison, so a state of "Registered" counts as not registered.
        /// </summary>
        [JsonIgnore] public bool IsRegistered => State == "registered";
    }

    public sealed class AiAgentStatus
    {
        /// <summary>
        /// agentMode defaults to false, so statuses built by Failure always report false.
        /// </summary>
        internal AiAgentStatus(string adapterPath, string adapterVersion,
            IReadOnlyList<AiClientStatus> clients, AiAgentProblem problem, string message,
            bool agentMode = false)
        {
            AdapterPath = adapterPath;
            AgentMode = agentMode;
            AdapterVersion = adapterVersion;
            Clients = clients;
            Problem = problem;
            Message = message;
        }

        public string AdapterPath { get; }

        public bool AgentMode { get; }

        public string AdapterVersion { get; }

        /// <summary>
        /// Empty on every failure path; on a refused report it holds only the clients that carried
        /// an error.
        /// </summary>
        public IReadOnlyList<AiClientStatus> Clients { get; }

        /// <summary>False when the Adapter is missing, failed or timed out, or no
        /// client is installed.</summary>
        public bool IsAvailable => AdapterPath != null
                                   && Problem != AiAgentProblem.Failed
                                   && Problem != AiAgentProblem.AdapterNotFound
                                   && Problem != AiAgentProblem.Timeout
                                   && Clients.Any(c => c.Installed);

        /// <summary>Every client that is installed is registered.</summary>
        public bool IsOn => Clients.Any(c => c.Installed)
                            && Clients.Where(c => c.Installed).All(c => c.IsRegistered);

        /// <summary>A client changed while open: it must restart to pick it up.</summary>
        public bool NeedsRestart => Clients.Any(c => c.Changed && c.ClientRunning);

        /// <summary>The installed clients that are registered.</summary>
        public IReadOnlyList<string> ConnectedClients =>
            Clients.Where(c => c.Installed && c.IsRegistered).Select(c => c.Client).ToArray();

        public AiAgentProblem Problem { get; }

        public string Message { get; }
    }

    public sealed class AiAgentConnection
    {
        /// <summary>
        /// Used both when a configured location names a folder and for the Program Files fallback
        /// path.
        /// </summary>
        public const string AdapterFileName = "Lormetra.Mcp.Adapter.exe";

        private readonly AiAgentConnectionOptions _options;
        private readonly IProcessRunner _runner;
        private readonly Func<string, bool> _fileExists;
        private readonly Func<string, string> _getVariable;
        private readonly McpLogger _log;

        /// <summary>
        /// Wires in the real process runner, File.Exists and Environment.GetEnvironmentVariable.
        /// </summary>
        public AiAgentConnection(AiAgentConnectionOptions options)
            : this(options, new SystemProcessRunner(), File.Exists, Environment.GetEnvironmentVariable)
        {
        }

        internal AiAgentConnection(AiAgentConnectionOptions options, IProcessRunner runner,
            Func<string, bool> fileExists, Func<string, string> getVariable)
        {
            // Only options is checked for null; the runner and delegates are stored as given.
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _runner = runner;
            _fileExists = fileExists;
            _getVariable = getVariable;
            _log = new McpLogger(options.Log);
        }

        /// <summary>
        /// Each of these three calls runs a separate adapter process with its own timeout and
        /// returns a fresh status.
        /// </summary>
        public Task<AiAgentStatus> GetStatusAsync(CancellationToken cancellationToken = default)
        {
            return RunAsync("status", cancellationToken);
        }

        public Task<AiAgentStatus> EnableAsync(CancellationToken cancellationToken = default)
        {
            return RunAsync("register", cancellationToken);
        }

        public Task<AiAgentStatus> DisableAsync(CancellationToken cancellationToken = default)
        {
            return RunAsync("unregister", cancellationToken);
        }

        /// <summary>The first existing Adapter location, override first.</summary>
        public string FindAdapter()
        {
            // Candidates is lazy, so once one path exists the later ones are neither built nor
            // checked; null when none exists.
            return Candidates().FirstOrDefault(_fileExists);
        }

        private IEnumerable<string> Candidates()
        {
            // 1. Explicit override.
            var explicitLocation = _getVariable("LORMETRA_MCP_ADAPTER_PATH");
            // An empty variable counts as unset, while whitespace-only configured locations are
            // skipped below.
            if (!string.IsNullOrEmpty(explicitLocation))
            {
                yield return AsFile(explicitLocation);
            }

            // 2. Configured locations.
            foreach (var location in _options.AdapterLocations.Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                yield return AsFile(location);
            }

            // 3. Installer-placed fallback.
            var programFiles = _getVariable("ProgramFiles");
            if (!string.IsNullOrEmpty(programFiles))
            {
                // With ProgramFiles set to C:\Program Files this yields C:\Program
                // Files\Lormetra\Mcp\Lormetra.Mcp.Adapter.exe.
                yield return Path.Combine(programFiles, "Lormetra", "Mcp", AdapterFileName);
            }
        }

        /// <summary>
        /// A location ending in .exe is taken as the file itself; anything else is treated as a
        /// folder holding AdapterFileName, e.g. "C:\Tools" becomes
        /// "C:\Tools\Lormetra.Mcp.Adapter.exe".
        /// </summary>
        private static string AsFile(string location)
        {
            // The suffix test ignores case, so a path ending in .EXE is also taken as the file.
            return location.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? location
                : Path.Combine(location, AdapterFileName);
        }

        private async Task<AiAgentStatus> RunAsync(string command, CancellationToken cancellationToken)
        {
            var adapter = FindAdapter();
            // AdapterPath stays null here, which alone makes IsAvailable false.
            if (adapter == null)
            {
                return Failure(null, AiAgentProblem.AdapterNotFound,
                    "The MCP Adapter is not present in this installation.");
            }

            ProcessRunResult result;
            try
            {
                // Any exception from starting the process, including cancellation thrown by the
                // runner, is reported as Failed rather than propagated.
                result = await _runner.RunAsync(adapter, command, _options.Timeout, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                return Failure(adapter, AiAgentProblem.Failed,
                    "The MCP Adapter could not be started: " + exception.Message);
            }

            if (result.Cancelled)
            {
                return Failure(adapter, AiAgentProblem.Timeout, "The MCP Adapter timed out.");
            }

            // Parse returns null for empty or whitespace output and for invalid JSON; the exit
            // code and both streams are logged so the raw answer is kept.
            var report = Parse(result.StandardOutput);
            if (report == null)
            {
                _log.Warning($"adapter {command}: exit={result.ExitCode} stdout={result.StandardOutput} stderr={result.StandardError}");
                return Failure(adapter, AiAgentProblem.Failed,
                    "The MCP Adapter returned an unreadable answer (exit " + result.ExitCode + ").");
            }

            // A report without a clients array is treated as having none, here and in the statuses
            // built below.
            _log.Info($"adapter {command}: version={report.AdapterVersion} agentMode={report.AgentMode} " +
                      $"clients={string.Join(",", (report.Clients ?? new List<AiClientStatus>()).Select(c => c.Client + "=" + c.State + (c.Changed ? " (changed)" : "")))}");

            // A report carrying an error is classed as Failed, which makes
            // IsAvailable false even if clients are listed.
            if (!string.IsNullOrEmpty(report.Error))
            {
                var failedClients = (report.Clients ?? new List<AiClientStatus>())
                    .Where(c => !string.IsNullOrEmpty(c.Error)).ToArray();
                // With a report error "x" and clients A (error "locked") and B (no error), detail
                // is "A: locked" and only A goes into the status; with no client errors, detail is
                // "x" and the list is empty.
                var detail = failedClients.Length == 0
                    ? report.Error
                    : string.Join(" | ", failedClients.Select(c => c.Client + ": " + c.Error));
                _log.Warning($"adapter {command}: refused: {detail}");
                return new AiAgentStatus(adapter, report.AdapterVersion, failedClients,
                    AiAgentProblem.Failed, detail, report.AgentMode);
            }

            // Success: Problem is None and Message is null.
            return new AiAgentStatus(adapter, report.AdapterVersion,
                report.Clients ?? new List<AiClientStatus>(), AiAgentProblem.None, null, report.AgentMode);
        }

        /// <summary>
        /// Failure statuses carry no version and no clients, so IsOn and IsAvailable are both
        /// false.
        /// </summary>
        private static AiAgentStatus Failure(string adapter, AiAgentProblem problem, string message)
        {
            return new AiAgentStatus(adapter, null, Array.Empty<AiClientStatus>(), problem, message);
        }

        /// <summary>
        /// Trailing commas in the adapter's JSON are accepted; property names still match
        /// case-sensitively through the attributes.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Top-level shape of the adapter's JSON report.
        /// </summary>
        private sealed class AdapterReport
        {
            [JsonPropertyName("cli")] public int Cli { get; set; }
            [JsonPropertyName("adapterVersion")] public string AdapterVersion { get; set; }
            [JsonPropertyName("agentMode")] public bool AgentMode { get; set; }
            [JsonPropertyName("clients")] public List<AiClientStatus> Clients { get; set; }
            [JsonPropertyName("error")] public string Error { get; set; }
        }

        private static AdapterReport Parse(string stdout)
        {
            if (string.IsNullOrWhiteSpace(stdout))
            {
                return null;
            }

            try
            {
                // A JSON literal null deserialises to null and is treated like unreadable output.
                return JsonSerializer.Deserialize<AdapterReport>(stdout, JsonOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
