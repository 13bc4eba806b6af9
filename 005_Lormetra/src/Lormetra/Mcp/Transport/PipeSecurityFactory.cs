using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Lormetra.Mcp.Transport
{
    /// <summary>
    /// Builds the access-controlled security descriptor applied to every named pipe instance.
    ///
    /// The grant is for the current user, not the Authenticated Users group, so membership in
    /// other local groups does not carry the right to drive this session. A second, explicit
    /// deny on the Network logon type is what keeps SMB remote clients out.
    /// </summary>
    internal static class PipeSecurityFactory
    {
        public static PipeSecurity CreateForCurrentUser()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                SecurityIdentifier user = identity.User
                    ?? throw new InvalidOperationException("The current Windows account has no user SID.");

                PipeSecurity security = new PipeSecurity();
                // Owning the descriptor lets the current user change its rules later.
                security.SetOwner(user);
                // Deny entries are evaluated before allow entries, so a network logon is refused
                // even though it is the same user.
                security.AddAccessRule(new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
                    PipeAccessRights.FullControl,
                    AccessControlType.Deny));
                // FullControl is not granted, so the user cannot change the ACL or take ownership
                // through a client handle; CreateNewInstance lets the same user add server
                // instances.
                security.AddAccessRule(new PipeAccessRule(
                    user,
                    PipeAccessRights.ReadWrite
                        | PipeAccessRights.ReadAttributes
                        | PipeAccessRights.WriteAttributes
                        | PipeAccessRights.ReadExtendedAttributes
                        | PipeAccessRights.WriteExtendedAttributes
                        | PipeAccessRights.CreateNewInstance
                        | PipeAccessRights.ReadPermissions,
                    AccessControlType.Allow));
                return security;
            }
        }
    }
}
