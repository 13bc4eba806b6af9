namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// A dialog that is still open after a press, so the answer can say what is on screen now and what another call could aim at.
/// </summary>
/// <param name="Handle">Window handle, the value lormetra_dialog_click accepts back in its dialog field.</param>
/// <param name="Title">The dialog's title.</param>
/// <param name="Buttons">Its pressable buttons, when they could be read.</param>
internal sealed record RemainingDialog(long Handle, string Title, IReadOnlyList<string> Buttons);
