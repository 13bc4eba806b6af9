using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Creates and verifies the lockdown ACL applied to the updater's own trusted directories
    /// (pending/staging/install-jobs). Without it, a non-admin process could swap the staged MSI
    /// or forge a pending job for elevation to run as LocalSystem, collapsing the trust store.
    /// </summary>
    public static class ProtectedDirectory
    {
        public static IReadOnlyList<SecurityIdentifier> DefaultTrustedPrincipals { get; } = new[]
        {
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
        };

        public static SecurityIdentifier UsersGroup { get; } = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        /// File-system rights that grant no modification capability: ReadData | ReadExtendedAttributes |
        /// ExecuteFile | ReadAttributes | ReadPermissions | Synchronize. Used to verify a non-trusted
        /// principal has only read/traverse access.
        /// </summary>
        private const FileSystemRights ReadOnlyMask =
            FileSystemRights.ReadData |
            FileSystemRights.ReadExtendedAttributes |
            FileSystemRights.ExecuteFile |
            FileSystemRights.ReadAttributes |
            FileSystemRights.ReadPermissions |
            FileSystemRights.Synchronize;

        /// <summary>
        /// Creates a FRESH directory with a protected DACL: SYSTEM + Administrators full-control
        /// (inheritable to children), and optionally an inheritable read/execute-ONLY entry for each
        /// reader so the per-user UI can read job results. Refuses if the path already exists (so we never
        /// re-ACL a directory a local user may already have placed/planted).
        /// </summary>
        public static void Create(string path, IReadOnlyList<SecurityIdentifier> trusted = null, IReadOnlyList<SecurityIdentifier> readers = null)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path is required.", nameof(path));
            }

            // Refuses to reuse an existing path, even one already owned by the updater. Callers
            // must delete or verify it first.
            if (Directory.Exists(path) || File.Exists(path))
            {
                throw new IOException("'" + path + "' already exists.");
            }

            var security = new DirectorySecurity();
            // The first argument protects the DACL. The second, false, discards the inherited
            // entries rather than copying them, so only the rules added below apply.
            security.SetAccessRuleProtection(true, false); // protect DACL; do not inherit the parent's.

            var trustedSids = trusted ?? DefaultTrustedPrincipals;
            foreach (var sid in trustedSids)
            {
                security.AddAccessRule(new FileSystemAccessRule(
                    sid,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
            }

            if (readers != null)
            {
                foreach (var sid in readers)
                {
                    security.AddAccessRule(new FileSystemAccessRule(
                        sid,
                        FileSystemRights.ReadAndExecute,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                }
            }

            // Parents are created with ordinary inherited ACLs. Only the leaf directory gets the
            // protected DACL.
            var parent = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(parent))
            {
                Directory.CreateDirectory(parent);
            }

            // The ACL is applied atomically at creation, so the directory never exists briefly
            // with the default permissions.
            security.CreateDirectory(path);
        }

        /// <summary>
        /// True only when the directory exists, has a protected DACL, is owned by a trusted
        /// principal, and every Allow ACE grants access exclusively to the trusted set, or (for
        /// <paramref name="readers"/>) a non-modifying read/execute-only grant. SYNCHRONIZE is
        /// accepted in a reader grant since it grants no write capability.
        /// </summary>
        public static bool IsLockedDown(string path, IReadOnlyList<SecurityIdentifier> trusted = null, IReadOnlyList<SecurityIdentifier> readers = null)
        {
            try
            {
                // Junctions and symlinks are rejected outright, so the ACL of a redirect target is
                // never mistaken for this folder's.
                if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path) || IsReparsePoint(path))
                {
                    return false;
                }

                var trustedSids = trusted ?? DefaultTrustedPrincipals;
                var info = new DirectoryInfo(path);
                var security = info.GetAccessControl();

                // An untrusted owner can rewrite the DACL at any time, so ownership is checked
                // before the entries themselves.
                var owner = security.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
                if (!IsInSet(owner, trustedSids))
                {
                    return false;
                }

                if (!security.AreAccessRulesProtected)
                {
                    return false;
                }

                // A null DACL grants everyone full access, so it fails the check even though no
                // rules would be enumerated.
                var raw = new RawSecurityDescriptor(security.GetSecurityDescriptorBinaryForm(), 0);
                if (raw.DiscretionaryAcl == null)
                {
                    return false;
                }

                var anyTrustedAllow = false;
                // Inherited rules are included as well, although a protected DACL should have
                // none. Any untrusted Allow that slips in still fails the check.
                var rules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule rule in rules)
                {
                    // Deny entries only take access away, so they cannot loosen the lockdown and
                    // are skipped.
                    if (rule.AccessControlType != AccessControlType.Allow)
                    {
                        continue;
                    }

                    var sid = rule.IdentityReference as SecurityIdentifier;
                    if (IsInSet(sid, trustedSids))
                    {
                        anyTrustedAllow = true;
                        continue;
                    }

                    // Any bit outside the read-only mask, such as WriteData, Delete or
                    // ChangePermissions, makes a reader grant disqualifying.
                    var disallowedBits = ~ReadOnlyMask;
                    if (readers != null && IsInSet(sid, readers) &&
                        (rule.FileSystemRights & disallowedBits) == 0)
                    {
                        continue;
                    }

                    return false;
                }

                // Also false when no trusted principal has an Allow entry, for example an empty
                // DACL.
                return anyTrustedAllow;
            }
            catch (Exception ex)
            when (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException || ex is InvalidOperationException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>True only when the directory exists and is owned by a trusted principal.</summary>
        public static bool IsOwnedByTrusted(string path, IReadOnlyList<SecurityIdentifier> trusted = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path) || IsReparsePoint(path))
                {
                    return false;
                }

                var info = new DirectoryInfo(path);
                var security = info.GetAccessControl(AccessControlSections.Owner);
                var owner = security.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
                return IsInSet(owner, trusted ?? DefaultTrustedPrincipals);
            }
            catch (Exception ex)
            when (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException || ex is InvalidOperationException || ex is ArgumentException)
            {
                return false;
            }
        }

        private static bool IsInSet(SecurityIdentifier sid, IReadOnlyList<SecurityIdentifier> set)
        {
            if (sid == null)
            {
                return false;
            }

            // A null set is never passed here. Callers always substitute the defaults for a null
            // trusted list and test readers for null first.
            foreach (var candidate in set)
            {
                if (candidate.Equals(sid))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsReparsePoint(string path)
        {
            // Throws for a path that vanished between the existence check and this call. The
            // callers' catch blocks turn that into false.
            var attributes = File.GetAttributes(path);
            return (attributes & FileAttributes.ReparsePoint) != 0;
        }
    }
}
