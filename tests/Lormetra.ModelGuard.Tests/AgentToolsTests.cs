using System.Text.Json;
using Lormetra.Licensing;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;
using Lormetra.ModelGuard.Core.AgentRead;
using Lormetra.ModelGuard.Mcp;
using RevitStandIn;

namespace Lormetra.ModelGuard.Tests;

/// <summary>
/// The four agent tools as ModelGuardMcpServer registers them: a read model over the loaded
/// configuration and the licence state.
/// </summary>
public class AgentToolsTests
{
    private sealed class Context : McpToolContext;

    private static IReadOnlyList<IMcpTool> Tools(Sandbox sandbox, Func<LicenseInfo> license) =>
        ModelGuardTools.CreateAll(new ModelGuardReadModel(new ModelGuardReadSource(
            sandbox.Configuration, new NamedUser(@"OFFICE\bim.manager"), license, "1.0.0", "2025")));

    /// <summary>
    /// Finds the tool by name and runs PrepareArguments on the parsed JSON, then Execute. Single
    /// throws if the name is missing or appears twice.
    /// </summary>
    private static ToolCallResult Call(IReadOnlyList<IMcpTool> tools, string name, string arguments = "{}")
    {
        var tool = tools.Single(t => t.Definition.Name == name);
        return tool.Execute(tool.PrepareArguments(JsonDocument.Parse(arguments).RootElement), new Context());
    }

    /// <summary>
    /// Throws if the result has no structured content.
    /// </summary>
    private static JsonElement Data(ToolCallResult result) => result.StructuredContent!.Value;

    [Fact]
    public void Over_the_pipe_status_answers_without_a_licence_and_the_other_tools_refuse()
    {
        using var sandbox = new Sandbox();
        sandbox.Configuration.Load();
        // The status and refusals below expect this manager's state to be inactive after
        // Initialize.
        using var licensing = new LicenseManager("lormetra-modelguard-tests", "http://127.0.0.1:9");
        licensing.Initialize();
        var state = licensing.State;
        // The licence callback turns the captured LicenseManager state into the LicenseInfo the
        // read model checks.
        var model = new ModelGuardReadModel(new ModelGuardReadSource(sandbox.Configuration, new NamedUser(@"OFFICE\bim.manager"),
            () => LicenseInfo.Create(state.IsLicensed, state.Status.ToString(), state.IsTrial, state.IsSubscription, state.DaysLeft, state.ExpiresAt),
            "1.0.0", "2025"));
        // As ModelGuardMcpServer.Start joins it, on the host stand-in; a thread plays the host's idle pass.
        Environment.SetEnvironmentVariable("LORMETRA_MCP_STATE_DIR", sandbox.Root);
        // The state folder named above now holds an agent-mode file with enabled set to true.
        File.WriteAllText(Path.Combine(sandbox.Root, "agent-mode.json"), """{ "enabled": true, "changedAt": "2026-01-01T00:00:00.000+00:00" }""");
        var session = new HostSession { Output = _ => { } };
        var host = McpRevitHost.Create(session.UIControlledApplication, new McpHostOptions("modelguard", "Lormetra.ModelGuard", "1.0.0") { AllowViewTempTool = false });
        ModelGuardTools.Register(host, model);
        host.Start();
        var stop = false;
        // Calls PumpIdle every 5 ms until stop is set. As a background thread it cannot keep the
        // test process alive.
        var pump = new Thread(() => { while (!stop) { session.PumpIdle(); Thread.Sleep(5); } }) { IsBackground = true };
        pump.Start();
        try
        {
            using var client = PipeClient.Hello(host.PipeName);
            var status = client.CallTool(ModelGuardToolNames.GetStatus, new { }).GetProperty("result");
            Assert.False(status.GetProperty("isError").GetBoolean());
            var data = status.GetProperty("structuredContent");
            Assert.Equal("Connected", data.GetProperty("connectionState").GetString());
            // The version and the admin flag come from the sandbox's configuration. policiesActive
            // is false because the licence is not active, and the reason says so.
            Assert.Equal(3, data.GetProperty("configurationVersion").GetInt32());
            Assert.True(data.GetProperty("isAdministrator").GetBoolean());
            Assert.False(data.GetProperty("policiesActive").GetBoolean());
            Assert.Contains("license is not active", data.GetProperty("policiesInactiveReason").GetString());

            foreach (var (name, arguments) in new (string, object)[]
                     {
                         ("modelguard_list_policies", new { }),
                         ("modelguard_get_policy", new { policyId = "explode-cad" }),
                         ("modelguard_explain_action", new { action = "explode_cad" }),
                     })
            {
                // Each of the other tools gives an error result naming the inactive licence, not a
                // failed call.
                var refused = client.CallTool(name, arguments).GetProperty("result");
                Assert.True(refused.GetProperty("isError").GetBoolean());
                Assert.Contains("license is not active", refused.GetProperty("content")[0].GetProperty("text").GetString());
            }
        }
        finally
        {
            // Runs even when an assertion fails, so the host stops and the pump thread ends before
            // the test returns.
            host.Stop();
            stop = true;
            pump.Join();
        }
    }

    [Fact]
    public void Behind_the_gate_an_unconnected_machine_has_no_rules_and_unknown_ids_are_refused()
    {
        using var sandbox = new Sandbox();
        // With the connection cleared, Load reports NotConfigured. With a valid licence the rule
        // tools still answer but report themselves unavailable.
        sandbox.Connection.Clear();
        sandbox.Configuration.Load();
        var tools = Tools(sandbox, () => LicenseInfo.Create(true, "Trial", true, false, 10, null));

        var policy = Data(Call(tools, "modelguard_get_policy", """{"policyId":"explode-cad"}"""));
        Assert.False(policy.GetProperty("available").GetBoolean());
        Assert.Contains("No configuration is loaded", policy.GetProperty("reason").GetString());
        Assert.False(Data(Call(tools, "modelguard_list_policies")).GetProperty("available").GetBoolean());
        Assert.Equal("NotConfigured", Data(Call(tools, ModelGuardToolNames.GetStatus)).GetProperty("connectionState").GetString());

        // Unknown ids are refused with a text message and not with structured data.
        Assert.Contains("Unknown policy", Call(tools, "modelguard_get_policy", """{"policyId":"nope"}""").Content[0].Text);
        Assert.Contains("Unknown action", Call(tools, "modelguard_explain_action", """{"action":"nope"}""").Content[0].Text);
    }

    [Fact]
    public void Without_a_readable_configuration_the_rules_are_hidden()
    {
        // The sandbox gets unreadable content, and Load then ends in SafeMode. list_policies still
        // succeeds, but it reports the rules unavailable with a reason that mentions safe mode.
        using var sandbox = new Sandbox("{ not json");
        sandbox.Configuration.Load();
        var tools = Tools(sandbox, () => LicenseInfo.Create(true, "Trial", true, false, 10, null));

        var rules = Call(tools, "modelguard_list_policies");
        Assert.False(rules.IsError);
        Assert.False(Data(rules).GetProperty("available").GetBoolean());
        Assert.Contains("safe mode", Data(rules).GetProperty("reason").GetString());
        var status = Data(Call(tools, ModelGuardToolNames.GetStatus));
        Assert.Equal("SafeMode", status.GetProperty("connectionState").GetString());
        Assert.False(status.GetProperty("policiesActive").GetBoolean());
    }
}
