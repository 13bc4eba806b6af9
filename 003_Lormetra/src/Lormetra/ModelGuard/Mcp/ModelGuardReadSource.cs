/*
 * Adapts the configuration service, the authorization service and a license callback to the
 * read-model source that the AI tools use. Configuration returns a detached snapshot copied from
 * the current configuration document, and retries while the copy fails with
 * InvalidOperationException. The other members pass values through on each read, and the two
 * versions are fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessPolicy;
using App.Updates;
using Lormetra.ModelGuard.Core.AgentRead;

namespace Lormetra.ModelGuard.Mcp
{
    public sealed class ModelGuardReadSource : IModelGuardReadSource
    {
        public ModelGuardReadSource(ConfigurationService configuration, IAuthorizationService authorization, Func<LicenseInfo> license, string pluginVersion, string revitVersion)
        {
            this.configurationService = configuration;
            this.authorizer = authorization;
            this.licenseProvider = license;
            this.pluginVersion = pluginVersion;
            this.revitVersion = revitVersion;
        }

        public ConnectionState State
        {
            get
            {
                return this.configurationService.State;
            }
        }

        public ConfigurationSnapshot Configuration
        {
            get
            {
                // Up to Attempts (3) tries, with no wait between them. Tries 1 and 2 retry on
                // InvalidOperationException, and a failure on try 3 becomes
                // SnapshotUnavailableException, which the tools turn into an error result.
                int attempt = 1;
                while (true)
                {
                    try
                    {
                        // Returns null when there is no current configuration document.
                        return ModelGuardReadSource.Copy(this.configurationService.Current);
                    }
                    catch (InvalidOperationException) when (attempt < Attempts)
                    {
                        attempt++;
                    }
                    catch (InvalidOperationException)
                    {
                        throw new SnapshotUnavailableException("The ModelGuard configuration is being updated right now. Try again in a moment.");
                    }
                }
            }
        }

        public bool IsAdministrator
        {
            get
            {
                ConfigurationDocument configuration = this.configurationService.Current;
                // Without a current configuration, nobody counts as an administrator.
                return configuration != null && this.authorizer.IsAdministrator(configuration.Administrators);
            }
        }

        public LicenseInfo License
        {
            get
            {
                return this.licenseProvider();
            }
        }

        public string PluginVersion
        {
            get
            {
                return this.pluginVersion;
            }
        }

        public string RevitVersion
        {
            get
            {
                return this.revitVersion;
            }
        }

        private static ConfigurationSnapshot Copy(ConfigurationDocument document)
        {
            if (document == null)
            {
                return null;
            }
            List<PolicySnapshot> policies = new List<PolicySnapshot>();
            // Policies are copied to an array first, and each one becomes a PolicySnapshot, so the
            // snapshot holds its own list rather than the document's.
            foreach (PolicySettings rule in document.Policies.ToArray<PolicySettings>())
            {
                policies.Add(new PolicySnapshot
                {
                    Id = rule.Id,
                    Mode = rule.Mode,
                    RequireJustification = rule.RequiresJustification(),
                    MinJustificationLength = rule.GetMinJustificationLength(10)
                });
            }
            return new ConfigurationSnapshot
            {
                ConfigurationId = document.ConfigurationId,
                Version = document.Version,
                UpdatedAtUtc = document.UpdatedAtUtc,
                Policies = policies
            };
        }

        private ConfigurationService configurationService;

        private IAuthorizationService authorizer;

        private Func<LicenseInfo> licenseProvider;

        private string pluginVersion;

        private string revitVersion;

        /// <summary>
        /// Number of copy attempts that Configuration makes before giving up.
        /// </summary>
        private const int Attempts = 3;
    }
}
