using System;
using System.Globalization;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Transport;

/// <summary>
/// Names the per-installation pipe and owns its Windows security.
/// </summary>
internal static class PipeNames
{
    public const string Prefix = "lormetra-mcp-";

    /// <summary>
    /// Example: plugin id "abc" and process 1234 give "lormetra-mcp-abc-1234".
    /// </summary>
    public static string For(string pluginId, int processId) =>
        Prefix + pluginId + "-" + processId.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Splits a pipe name of this shape into its plugin id and process id; any other name is rejected.
    /// </summary>
    public static bool TryParse(string name, out string pluginId, out int processId)
    {
        pluginId = "";
        processId = 0;
        // Only lowercase letters and digits are accepted for the plugin id, and at most ten digits
        // for the process id.
        var match = Regex.Match(name ?? "", @"^lormetra-mcp-([a-z0-9]+)-([0-9]{1,10})$", RegexOptions.CultureInvariant);
        // Ten digits can exceed int range, for example 9999999999, so int.TryParse rejects what
        // the regex lets through.
        if (!match.Success || !int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out processId))
        {
            return false;
        }

        pluginId = match.Groups[1].Value;
        return true;
    }
}

internal static class PipeSecurityFactory
{
    /// <summary>
    /// The current user owns the pipe and may read and write it; no other account is granted
    /// anything. The explicit deny turns network logons away whatever allow rules exist.
    /// </summary>
    public static PipeSecurity CreateForCurrentUser()
    {
        // Only the user SID is read; the identity handle is released as soon as this method
        // returns.
        using var identity = WindowsIdentity.GetCurrent();
        var userSid = identity.User ?? throw new InvalidOperationException("The current Windows account has no user SID.");
        var security = new PipeSecurity();
        security.SetOwner(userSid);
        // A deny entry wins over the user's allow when a network logon also runs as that user.
        security.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
            PipeAccessRights.FullControl,
            AccessControlType.Deny));
        // No FullControl: the owner can read, write, and open more instances, but cannot change
        // the pipe's ACL through this rule.
        security.AddAccessRule(new PipeAccessRule(
            userSid,
            PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.CreateNewInstance |
                PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes |
                PipeAccessRights.ReadPermissions,
            AccessControlType.Allow));
        return security;
    }
}
