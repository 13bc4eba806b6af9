/*
 * Immutable hints about a tool, set once in the constructor and serialized under camelCase names.
 */
using System;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol
{
    /// <summary>
    /// Behavioral hints for clients.
    /// </summary>
    public sealed class ToolAnnotations
    {
        public ToolAnnotations(bool readOnlyHint, bool destructiveHint, bool idempotentHint)
        {
            // Read-only and destructive contradict each other, so that pair is rejected. Every
            // other combination is accepted, such as read-only and idempotent together.
            if (readOnlyHint && destructiveHint)
            {
                throw new ArgumentException(
                    "A tool cannot be both read-only and destructive.", nameof(destructiveHint));
            }

            ReadOnlyHint = readOnlyHint;
            DestructiveHint = destructiveHint;
            IdempotentHint = idempotentHint;
        }

        [JsonPropertyName("readOnlyHint")]
        public bool ReadOnlyHint { get; }

        [JsonPropertyName("destructiveHint")]
        public bool DestructiveHint { get; }

        [JsonPropertyName("idempotentHint")]
        public bool IdempotentHint { get; }
    }
}
