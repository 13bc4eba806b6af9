/*
 * Defines a development tool that takes a required whole number of seconds, refuses values outside
 * 1 to MaxSeconds, and then blocks the calling thread for that long. The blocking step is an
 * injected delegate, so the public constructor sleeps for real and the internal one lets a test
 * pass in its own action.
 */
using System;
using System.Text.Json.Serialization;
using System.Threading;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Testing
{
    // Development tool: holds the Revit main thread busy, so a parallel call can be checked against
    // the "Revit is busy" answer.
    internal sealed class DevBlockArguments
    {
        /// <summary>
        /// With JsonRequired, System.Text.Json fails to deserialize an object without "seconds"
        /// instead of leaving it at 0.
        /// </summary>
        [JsonRequired]
        [JsonPropertyName("seconds")]
        public int Seconds { get; set; }
    }

    internal sealed class LormetraDevBlockTool : McpTool<DevBlockArguments>
    {
        /// <summary>
        /// Keep this equal to the "maximum" of 60 in the input schema below, so the schema and
        /// Validate agree.
        /// </summary>
        public const int MaxSeconds = 60;

        private readonly Action<TimeSpan> _sleep;

        /// <summary>
        /// Thread.Sleep binds here to its TimeSpan overload.
        /// </summary>
        public LormetraDevBlockTool() : this(Thread.Sleep)
        {
        }

        // The sleep can be swapped out; the default one holds the main thread for real.

        internal LormetraDevBlockTool(Action<TimeSpan> sleep)
            : base(new ToolDefinition(
                "lormetra_dev_block",
                "Hold Revit busy",
                "Development only. Holds the Revit main thread for the given number of seconds, so a parallel tool call can check the 'Revit is busy' answer. Does not change the model.",
                "{\"type\":\"object\",\"properties\":{\"seconds\":{\"type\":\"integer\",\"minimum\":1,\"maximum\":60,\"description\":\"How long to hold the main thread, 1 to 60 seconds.\"}},\"required\":[\"seconds\"]}",
                new ToolAnnotations(true, false, true),
                null,
                true))
        {
            _sleep = sleep;
        }

        protected override void Validate(DevBlockArguments arguments)
        {
            // Both ends are inclusive: 1 and 60 pass, while 0, a negative value or 61 throw.
            if (arguments.Seconds < 1 || arguments.Seconds > MaxSeconds)
            {
                throw new McpInvalidParamsException($"seconds must be from 1 to {MaxSeconds}.");
            }
        }

        protected override ToolCallResult Execute(DevBlockArguments arguments, McpToolContext context)
        {
            // At the upper bound, TimeSpan.FromSeconds(60) blocks the calling thread for a full
            // minute before the text comes back.
            _sleep(TimeSpan.FromSeconds(arguments.Seconds));
            return ToolCallResult.Text($"Held the Revit main thread for {arguments.Seconds} s.");
        }
    }
}
