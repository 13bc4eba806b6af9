// Stand-in for the CAD host's API (Autodesk.Revit.UI.TaskDialog): no window; Show prints every
// text of the dialog through the host session and returns the answer the host was given
// (RevitStandIn.HostSession.DialogAnswer), after DialogBoxShowing handlers had their say.
using RevitStandIn;

namespace Autodesk.Revit.UI;

public enum TaskDialogResult
{
    None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8,
    CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004,
}

[Flags]
public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

public enum TaskDialogIcon { TaskDialogIconNone = 0, TaskDialogIconWarning = 1, TaskDialogIconError = 2, TaskDialogIconInformation = 3, TaskDialogIconShield = 4 }

public class TaskDialog
{
    private readonly List<(TaskDialogCommandLinkId Id, string Text, string? Supplement)> _links = [];

    public TaskDialog(string title) { Title = title; }

    public string Title { get; set; }
    public string? MainInstruction { get; set; }
    public string? MainContent { get; set; }
    public string? ExpandedContent { get; set; }
    public string? FooterText { get; set; }
    public string? VerificationText { get; set; }
    public string? ExtraCheckBoxText { get; set; }
    public TaskDialogIcon MainIcon { get; set; }
    public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
    public TaskDialogResult DefaultButton { get; set; }
    public bool AllowCancellation { get; set; } = true;
    public bool TitleAutoPrefix { get; set; } = true;
    public string Id => "TaskDialog_" + Title.Replace(' ', '_');
    private bool _verified;

    public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _links.Add((id, mainContent, null));
    public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supplementalContent) => _links.Add((id, mainContent, supplementalContent));
    public bool WasVerificationChecked() => _verified;
    /// <summary>
    /// This stub always returns false; in Revit it reports whether the user ticked the extra check
    /// box.
    /// </summary>
    public bool WasExtraCheckBoxChecked() => false;

    public TaskDialogResult Show()
    {
        var session = HostSession.Current;
        var lines = new List<string> { "[TaskDialog] " + Title };
        void Add(string label, string? text) { if (!string.IsNullOrEmpty(text)) lines.Add("  " + label + ": " + text); }
        Add("main instruction", MainInstruction);
        Add("content", MainContent);
        foreach (var (id, text, supplement) in _links) Add(id.ToString(), text + (supplement is null ? "" : " — " + supplement));
        Add("expanded", ExpandedContent);
        Add("footer", FooterText);
        Add("verification", VerificationText);
        lines.Add("  buttons: " + CommonButtons);
        var answer = session.AnswerDialog(Id, MainInstruction ?? MainContent ?? string.Empty, DefaultButton);
        // The verification box counts as checked only when the host was given an answer, the
        // dialog has verification text and the answer is not Cancel; in Revit it reflects what the
        // user ticked.
        _verified = answer != TaskDialogResult.Cancel && VerificationText is not null && session.DialogAnswer is not null;
        lines.Add("  answer: " + answer);
        session.Print(lines);
        return answer;
    }

    public static TaskDialogResult Show(string title, string mainInstruction) =>
        new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

    public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
        new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();

    public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons, TaskDialogResult defaultButton) =>
        new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons, DefaultButton = defaultButton }.Show();
}
