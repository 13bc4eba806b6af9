/*
 * Defines the four read-only ModelGuard tools an AI agent can call and registers them on an MCP
 * host. Register creates the tools, has ReadOnlyToolGuard check each one and compares their count
 * with the approved names before adding any of them. A single refusal therefore leaves the host
 * with no ModelGuard tools. Each tool derives from ReadOnlyModelTool, which checks the license
 * before running the tool body and turns a briefly unavailable snapshot into an error result. Each
 * tool then reads the model and returns a short text summary along with the structured result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using AccessPolicy;
using App.Updates;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;
using Lormetra.ModelGuard.Core.AgentRead;

namespace Lormetra.ModelGuard.Mcp
{
    public static class ModelGuardTools
    {
        public static IReadOnlyList<IMcpTool> CreateAll(IModelGuardReadModel model)
        {
            // The list order sets the order in which the tools are checked and added.
            return new System.Collections.ObjectModel.ReadOnlyCollection<IMcpTool>(new IMcpTool[]
            {
                new GetStatusTool(model),
                new ListPoliciesTool(model),
                new GetPolicyTool(model),
                new ExplainActionTool(model)
            });
        }

        public static void Register(McpHost host, IModelGuardReadModel model)
        {
            IReadOnlyList<IMcpTool> readOnlyTools = ModelGuardTools.CreateAll(model);
            foreach (IMcpTool tool in readOnlyTools)
            {
                ReadOnlyToolGuard.Verify(tool);
            }
            // Guards the count: for example, three created tools against four approved names
            // throws, even though each of the three passed Verify.
            if (readOnlyTools.Count != ModelGuardToolNames.Allowed.Count)
            {
                throw new InvalidOperationException("The AI tools of ModelGuard do not match the approved list (Lormetra.Mcp D-48); the AI server is not started.");
            }
            // Tools are added only after every check has passed.
            foreach (IMcpTool tool in readOnlyTools)
            {
                host.AddTool(tool);
            }
        }
    }

    /// <summary>
    /// Argument type for tools that take no input; their input schema is an empty object.
    /// </summary>
    public sealed class NoArguments
    {
    }

    public sealed class PolicyArguments
    {
        /// <summary>
        /// With JsonRequired, System.Text.Json throws when the JSON lacks policyId; the
        /// empty-string default applies only when the object is built in code.
        /// </summary>
        [JsonPropertyName("policyId")]
        [JsonRequired]
        public string PolicyId { get; set; } = string.Empty;
    }

    public sealed class ActionArguments
    {
        /// <summary>
        /// Required in the same way as policyId: JSON without "action" fails to deserialize.
        /// </summary>
        [JsonPropertyName("action")]
        [JsonRequired]
        public string Action { get; set; } = string.Empty;
    }

    /// <summary>
    /// Base of the ModelGuard tools: it fixes the annotations in the definition, holds the read
    /// model and routes every call through the license check in Execute.
    /// </summary>
    public abstract class ReadOnlyModelTool<TArguments> : McpTool<TArguments> where TArguments : class
    {
        private readonly IModelGuardReadModel _model;
        private readonly bool _worksWithoutLicense;

        /// <summary>
        /// The annotations and the remaining definition arguments are set here rather than by
        /// subclasses, so all four tools share them; ReadOnlyToolGuard checks the resulting
        /// definition.
        /// </summary>
        protected ReadOnlyModelTool(string name, string title, string description, string inputSchema, IModelGuardReadModel model, bool worksWithoutLicense = false) : base(new ToolDefinition(name, title, description, inputSchema, new ToolAnnotations(true, false, true), null, false))
        {
            this._model = model;
            this._worksWithoutLicense = worksWithoutLicense;
        }

        protected IModelGuardReadModel Model
        {
            get
            {
                return this._model;
            }
        }

        /// <summary>
        /// Sealed, so a subclass cannot replace the license check; it supplies Run instead.
        /// </summary>
        protected sealed override ToolCallResult Execute(TArguments arguments, McpToolContext context)
        {
            ToolCallResult toolCallResult;
            try
            {
                // A tool built with worksWithoutLicense true skips the check. Of the four, only
                // GetStatusTool does, so status stays readable while the license is inactive.
                if (!this._worksWithoutLicense)
                {
                    LicenseInfo liceinfo = this._model.GetLicense();
                    if (!liceinfo.Licensed)
                    {
                        // The license is read once per call, before Run.
                        return ToolCallResult.Error("ModelGuard license is not active (status: " + liceinfo.Status + "). Ask the user to open ModelGuard in Revit (Shift + click on the ModelGuard button) to start a trial or activate a license. You cannot do this for them.");
                    }
                }
                toolCallResult = this.Run(arguments);
            }
            catch (SnapshotUnavailableException ex)
            {
                // Only SnapshotUnavailableException becomes an error result; any other exception
                // leaves Execute.
                toolCallResult = ToolCallResult.Error(ex.Message);
            }
            return toolCallResult;
        }

        protected abstract ToolCallResult Run(TArguments arguments);
    }

    public sealed class GetStatusTool : ReadOnlyModelTool<NoArguments>
    {
        /// <summary>
        /// Passes true for worksWithoutLicense, because this tool is the one that reports an
        /// inactive license.
        /// </summary>
        public GetStatusTool(IModelGuardReadModel model) : base("modelguard_get_status", "ModelGuard status", "State of Lormetra.ModelGuard on this computer: connection to the shared configuration (Connected, CachedConfiguration, SafeMode, NotConfigured), whether policies are enforced in Revit right now and, if not, why (no license, safe mode, not connected), the configuration id and version, whether the current user is an administrator, versions, and the license state. Use it first to explain why ModelGuard does or does not act. Read-only: an AI agent cannot change policies, administrators, the connection or the log, and cannot answer a justification request for the user.", "{\"type\":\"object\",\"properties\":{}}", model, true)
        {
        }

        protected override ToolCallResult Run(NoArguments arguments)
        {
            StatusResult statusResult = base.Model.GetStatus();
            StringBuilder stringBuilder = new StringBuilder();
            // The text starts, for example, "ModelGuard 2.5.1 in Revit 2024. ", followed by the
            // connection meaning and the notes below; the structured StatusResult goes with it.
            stringBuilder.Append("ModelGuard ").Append(statusResult.PluginVersion).Append(" in Revit ").Append(statusResult.RevitVersion).Append(". ");
            stringBuilder.Append(statusResult.ConnectionMeaning);
            if (statusResult.PoliciesActive)
            {
                stringBuilder.Append(" Policies are enforced.");
            }
            if (!statusResult.License.Licensed)
            {
                // Appended whenever the license is inactive, whatever PoliciesActive says.
                stringBuilder.Append(" The ModelGuard license is not active (").Append(statusResult.License.Status).Append("), so policies are not enforced and the other ModelGuard tools are unavailable.");
            }
            return ToolCallResult.Structured<StatusResult>(stringBuilder.ToString(), statusResult);
        }
    }

    public sealed class ListPoliciesTool : ReadOnlyModelTool<NoArguments>
    {
        public ListPoliciesTool(IModelGuardReadModel model) : base("modelguard_list_policies", "ModelGuard rules", "The rules ModelGuard applies to Revit users, as the Rules section of the plugin window shows them: for every policy its id, name, description, mode (Disabled = allowed, Justify = allowed after confirmation, StrictBlock = not allowed), the effect in words and, for Justify, whether a reason is required and how long it must be. The same for every user, administrators included. Not shown: notification texts, approved folders, presets, administrators, the log. Read-only: policies can be changed only by an administrator in the plugin window, never by an AI agent.", "{\"type\":\"object\",\"properties\":{}}", model, false)
        {
        }

        protected override ToolCallResult Run(NoArguments arguments)
        {
            RulesResult rulesResult = base.Model.GetRules();
            if (!rulesResult.Available)
            {
                // When the rules can't be read, the reason becomes the text, and the structured
                // result is still returned as a normal result, not an error.
                return ToolCallResult.Structured<RulesResult>(rulesResult.Reason, rulesResult);
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(rulesResult.Policies.Count).Append(" policies. ");
            foreach (RuleItem ruleItem in rulesResult.Policies)
            {
                stringBuilder.Append(ruleItem.Name).Append(": ").Append(ruleItem.Effect).Append("; ");
            }
            // Trailing separators are trimmed: "2 policies. A: Allowed; B: Blocked; " becomes "2
            // policies. A: Allowed; B: Blocked".
            return ToolCallResult.Structured<RulesResult>(stringBuilder.ToString().TrimEnd(new char[]
            {
                ' ',
                ';'
            }), rulesResult);
        }
    }

    public sealed class GetPolicyTool : ReadOnlyModelTool<PolicyArguments>
    {
        /// <summary>
        /// The schema limits policyId to an enum built from PolicyIds.All.
        /// </summary>
        public GetPolicyTool(IModelGuardReadModel model) : base("modelguard_get_policy", "ModelGuard policy", "One ModelGuard policy by id (see modelguard_list_policies): name, description, mode, effect, whether it is enforced right now, and what the user would see. Read-only.", "{\"type\":\"object\",\"properties\":{\"policyId\":{\"type\":\"string\",\"enum\":" + GetPolicyTool.IdList() + ",\"description\":\"Policy id.\"}},\"required\":[\"policyId\"]}", model, false)
        {
        }

        protected override ToolCallResult Run(PolicyArguments arguments)
        {
            PolicyDetail policyDetail = base.Model.GetPolicy(arguments.PolicyId);
            if (policyDetail == null)
            {
                // A null detail means an unknown id, and the error lists every valid id.
                return ToolCallResult.Error("Unknown policy '" + arguments.PolicyId + "'. Valid ids: " + string.Join(", ", PolicyIds.All) + ".");
            }
            // With a policy, the text is its name, its effect and what happens; otherwise it is
            // the detail's reason, or "No details." when that is null.
            string textContent = (policyDetail.Policy != null) ? (policyDetail.Policy.Name + ": " + policyDetail.Policy.Effect + ". " + policyDetail.WhatHappens) : (policyDetail.Reason ?? "No details.");
            return ToolCallResult.Structured<PolicyDetail>(textContent, policyDetail);
        }

        private static string IdList()
        {
            // Builds a JSON array literal; for example, ids a and b give ["a","b"].
            return "[" + string.Join(",", from id in PolicyIds.All
                select "\"" + id + "\"") + "]";
        }
    }

    public sealed class ExplainActionTool : ReadOnlyModelTool<ActionArguments>
    {
        public ExplainActionTool(IModelGuardReadModel model) : base("modelguard_explain_action", "Explain a ModelGuard action", "Answers \"what happens if the user does X in Revit\" for one of the actions ModelGuard controls: Allowed, AllowedWithConfirmation (a dialog; a reason may be required), Blocked, or NotEnforced (no license, safe mode, not connected), and what the user will see. Only a calculation over the current rules: it does not perform the action, does not touch Revit and does not change anything. An AI agent cannot approve, confirm or bypass a policy.", "{\"type\":\"object\",\"properties\":{\"action\":{\"type\":\"string\",\"enum\":" + ExplainActionTool.ActionList() + ",\"description\":\"The action the user is about to do.\"}},\"required\":[\"action\"]}", model, false)
        {
        }

        protected override ToolCallResult Run(ActionArguments arguments)
        {
            ActionOutcomeResult actionOutcomeResult = base.Model.ExplainAction(arguments.Action);
            if (actionOutcomeResult == null)
            {
                // A null outcome means ExplainAction did not recognise the action, and the error
                // lists every valid action key.
                return ToolCallResult.Error("Unknown action '" + arguments.Action + "'. Valid actions: " + string.Join(", ", from a in AgentActions.All
                    select a.Key) + ".");
            }
            // The text is policy name, outcome and what the user sees, with the reason added after
            // a space only when it is not null.
            return ToolCallResult.Structured<ActionOutcomeResult>(string.Concat(new string[]
            {
                actionOutcomeResult.PolicyName,
                ": ",
                actionOutcomeResult.Outcome,
                ". ",
                actionOutcomeResult.WhatTheUserSees,
                (actionOutcomeResult.Reason == null) ? string.Empty : (" " + actionOutcomeResult.Reason)
            }), actionOutcomeResult);
        }

        private static string ActionList()
        {
            // Same JSON array form as IdList, built from the Key of each entry in
            // AgentActions.All.
            return "[" + string.Join(",", from a in AgentActions.All
                select "\"" + a.Key + "\"") + "]";
        }
    }
}
