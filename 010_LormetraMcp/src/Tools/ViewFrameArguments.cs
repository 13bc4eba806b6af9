using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Arguments of <see cref="Revit.LormetraViewFrameTool"/>: one verb and a name the agent made up.
    /// </summary>
    internal sealed class ViewFrameArguments : McpDocumentArguments
    {
        /// <summary>What to do with the named frame: <c>save</c> or <c>restore</c>. Required.</summary>
        [JsonPropertyName("action")]
        [JsonRequired]
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// The frame to save or restore. An agent that records its findings between calls picks a
        /// different name per stage, which keeps the saved frames apart. Required.
        /// </summary>
        [JsonPropertyName("name")]
        [JsonRequired]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Reads <see cref="Action"/> as the verb it names. An unknown verb is a mistake in the call and is
        /// reported as one.
        /// </summary>
        public ViewFrameAction ParseAction()
        {
            // Surrounding spaces are dropped and a null action counts as blank, which then fails
            // as an unknown verb.
            var verb = (Action ?? string.Empty).Trim();
            // Compared against the enum member names ignoring case, so "SAVE" and "save" both mean
            // Save; renaming a member changes the accepted word.
            if (string.Equals(verb, nameof(ViewFrameAction.Save), System.StringComparison.OrdinalIgnoreCase))
            {
                return ViewFrameAction.Save;
            }
            if (string.Equals(verb, nameof(ViewFrameAction.Restore), System.StringComparison.OrdinalIgnoreCase))
            {
                return ViewFrameAction.Restore;
            }

            // Anything besides the two verbs, blank included, is refused instead of falling back
            // to a default.
            throw new McpInvalidParamsException("Argument 'action' must be 'save' or 'restore'.");
        }
    }
}
