using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// Kinds of control a dialog snapshot can report; only a Button is passed to Invoke.
/// </summary>
internal enum ControlKind
{
    Button,
    CheckBox,
    RadioButton,
    ComboBox,
    Edit,
    Hyperlink,
    Text,
}

/// <summary>
/// Reads the control tree of a dialog window and presses buttons. Same pattern
/// as <see cref="Screenshots.IWindowCapture"/> and <see cref="Discovery.IPluginEndpoint"/>:
/// platform code (UI Automation) sits behind the facade, tests provide a
/// fixed answer.
/// </summary>
internal interface IDialogUi
{
    /// <summary>Control tree of the dialog with uia-ids (depth-first counter).</summary>
    DialogSnapshot Read(ScreenWindow window);

    /// <summary>Presses the button through UI Automation (Invoke pattern).</summary>
    void Invoke(DialogSnapshot snapshot, DialogControl button);
}

/// <summary>
/// Outcome of matching a control in a snapshot; Ambiguous means more than one candidate fits, so
/// nothing is pressed.
/// </summary>
internal enum MatchKind
{
    Found,
    None,
    Ambiguous,
}
