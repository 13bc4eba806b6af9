using System.Text.Json;
using Lormetra.Licensing;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;
using Lormetra.ModelGuard.Core.AgentRead;
using Lormetra.ModelGuard.Mcp;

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

    private static ToolCallResult Call(IReadOnlyList<IMcpTool> tools, string name, string arguments = "{}")
    {
        var tool = tools.Single(t => t.Definition.Name == name);
        return tool.Execute(tool.PrepareArguments(JsonDocument.Parse(arguments).RootElement), new Context());
    }

    private static JsonElement Data(ToolCallResult result) => result.StructuredContent!.Value;

    [Fact]
    public void Status_answers_without_a_licence_and_the_other_tools_refuse()
    {
        using var sandbox = new Sandbox();
        sandbox.Configuration.Load();
        using var licensing = new LicenseManager("lormetra-modelguard-tests", "http://127.0.0.1:9");
        licensing.Initialize();
        var state = licensing.State;
        var tools = Tools(sandbox, () => LicenseInfo.Create(state.IsLicensed, state.Status.ToString(), state.IsTrial,
            state.IsSubscription, state.DaysLeft, state.ExpiresAt));
        foreach (var tool in tools) ReadOnlyToolGuard.Verify(tool);

        var status = Call(tools, ModelGuardToolNames.GetStatus);
        Assert.False(status.IsError);
        Assert.Equal("Connected", Data(status).GetProperty("connectionState").GetString());
        Assert.Equal(3, Data(status).GetProperty("configurationVersion").GetInt32());
        Assert.True(Data(status).GetProperty("isAdministrator").GetBoolean());
        Assert.False(Data(status).GetProperty("policiesActive").GetBoolean());
        Assert.Contains("license is not active", Data(status).GetProperty("policiesInactiveReason").GetString());

        foreach (var (name, arguments) in new[]
                 {
                     ("modelguard_list_policies", "{}"),
                     ("modelguard_get_policy", """{"policyId":"explode-cad"}"""),
                     ("modelguard_explain_action", """{"action":"explode_cad"}"""),
                 })
        {
            var refused = Call(tools, name, arguments);
            Assert.True(refused.IsError);
            Assert.Contains("license is not active", refused.Content[0].Text);
        }
    }

    [Fact]
    public void Behind_the_gate_an_unconnected_machine_has_no_rules_and_unknown_ids_are_refused()
    {
        using var sandbox = new Sandbox();
        sandbox.Connection.Clear();
        sandbox.Configuration.Load();
        var tools = Tools(sandbox, () => LicenseInfo.Create(true, "Trial", true, false, 10, null));

        var policy = Data(Call(tools, "modelguard_get_policy", """{"policyId":"explode-cad"}"""));
        Assert.False(policy.GetProperty("available").GetBoolean());
        Assert.Contains("No configuration is loaded", policy.GetProperty("reason").GetString());
        Assert.False(Data(Call(tools, "modelguard_list_policies")).GetProperty("available").GetBoolean());
        Assert.Equal("NotConfigured", Data(Call(tools, ModelGuardToolNames.GetStatus)).GetProperty("connectionState").GetString());

        Assert.Contains("Unknown policy", Call(tools, "modelguard_get_policy", """{"policyId":"nope"}""").Content[0].Text);
        Assert.Contains("Unknown action", Call(tools, "modelguard_explain_action", """{"action":"nope"}""").Content[0].Text);
    }

    [Fact]
    public void Without_a_readable_configuration_the_rules_are_hidden()
    {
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
