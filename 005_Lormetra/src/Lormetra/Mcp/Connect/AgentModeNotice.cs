/*
 * Immutable notice shown after an Agent Mode action: kind, message, an optional action line, an
 * optional auto-close time and a hint.
 */
using System;

namespace Lormetra.Mcp.Connect
{
    internal sealed class AgentModeNotice
    {
        /// <summary>
        /// Preset auto-close times of 5 and 15 seconds.
        /// </summary>
        public static readonly TimeSpan ShortTime = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan LongTime = TimeSpan.FromSeconds(15);
        public AgentModeNotice(
            AgentModeNoticeKind kind,
            string message,
            string action,
            TimeSpan? autoClose,
            string hint = null)
        {
            Kind = kind;
            Message = message;
            Action = action;
            AutoClose = autoClose;
            Hint = hint;
        }

        public AgentModeNoticeKind Kind { get; }
        public string Message { get; }
        public string Action { get; }
        public TimeSpan? AutoClose { get; }
        public string Hint { get; }

        /// <summary>
        /// Error notices carry no auto-close time and no hint, unlike the On and Off notices that
        /// AgentModeTexts builds.
        /// </summary>
        public static AgentModeNotice Problem(string message, string action)
        {
            return new AgentModeNotice(
                AgentModeNoticeKind.Error, message, action, null);
        }
    }
}
