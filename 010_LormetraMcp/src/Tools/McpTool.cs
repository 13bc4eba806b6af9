using System.Text.Json;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Generischer Tool-Vertrag: <c>TArguments</c> ist der Typ, der das JSON-Schema abbildet; die Deserialisierung
/// der Argumente übernimmt diese Basisklasse.
/// </summary>
public abstract class McpTool<TArguments> : IMcpTool
    where TArguments : class
{
    /// <summary>
    /// One options instance per tool, reused for every call.
    /// </summary>
    private readonly JsonSerializerOptions _json = McpJson.CreateOptions();

    /// <summary>Schema-Deklaration, unter der das Tool gemeldet wird.</summary>
    protected McpTool(ToolDefinition definition)
    {
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));
    }

    public ToolDefinition Definition { get; }

    object? IMcpTool.PrepareArguments(JsonElement arguments)
    {
        TArguments value;
        try
        {
            // A JSON null deserializes to null without throwing; the check below turns that into a
            // parameter error.
            value = JsonSerializer.Deserialize<TArguments>(arguments, _json)!;
        }
        catch (JsonException ex)
        {
            // A malformed argument surfaces to the client as invalid params, with the serializer
            // message, rather than as an internal error.
            throw new McpInvalidParamsException("Invalid arguments: " + ex.Message);
        }

        if (value is null)
        {
            throw new McpInvalidParamsException("Invalid arguments: a JSON object is required.");
        }

        // This runs only on a non-null value, so overrides need not check for null.
        Validate(value);
        return value;
    }

    /// <summary>
    /// The cast relies on the runtime passing back what PrepareArguments returned for this same
    /// tool.
    /// </summary>
    ToolCallResult IMcpTool.Execute(object? arguments, McpToolContext context) =>
        Execute((TArguments)arguments!, context);

    /// <summary>Führt den Aufruf mit den geprüften Argumenten aus.</summary>
    protected abstract ToolCallResult Execute(TArguments arguments, McpToolContext context);

    /// <summary>Prüft die deserialisierten Argumente weiter; Standard: keine Prüfung.</summary>
    protected virtual void Validate(TArguments arguments)
    {
    }
}
