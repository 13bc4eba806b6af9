/*
 * Drives the WhatsChanged ribbon command on HostSession. Sample JSON models are copied into
 * per-test folders, the command runs against them, and dialog text is collected through the
 * session's Output callback. Dialogs() drains that buffer, so each check sees only the dialogs of
 * the last run, and ReportPath reads the saved report's path out of that text. DialogAnswer, set
 * before a run, is the reply to the changes dialog. CommandLink1 makes the next scan of the same
 * model show no changes, while Cancel keeps reporting them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.WhatsChanged.Commands;
using RevitStandIn;
using UglyToad.PdfPig;

namespace Lormetra.WhatsChanged.Tests;

/// <summary>
/// The add-in on the host stand-in: the baseline database and the settings live under a temp
/// XDG_DATA_HOME (the local application data folder on Linux).
/// </summary>
public sealed class WhatsChangedCommandTests : IDisposable
{
    /// <summary>
    /// Each test gets its own root, so the baseline database and settings start empty.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("whatschanged-").FullName;
    private readonly List<string> _output = [];
    private readonly HostSession _session;

    public WhatsChangedCommandTests()
    {
        // The folder must exist: GetFolderPath gives an empty path for a missing one.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_root, "data")).FullName);
        // Every dialog text the session prints is appended to _output.
        _session = new HostSession { Output = _output.Add };
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void Button_FirstRun_ChangedModel_Accept_ThenNoChanges()
    {
        ((IExternalApplication)new Application()).OnStartup(_session.UIControlledApplication);
        // Startup registers a single button on the WhatsChanged panel of the Lormetra tab.
        var button = (PushButton)_session.UIControlledApplication.GetRibbonPanels("Lormetra").Single(p => p.Name == "WhatsChanged").GetItems().Single();
        Assert.Equal(("Whats\nChanged", "View detected model changes", typeof(WhatsChangedCommand).FullName),
            (button.ItemText, button.ToolTip, button.ClassName));

        // The first run on the v1 copy stores the baseline.
        Assert.Equal(Result.Succeeded, Run(Model("whatschanged-sample.json", "v1")));
        Assert.Contains("Reference point saved", Dialogs());

        // The edited copy is the same project (same project id): a wall added, one deleted, the door moved.
        _session.DialogAnswer = TaskDialogResult.CommandLink1;
        string edited = Model("whatschanged-sample-edited.json", "v2");
        // Against the v1 baseline, the edited copy gives one added, one modified and one deleted
        // element, and the PDF report lists each with its element id.
        Assert.Equal(Result.Succeeded, Run(edited));
        string dialog = Dialogs();
        Assert.Contains("3 changes detected", dialog);
        Assert.Contains("1 added, 1 modified, 1 deleted", dialog);
        // The report path comes from the dialog line that names the saved file.
        string report = ReportPath(dialog);
        // The fonts are embedded for Unicode (Cyrillic and the arrow), not as WinAnsi.
        Assert.Contains("/Identity-H", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(report)));
        using (var pdf = PdfDocument.Open(report))
        {
            string text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
            Assert.Contains("Added Walls Generic - 200mm ID: 24", text);
            Assert.Contains("Deleted Walls Generic - 200mm Former ID: 23", text);
            Assert.Contains("Location changed Doors 0915 x 2134mm ID: 30", text);
        }

        // The same edited model again; the CommandLink1 answer made it the baseline, so nothing
        // differs.
        Assert.Equal(Result.Succeeded, Run(edited));
        Assert.Contains("No changes", Dialogs());
    }

    [Fact]
    public void NoActiveDocument_CancelsWithoutDialogOrDatabase()
    {
        // No model has been opened, so the command cancels before printing anything or creating
        // the data folder.
        Assert.Equal(Result.Cancelled, _session.RunCommand(new WhatsChangedCommand(), out _));
        Assert.Empty(_output);
        Assert.False(Directory.Exists(Path.Combine(_root, "data", "Lormetra")));
    }

    [Fact]
    public void UnsavedModel_ReportGoesToTheDatabaseFolder_CancelKeepsTheBaseline()
    {
        // NewModel gives a document with no model file behind it.
        Document document = _session.NewModel().Document;
        AddWall(document, 0);
        Assert.Equal(Result.Succeeded, _session.RunCommand(new WhatsChangedCommand(), out _));
        Assert.Contains("Reference point saved", Dialogs());

        AddWall(document, 10);
        // Cancel leaves the baseline as it was, so both passes report the same single added wall.
        _session.DialogAnswer = TaskDialogResult.Cancel;
        for (int run = 0; run < 2; run++)
        {
            Assert.Equal(Result.Succeeded, _session.RunCommand(new WhatsChangedCommand(), out _));
            string dialog = Dialogs();
            Assert.Contains("1 changes detected", dialog);
            string report = ReportPath(dialog);
            // With no model file, the report is written next to the database.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(report)!, "ProjectState.db")));
        }
    }

    [Fact]
    public void ChangedLength_IsReportedInTheDisplayUnit()
    {
        Assert.Equal(Result.Succeeded, Run(Model("whatschanged-sample.json", "v1")));
        Assert.Contains("Reference point saved", Dialogs());

        // The same project with the first wall's height (internal feet) raised from 10 to 12.
        string edited = Model("whatschanged-sample.json", "v2");
        // The replacement count of 1 changes only the first match, so only the first wall's height
        // differs.
        var regex = new System.Text.RegularExpressions.Regex("\"Unconnected Height\": 10.0");
        File.WriteAllText(edited, regex.Replace(File.ReadAllText(edited), "\"Unconnected Height\": 12.0", 1));
        _session.DialogAnswer = TaskDialogResult.Cancel;
        Assert.Equal(Result.Succeeded, Run(edited));
        using var pdf = PdfDocument.Open(ReportPath(Dialogs()));
        string text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        // Feet are converted to millimetres: 10 × 304.8 = 3048 mm and 12 × 304.8 = 3657.6 mm.
        Assert.Contains("Unconnected Height: 3048 mm → 3657.6 mm", text);
    }

    [Fact]
    public void WorksharedModelWithClosedWorkset_WarnsThatTheListMayBeIncomplete()
    {
        string path = Path.Combine(_root, "shared.json");
        // A minimal workshared model: workset 2 is closed, and the only wall sits on open workset
        // 1.
        File.WriteAllText(path, """
            {"isWorkshared": true, "centralPath": "//server/central.json",
             "worksets": [{"id": 1, "name": "Shared Levels"}, {"id": 2, "name": "Furniture", "isOpen": false}],
             "elements": [{"id": 1, "class": "Level", "name": "Level 1"},
                          {"id": 20, "class": "Wall", "category": "OST_Walls", "level": 1, "workset": 1}]}
            """);
        // The first run still stores the baseline, and its dialog adds a warning that names the
        // closed workset.
        Assert.Equal(Result.Succeeded, Run(path));
        string dialog = Dialogs();
        Assert.Contains("Reference point saved", dialog);
        Assert.Contains("Not all worksets are open", dialog);
        Assert.Contains("Closed: Furniture.", dialog);
    }

    private static void AddWall(Document document, double y)
    {
        using var transaction = new Transaction(document, "add");
        transaction.Start();
        // Builds a wall along x from 0 to 10 at the given y, on level id 1, non-structural.
        // Different y values keep successive walls apart.
        Wall.Create(document, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), new ElementId(1L), false);
        transaction.Commit();
    }

    private string Model(string sample, string folder)
    {
        // The folder name separates copies of the same sample, so v1 and v2 are distinct model
        // files.
        string path = Path.Combine(_root, folder, "model.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // File.Copy throws if the target already exists, so each folder can be used only once per
        // test.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "models", sample), path);
        return path;
    }

    private Result Run(string modelPath)
    {
        // Opening the model first makes it the active document that the command reads.
        _session.OpenModel(modelPath);
        return _session.RunCommand(new WhatsChangedCommand(), out _);
    }

    private static string ReportPath(string dialog) =>
        dialog.Split('\n').Single(l => l.Contains("Report saved: ")).Split("Report saved: ")[1].Trim();

    /// <summary>The dialog texts printed since the last call.</summary>
    private string Dialogs()
    {
        string text = string.Join("\n", _output);
        // Clearing the buffer keeps these texts out of the next call.
        _output.Clear();
        return text;
    }
}
