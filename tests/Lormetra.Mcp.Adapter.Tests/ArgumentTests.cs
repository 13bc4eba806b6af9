/*
 * Calls the argument parsers of the adapter's own tools (timeline, UI read, dialog click,
 * screenshot) directly on JSON and compares the records they build. It then feeds them bad input
 * and checks that each throws its own exception type, with a message worded for the AI client.
 */
using System.Text.Json;
using Lormetra.Mcp.Adapter.Dialogs;
using Lormetra.Mcp.Adapter.Screenshots;
using Lormetra.Mcp.Adapter.Timeline;
using Lormetra.Mcp.Adapter.UiRead;

namespace Lormetra.Mcp.Adapter.Tests;

/// <summary>The argument parsers of the adapter's own tools: what they read, and what they refuse.</summary>
public sealed class ArgumentTests
{
    /// <summary>
    /// Clone gives an element that stays usable apart from the parsed document.
    /// </summary>
    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement.Clone();

    [Fact]
    public void Arguments_are_read_with_their_defaults()
    {
        // The action is trimmed and read case-insensitively, and a blank name becomes null.
        Assert.Equal(new TimelineRequest(TimelineAction.Stop, null, null), TimelineArguments.Parse(Json("""{"action":" Stop ","name":"  "}""")));
        // A numeric window fills the second field, root is trimmed, include "values" sets the
        // flag, and depth falls back to 6.
        Assert.Equal(new UiReadRequest(null, 42, "Properties", 6, true, 7), UiReadArguments.Parse(Json("""{"window":42,"root":" Properties ","include":"values","revitProcessId":7}""")));
        // An explicit null depth also gets the default of 6.
        Assert.Equal(new UiReadRequest("Options", null, null, 6, false, null), UiReadArguments.Parse(Json("""{"window":"Options","depth":null}""")));
        // dryRun defaults to true when it is absent.
        Assert.Equal(new DialogClickRequest("Warning", null, "OK", null, true, null), DialogArguments.ParseClick(Json("""{"dialog":" Warning ","button":"OK"}""")));
        // A numeric dialog is still accepted here; only dryRun is checked.
        Assert.False(DialogArguments.ParseClick(Json("""{"dialog":5,"button":"OK","dryRun":false}""")).DryRun);
        Assert.Equal(new ScreenshotRequest(WindowsFilter.Dialogs, 800, 3), ScreenshotArguments.Parse(Json("""{"windows":"dialogs","maxWidth":800,"revitProcessId":3}""")));
        // Null arguments give the screenshot defaults: all windows, with a null width and a null
        // process id.
        Assert.Equal(new ScreenshotRequest(WindowsFilter.All, null, null), ScreenshotArguments.Parse(null));
    }

    /// <summary>
    /// The ranges per these rows are depth 1 to 10 and maxWidth 256 to 8000. include is
    /// case-sensitive, since "Values" fails where "values" passes.
    /// </summary>
    [Theory]
    [InlineData("timeline", """{"action":"mark"}""", "Argument 'name' is needed for the action 'mark'")]
    [InlineData("timeline", """{"action":"pause"}""", "Argument 'action' must be")]
    [InlineData("timeline", """{"action":"start","name":5}""", "Argument 'name' must be text.")]
    [InlineData("uiread", """{"depth":11}""", "Argument 'depth' must be an integer from 1 to 10.")]
    [InlineData("uiread", """{"window":"   "}""", "Argument 'window' must be the title")]
    [InlineData("uiread", """{"include":"Values"}""", "Argument 'include' must be")]
    [InlineData("uiread", "[1]", "The arguments must be a JSON object.")]
    [InlineData("click", """{"dialog":"Warning"}""", "Argument 'button' is needed")]
    [InlineData("click", """{"button":"OK"}""", "Argument 'dialog' is needed")]
    [InlineData("click", """{"dialog":"W","button":"OK","dryRun":"no"}""", "Argument 'dryRun' must be true or false.")]
    [InlineData("screenshot", """{"maxWidth":100}""", "Argument 'maxWidth' must be an integer from 256 to 8000.")]
    [InlineData("screenshot", """{"revitProcessId":"x"}""", "revitProcessId must be an integer")]
    public void Wrong_arguments_are_refused_with_words_for_the_client(string tool, string arguments, string message)
    {
        var json = Json(arguments);
        // Each parser has its own exception type, and Assert.Throws checks the exact one.
        Exception error = tool switch
        {
            "timeline" => Assert.Throws<TimelineArgumentException>(() => TimelineArguments.Parse(json)),
            "uiread" => Assert.Throws<UiReadArgumentException>(() => UiReadArguments.Parse(json)),
            "click" => Assert.Throws<DialogArgumentException>(() => DialogArguments.ParseClick(json)),
            _ => Assert.Throws<ScreenshotArgumentException>(() => ScreenshotArguments.Parse(json)),
        };
        // StartsWith, since the message may go on past this text.
        Assert.StartsWith(message, error.Message);
    }
}
