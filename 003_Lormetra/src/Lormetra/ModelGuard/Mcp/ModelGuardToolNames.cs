/*
 * Holds the MCP tool names of ModelGuard, and in Allowed the read-only list of the four names the
 * tool guard accepts. DevRunTests is not in that list, so a tool with that name is refused.
 */
using System.Collections.Generic;
using App.Updates;

namespace Lormetra.ModelGuard.Mcp
{
    public static class ModelGuardToolNames
    {
        public const string GetStatus = "modelguard_get_status";

        public const string ListPolicies = "modelguard_list_policies";

        public const string GetPolicy = "modelguard_get_policy";

        public const string ExplainAction = "modelguard_explain_action";

        public const string DevRunTests = "modelguard_dev_run_tests";

        public static IReadOnlyList<string> Allowed { get; } = new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[]
        {
            "modelguard_get_status",
            "modelguard_list_policies",
            "modelguard_get_policy",
            "modelguard_explain_action"
        });
    }
}
