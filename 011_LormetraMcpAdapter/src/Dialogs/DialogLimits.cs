namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// How long the dialog tools are willing to wait: for a dialog to show up, for a button to react, and for a button that opens more than one dialog.
/// </summary>
/// <param name="ReadTimeout">Per dialog, while reading its controls. A dialog that cannot be read is answered about instead.</param>
/// <param name="InvokeTimeout">How long a button gets to do its work before the answer says it may still be going on.</param>
/// <param name="SettleTimeout">How long a dialog sets on screen before another one is sought; a nested dialog opens a moment after the call that opened it returns.</param>
/// <param name="PollInterval">How often the waits check again.</param>
internal sealed record DialogLimits(TimeSpan ReadTimeout, TimeSpan InvokeTimeout, TimeSpan SettleTimeout, TimeSpan PollInterval)
{
    /// <summary>
    /// Waits are polled every 100 ms, so a 1.5 second settle gives about fifteen checks for a
    /// nested dialog before the answer is built.
    /// </summary>
    public static DialogLimits Default { get; } = new(
        ReadTimeout: TimeSpan.FromSeconds(5),
        InvokeTimeout: TimeSpan.FromSeconds(3),
        SettleTimeout: TimeSpan.FromSeconds(1.5),
        PollInterval: TimeSpan.FromMilliseconds(100));
}
