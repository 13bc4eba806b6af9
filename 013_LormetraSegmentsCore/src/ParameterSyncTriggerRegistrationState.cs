using System;
using System.Collections.Generic;

namespace Lormetra.Segments.Core;

/// <summary>
/// Tracks Revit updater trigger registration so we add Instance+Element once per shared parameter.
/// Revit's <c>UpdaterRegistry.AddTrigger</c> is additive; re-adding the same Element|Instance pair
/// throws "Element|Instance trigger type is added repeatedly".
/// </summary>
public sealed class ParameterSyncTriggerRegistrationState
{
    private readonly Dictionary<int, HashSet<Guid>> _registeredByDocument = new();

    /// <summary>
    /// This only checks and does not record anything. Call MarkRegistered after the trigger has
    /// been added, or the next check returns true again.
    /// </summary>
    public bool ShouldRegister(int documentSessionId, Guid parameterGuid)
    {
        if (!_registeredByDocument.TryGetValue(documentSessionId, out var set))
            return true;

        return !set.Contains(parameterGuid);
    }

    public void MarkRegistered(int documentSessionId, Guid parameterGuid)
    {
        if (!_registeredByDocument.TryGetValue(documentSessionId, out var set))
        {
            set = new HashSet<Guid>();
            _registeredByDocument[documentSessionId] = set;
        }

        set.Add(parameterGuid);
    }

    /// <summary>
    /// After this call, ShouldRegister returns true for every parameter of that session id.
    /// </summary>
    public void ClearDocument(int documentSessionId) => _registeredByDocument.Remove(documentSessionId);

    public bool HasDocument(int documentSessionId) => _registeredByDocument.ContainsKey(documentSessionId);
}
