/*
 * Checks three sets of identity rules. AuthorizationService matches the current user against the
 * administrators ignoring case. AdministratorRules normalizes account names and guards the last
 * administrator. ClientIdentityService keeps one client GUID per user in storage and lets a single
 * user adopt a machine-wide legacy id. The authorization test builds its service without a
 * constructor and sets the user name through reflection.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Services;

namespace Lormetra.ModelGuard.Tests;

public sealed class IdentityTests : IDisposable
{
    private readonly SandboxStorage _storage = new();

    public void Dispose() => _storage.Dispose();

    [Fact]
    public void Administrator_check_compares_the_current_user_ignoring_case()
    {
        AuthorizationService authorization = AuthorizationFor(@"CORP\Anna");

        // The whole DOMAIN\name must match, ignoring case. A longer name, a bare name and an empty
        // list do not match.
        Assert.True(authorization.IsAdministrator([@"corp\bob", @"CORP\ANNA"]));
        Assert.False(authorization.IsAdministrator([@"CORP\Anna2", "Anna"]));
        Assert.False(authorization.IsAdministrator([]));
    }

    /// <summary>
    /// Spaces around the domain, the backslash and the name are trimmed, but a space inside the
    /// name is kept. The text needs exactly one backslash with a non-empty domain and name. A space
    /// inside the domain or an @ in the name is refused.
    /// </summary>
    [Theory]
    [InlineData(@"  CORP \ anna ", @"CORP\anna")]
    [InlineData(@"CORP\Anna Smith", @"CORP\Anna Smith")]
    [InlineData("anna", null)]
    [InlineData(@"\anna", null)]
    [InlineData(@"CORP\", null)]
    [InlineData(@"A\B\C", null)]
    [InlineData(@"MY CORP\anna", null)]
    [InlineData(@"CORP\anna@corp", null)]
    public void Administrator_accounts_are_domain_backslash_name(string text, string? expected)
    {
        // On failure the out value is an empty string, not null.
        Assert.Equal(expected != null, AdministratorRules.TryNormalizeAccountName(text, out string account));
        Assert.Equal(expected ?? string.Empty, account);
    }

    [Fact]
    public void The_last_administrator_cannot_be_removed()
    {
        // The name to remove is matched ignoring case. Removal is refused when it would leave no
        // administrator.
        Assert.True(AdministratorRules.CanRemove([@"CORP\a", @"CORP\b"], @"corp\A"));
        Assert.False(AdministratorRules.CanRemove([@"CORP\a"], @"corp\A"));
    }

    [Fact]
    public void Client_identity_is_created_once_and_kept()
    {
        Guid id = new ClientIdentityService(_storage).GetOrCreateClientId();

        Assert.Equal(id, new ClientIdentityService(_storage).GetOrCreateClientId());
        // The id is stored in the GUID's default string form, and a new service reads the same one
        // back.
        Assert.Equal(id.ToString(), _storage.ReadAllText(PathConstants.ClientIdFilePath));

        // Unparseable content is replaced by a new id, which is written over it.
        _storage.WriteAllText(PathConstants.ClientIdFilePath, "not a guid");
        Guid replaced = new ClientIdentityService(_storage).GetOrCreateClientId();
        Assert.NotEqual(id, replaced);
        Assert.Equal(replaced.ToString(), _storage.ReadAllText(PathConstants.ClientIdFilePath));
    }

    [Fact]
    public void A_legacy_client_id_is_adopted_by_one_user_only()
    {
        Guid legacy = Guid.NewGuid();
        _storage.EnsureDirectory(PathConstants.LocalRoot);
        // The trailing newline checks that the legacy file is still read as a GUID.
        _storage.WriteAllText(PathConstants.LegacyClientIdFilePath, legacy + "\n");

        Assert.Equal(legacy, new ClientIdentityService(_storage).GetOrCreateClientId());
        // Adopting the legacy id writes a claim file. A later user with no per-user file finds the
        // claim taken and gets a new id.
        Assert.True(_storage.FileExists(PathConstants.LegacyClientIdClaimFilePath));

        // Another user of this machine: no per-user file yet, and the claim is taken.
        _storage.DeleteFile(PathConstants.ClientIdFilePath);
        Assert.NotEqual(legacy, new ClientIdentityService(_storage).GetOrCreateClientId());
    }

    /// <summary>
    /// The service reads the user from WindowsIdentity, which is Windows-only; elsewhere the rule is
    /// run on an instance whose user name is set here.
    /// </summary>
    private static AuthorizationService AuthorizationFor(string userName)
    {
        // GetUninitializedObject skips the constructor. The user name is then set straight into
        // the backing field that the CurrentUserName auto-property uses, so changing that property
        // into a computed one breaks this helper.
        var service = (AuthorizationService)RuntimeHelpers.GetUninitializedObject(typeof(AuthorizationService));
        typeof(AuthorizationService)
            .GetField("<CurrentUserName>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(service, userName);
        return service;
    }
}
