using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Tool-Argumente eines Tools, das das Modell ändert: <c>dryRun</c> ist standardmäßig gesetzt.
/// </summary>
public class McpChangeArguments : McpDocumentArguments
{
    /// <summary>Textfragment des <c>dryRun</c>-Schema-Felds; verhindert, dass sich Tools in der Formulierung auseinanderschreiben.</summary>
    public const string DryRunSchemaProperty =
        """"
        "dryRun":{"type":"boolean","default":true,"description":"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report."}
        """";

    /// <summary>Hinweis für die Tool-Beschreibung.</summary>
    public const string DescriptionHint =
        "Changes the model. Call without dryRun first: the change runs and is rolled back, and you get a report of what would change. Show the report to the user, then call again with dryRun=false to apply.";

    /// <summary>
    /// Defaults to true, so a caller that leaves the field out gets a rolled-back trial rather than
    /// a change.
    /// </summary>
    [JsonPropertyName("dryRun")]
    public bool DryRun { get; set; } = true;
}

/// <summary>Tool-Argumente, die ein Zieldokument adressieren können.</summary>
public class McpDocumentArguments
{
    /// <summary>Textfragment des <c>document</c>-Schema-Felds.</summary>
    public const string SchemaProperty =
        """"
        "document":{"type":"string","description":"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document."}
        """";

    /// <summary>Ziel-Dokument per Titel; fehlt der Wert, wird das aktive Dokument genommen.</summary>
    [JsonPropertyName("document")]
    public string? Document { get; set; }
}
