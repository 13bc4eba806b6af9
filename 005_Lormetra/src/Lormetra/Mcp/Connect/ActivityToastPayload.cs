/*
 * Carries one activity toast's state, optional texts and auto-close delay.
 */
using System;

namespace Lormetra.Mcp.Connect;

internal sealed record ActivityToastPayload(
    ActivityToastState State,
    string? Title,
    string? Message,
    string? Detail,
    TimeSpan? AutoClose);
