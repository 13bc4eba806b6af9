using System.Text.Json.Nodes;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Adapter.Registration;

/// <summary>
/// The command line <c>status|register|unregister [--json] [--dry-run]</c> that the Agent Mode
/// button runs: it connects the AI clients to this adapter (or takes it out again) and switches the
/// Agent Mode flag with it. With <c>--json</c> the one report line is what <c>AiAgentConnection</c> reads.
/// </summary>
internal static class RegistrationCli
{
    /// <summary>The version of the report's shape.</summary>
    public const int Version = 1;

    public static bool IsCommand(string[] args) => args.Length > 0 && args[0] is "status" or "register" or "unregister";

    /// <returns>The exit code: 0, or 1 when something could not be done.</returns>
    public static int Run(string[] args, ClientRegistry registry, AgentModeFile agentMode, Func<DateTimeOffset> now, TextWriter output)
    {
        var command = args[0] switch
        {
            "register" => RegistrationCommand.Register,
            "unregister" => RegistrationCommand.Unregister,
            _ => RegistrationCommand.Status,
        };
        var json = args.Contains("--json");
        var dryRun = args.Contains("--dry-run");
        var clients = registry.Run(command, dryRun);

        string? error = null;
        if (!dryRun && command != RegistrationCommand.Status)
        {
            // Agent Mode is on while a client is connected to the adapter; unregister turns it off.
            var on = command == RegistrationCommand.Register && clients.Any(c => c.State == RegistrationState.Registered);
            try
            {
                agentMode.Write(on, now());
            }
            catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
            {
                error = $"Agent Mode could not be switched in {agentMode.FilePath}: {failure.Message}";
            }
        }
        var failed = error is not null || clients.Any(c => c.Error is not null);

        if (json)
        {
            output.WriteLine(new JsonObject
            {
                ["cli"] = Version,
                ["adapterVersion"] = McpVersion.Product,
                ["agentMode"] = agentMode.IsEnabled(),
                ["error"] = error,
                ["clients"] = new JsonArray([.. clients.Select(c => (JsonNode)new JsonObject
                {
                    ["client"] = c.ClientName,
                    ["state"] = c.StateName,
                    ["installed"] = c.Installed,
                    ["configPath"] = c.ConfigPath,
                    ["registeredCommand"] = c.RegisteredCommand,
                    ["changed"] = c.Changed,
                    ["clientRunning"] = c.ClientRunning,
                    ["error"] = c.Error,
                })]),
            }.ToJsonString());
        }
        else
        {
            output.WriteLine($"Lormetra.Mcp.Adapter {McpVersion.Product}, Agent Mode {(agentMode.IsEnabled() ? "on" : "off")}{(dryRun ? " (dry run: nothing written)" : "")}");
            foreach (var c in clients)
                output.WriteLine($"  {c.ClientName}: {c.StateName}{(c.Changed ? " (changed)" : "")}{(c.ClientRunning && c.Changed ? ", restart it" : "")} - {c.ConfigPath}{(c.Error is null ? "" : " - " + c.Error)}");
            if (error is not null) output.WriteLine(error);
        }
        return failed ? 1 : 0;
    }
}
