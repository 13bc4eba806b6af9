/*
 * Starts the ModelGuard AI agent server inside Revit. It builds a host, wires a read model over
 * the configuration, authorization and license services, registers the checked read-only tools and
 * then starts the host. On any failure it logs the error, stops the partly built host and returns
 * null, so the add-in runs on without the server.
 */
using System;
using App.Updates;
using Autodesk.Revit.UI;
using Lormetra.Licensing;
using Lormetra.Mcp.Hosting;
using Lormetra.ModelGuard.Core.AgentRead;

namespace Lormetra.ModelGuard.Mcp.Hosting
{
    internal static class ModelGuardMcpServer
    {
        public static McpHost Start(UIControlledApplication application)
        {
            McpHost mcpHost = null;
            McpHost result;
            try
            {
                Version version = typeof(ModelGuardMcpServer).Assembly.GetName().Version;
                McpHostOptions mcpHostOptions = new McpHostOptions("modelguard", "Lormetra.ModelGuard", (version != null) ? version.ToString(3) : "unknown");
                mcpHostOptions.AllowViewTempTool = false;
                mcpHost = global::Lormetra.Mcp.Revit.McpRevitHost.Create(application, mcpHostOptions);
                LicenseManager licensing = Host.GetService<LicenseManager>();
                // The license lambda reads licensing.State on each call, so tools see the current
                // license rather than the one at startup.
                ModelGuardReadModel model = new ModelGuardReadModel(new ModelGuardReadSource(Host.GetService<ConfigurationService>(), Host.GetService<IAuthorizationService>(), () => ModelGuardMcpServer.ToLicenseInfo(licensing.State), AddInApplication.GetPluginVersion(), Host.RevitVersion));
                // Registration comes before Start, so a tool refused by the guard throws here and
                // the host is never started.
                ModelGuardTools.Register(mcpHost, model);
                mcpHost.Start();
                result = mcpHost;
            }
            catch (Exception ex)
            {
                // The null check covers a failure that happens before Create has returned a host.
                mcpHost?.Stop();
                ErrorReporter.GetLogger().Error(ex, "AI agent server could not start; ModelGuard works without it");
                result = null;
            }
            return result;
        }

        private static LicenseInfo ToLicenseInfo(LicenseState state)
        {
            return LicenseInfo.Create(state.IsLicensed, state.Status.ToString(), state.IsTrial, state.IsSubscription, state.DaysLeft, state.ExpiresAt);
        }
    }
}
