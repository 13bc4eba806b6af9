using System.Globalization;

namespace Lormetra.Mcp.Adapter.Routing;

/// <summary>The Revit a call goes to, or why there is none.</summary>
internal readonly record struct RevitSelection(int? ProcessId, string? Error);

/// <summary>
/// Picks the Revit a call is aimed at: the one named by <c>revitProcessId</c>, else the only one,
/// else the most recently active (top-most window) — the same rule for every tool.
/// </summary>
internal static class RevitSelector
{
    public static RevitSelection Select(IReadOnlyList<int> running, long? requested, IWindowOrder order)
    {
        if (requested is { } wanted)
        {
            return wanted is >= int.MinValue and <= int.MaxValue && running.Contains((int)wanted)
                ? new RevitSelection((int)wanted, null)
                : new RevitSelection(null, NoSuchInstance(wanted, running));
        }
        // The window order is asked only when there is a choice to make.
        return running.Count == 1
            ? new RevitSelection(running[0], null)
            : new RevitSelection(order.TopFirst([.. running])[0], null);
    }

    public static string NoSuchInstance(long wanted, IReadOnlyCollection<int> running) =>
        $"No Revit with process id {wanted.ToString(CultureInfo.InvariantCulture)} is running"
        + (running.Count == 0 ? "." : " (running: " + string.Join(", ", running.Order().Select(p => p.ToString(CultureInfo.InvariantCulture))) + ").")
        + " Call lormetra_list_revit_instances for the running Revit instances and their process ids.";
}
