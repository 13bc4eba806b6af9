// Stand-in for the CAD host's API (failures): messages posted with Document.PostFailure during a
// transaction are handed to FailuresProcessing handlers when it commits.
namespace Autodesk.Revit.DB;

public class FailureDefinitionId
{
    public FailureDefinitionId(Guid guid) { Guid = guid; }
    public Guid Guid { get; }
}

/// <summary>A failure the add-in defines at startup; each id can be defined once per session.</summary>
public class FailureDefinition
{
    private static readonly Dictionary<Guid, FailureDefinition> Defined = new();

    private FailureDefinition(FailureDefinitionId id, FailureSeverity severity, string message)
    {
        Id = id; Severity = severity; Message = message;
    }

    internal FailureDefinitionId Id { get; }
    internal FailureSeverity Severity { get; }
    internal string Message { get; }

    public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
    {
        if (Defined.ContainsKey(id.Guid)) throw new Exceptions.ArgumentException("The failure definition id is already used.");
        return Defined[id.Guid] = new FailureDefinition(id, severity, messageString);
    }
}

public class FailureMessage
{
    public FailureMessage(FailureDefinitionId id) { FailureDefinitionId = id; }
    public FailureDefinitionId FailureDefinitionId { get; }
    /// <summary>
    /// A message defaults to an empty description and Warning severity. The severity and message
    /// given to FailureDefinition are never read here, unlike the host, where a message takes both
    /// from its definition.
    /// </summary>
    internal string Description { get; private set; } = string.Empty;
    internal FailureSeverity Severity { get; private set; } = FailureSeverity.Warning;
    internal List<ElementId> Failing { get; } = [];
    public FailureMessage SetDescriptionText(string text) { Description = text; return this; }
    public FailureMessage SetSeverity(FailureSeverity severity) { Severity = severity; return this; }
    public FailureMessage SetFailingElement(ElementId id) { Failing.Add(id); return this; }
    public FailureMessage SetFailingElements(ICollection<ElementId> ids) { Failing.AddRange(ids); return this; }
}

public class FailureMessageAccessor
{
    private readonly FailureMessage _message;
    internal FailureMessageAccessor(FailureMessage message) { _message = message; }
    internal FailureMessage Message => _message;
    public FailureSeverity GetSeverity() => _message.Severity;
    public string GetDescriptionText() => _message.Description;
    public FailureDefinitionId GetFailureDefinitionId() => _message.FailureDefinitionId;
    public ICollection<ElementId> GetFailingElementIds() => _message.Failing.ToList();
    /// <summary>
    /// This is always empty here, unlike the host, which returns the additional elements set on the
    /// message.
    /// </summary>
    public ICollection<ElementId> GetAdditionalElementIds() => [];
}

public class FailureHandlingOptions
{
    internal bool ClearAfterRollback { get; private set; }
    public FailureHandlingOptions SetClearAfterRollback(bool clear) { ClearAfterRollback = clear; return this; }
    public FailureHandlingOptions SetForcedModalHandling(bool modal) => this;
}

public class FailuresAccessor
{
    private readonly Document _document;
    private readonly List<FailureMessageAccessor> _messages;
    private readonly string _transactionName;
    private FailureHandlingOptions _options = new();

    internal FailuresAccessor(Document document, IEnumerable<FailureMessage> messages, string transactionName)
    {
        _document = document;
        _messages = messages.Select(m => new FailureMessageAccessor(m)).ToList();
        _transactionName = transactionName;
    }

    public Document GetDocument() => _document;
    public string GetTransactionName() => _transactionName;
    public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();
    public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) => _messages.Where(m => m.GetSeverity() == severity).ToList();
    public FailureSeverity GetSeverity() => _messages.Count == 0 ? FailureSeverity.None : _messages.Max(m => m.GetSeverity());
    /// <summary>
    /// This removes any message, errors included, unlike the host, which accepts only warnings
    /// here.
    /// </summary>
    public void DeleteWarning(FailureMessageAccessor message) => _messages.Remove(message);
    public void DeleteAllWarnings() => _messages.RemoveAll(m => m.GetSeverity() == FailureSeverity.Warning);
    public FailureHandlingOptions GetFailureHandlingOptions() => _options;
    public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;
}

public class FailureMessageKey { }
