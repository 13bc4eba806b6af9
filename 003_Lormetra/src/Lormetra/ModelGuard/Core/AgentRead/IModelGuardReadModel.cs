namespace Lormetra.ModelGuard.Core.AgentRead;

/// <summary>
/// The four read questions the agent surface answers. Everything is derived from already-loaded
/// state; implementations must not touch configuration, storage, the network or Revit.
/// </summary>
public interface IModelGuardReadModel
{
    /// <summary>The licence state the tools are gated on.</summary>
    LicenseInfo GetLicense();

    /// <summary>Connection state, license state, configuration metadata, plugin and Revit version.</summary>
    StatusResult GetStatus();

    /// <summary>The visible policies with effect and justification metadata.</summary>
    RulesResult GetRules();

    /// <summary>
    /// One policy by id. <c>null</c> when the id is not in the catalogue; an unavailable result
    /// (with <see cref="PolicyDetail.Available"/> false) when there is no configuration.
    /// </summary>
    PolicyDetail? GetPolicy(string policyId);

    /// <summary>
    /// What will happen for one action key. <c>null</c> when the key is not in the action catalogue.
    /// </summary>
    ActionOutcomeResult? ExplainAction(string action);
}
