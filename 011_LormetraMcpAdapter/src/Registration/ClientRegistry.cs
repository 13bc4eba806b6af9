using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lormetra.Mcp.Adapter.Registration;

/// <summary>What one client's configuration says, or was made to say, about this server.</summary>
internal sealed record ClientReport(AiClientKind Client, RegistrationState State, bool Installed, string ConfigPath,
    string? RegisteredCommand, bool Changed, bool ClientRunning, string? Error)
{
    /// <summary>The client as <c>status --json</c> names it: claudeDesktop, claudeCode, antigravity.</summary>
    public string ClientName => char.ToLowerInvariant(Client.ToString()[0]) + Client.ToString()[1..];

    public string StateName => char.ToLowerInvariant(State.ToString()[0]) + State.ToString()[1..];
}

/// <summary>
/// Reads and writes the MCP server entry <c>lormetra</c> in the configuration file of each AI
/// client on this machine. Every other entry and setting of the file stays as it was.
/// </summary>
internal sealed class ClientRegistry
{
    public const string ServerName = "lormetra";

    private static readonly UTF8Encoding Utf8NoBom = new(false);

    private readonly string _adapterPath;
    private readonly string _appData;
    private readonly string _home;
    private readonly Func<AiClientKind, bool> _isRunning;

    /// <param name="appData">The roaming application data folder (Claude Desktop keeps its settings there).</param>
    /// <param name="home">The user's home folder (Claude Code and Antigravity).</param>
    public ClientRegistry(string adapterPath, string appData, string home, Func<AiClientKind, bool> isRunning)
    {
        _adapterPath = adapterPath;
        _appData = appData;
        _home = home;
        _isRunning = isRunning;
    }

    public IReadOnlyList<ClientReport> Run(RegistrationCommand command, bool dryRun) =>
        [.. Enum.GetValues<AiClientKind>().Select(client => Run(client, command, dryRun))];

    private ClientReport Run(AiClientKind client, RegistrationCommand command, bool dryRun)
    {
        var (installMarker, configPath) = Locate(client);
        var running = _isRunning(client);
        if (!Directory.Exists(installMarker) && !File.Exists(configPath))
            return new ClientReport(client, RegistrationState.NotInstalled, false, configPath, null, false, running, null);

        JsonObject config;
        try
        {
            config = File.Exists(configPath)
                ? JsonNode.Parse(File.ReadAllText(configPath, Encoding.UTF8), documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }) as JsonObject
                  ?? throw new JsonException("the file does not hold a JSON object")
                : new JsonObject();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            // A configuration that cannot be read is never overwritten.
            return new ClientReport(client, RegistrationState.Error, true, configPath, null, false, running,
                $"The configuration {configPath} could not be read: {error.Message}");
        }

        var servers = config["mcpServers"] as JsonObject;
        var registered = (servers?[ServerName] as JsonObject)?["command"] is JsonValue entry && entry.TryGetValue<string>(out var text) ? text : null;
        var state = State(registered);
        var changed = false;
        if (command == RegistrationCommand.Register && state != RegistrationState.Registered)
        {
            if (servers is null) config["mcpServers"] = servers = new JsonObject();
            servers[ServerName] = new JsonObject { ["command"] = _adapterPath, ["args"] = new JsonArray() };
            (changed, registered, state) = (true, _adapterPath, RegistrationState.Registered);
        }
        else if (command == RegistrationCommand.Unregister && state == RegistrationState.Registered)
        {
            // Only our own entry is taken out; one of our name that points elsewhere is someone else's.
            servers!.Remove(ServerName);
            (changed, registered, state) = (true, null, RegistrationState.NotRegistered);
        }

        if (changed && !dryRun)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
                var temp = configPath + ".lormetra.tmp";
                File.WriteAllText(temp, config.ToJsonString(new JsonSerializerOptions { WriteIndented = true }), Utf8NoBom);
                File.Move(temp, configPath, true);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                return new ClientReport(client, RegistrationState.Error, true, configPath, null, false, running,
                    $"The configuration {configPath} could not be written: {error.Message}");
            }
        }
        return new ClientReport(client, state, true, configPath, registered, changed, running, null);
    }

    private RegistrationState State(string? registeredCommand) =>
        registeredCommand is null ? RegistrationState.NotRegistered
        : string.Equals(Path.GetFullPath(registeredCommand), Path.GetFullPath(_adapterPath), OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)
            ? RegistrationState.Registered
            : RegistrationState.RegisteredOther;

    /// <summary>The folder whose presence says the client is installed, and its configuration file.</summary>
    private (string InstallMarker, string ConfigPath) Locate(AiClientKind client) => client switch
    {
        AiClientKind.ClaudeDesktop => (Path.Combine(_appData, "Claude"), Path.Combine(_appData, "Claude", "claude_desktop_config.json")),
        AiClientKind.ClaudeCode => (Path.Combine(_home, ".claude"), Path.Combine(_home, ".claude.json")),
        _ => (Path.Combine(_home, ".gemini", "antigravity"), Path.Combine(_home, ".gemini", "antigravity", "mcp_config.json")),
    };

    /// <summary>The process names of a running client.</summary>
    public static string[] ProcessNames(AiClientKind client) => client switch
    {
        AiClientKind.ClaudeDesktop => ["Claude"],
        AiClientKind.ClaudeCode => ["claude"],
        _ => ["Antigravity"],
    };
}
