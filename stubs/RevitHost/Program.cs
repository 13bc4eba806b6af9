// Stand-in for the CAD host program: the start of every add-in here, over the host API stand-in
// (stubs/RevitAPI). Usage:
//
//   RevitHost --addin FILE.addin [--addin FILE.addin ...]
//             [--model MODEL.json] [--view NAME|ID] [--select ID[,ID...]]
//             [--command FULL.CLASS.NAME ...] [--dialog-answer Ok|Yes|No|Cancel|Close|Retry|CommandLink1..4]
//             [--delete ID[,ID...]] [--import-cad NAME] [--explode ID] [--dimension-text ID[:SEGMENT]=TEXT]
//             [--load-family PATH] [--host-command ID]
//             [--serve] [--save FILE.json] [--version 2025] [--language English_USA|Russian|...]
//
//   --addin          an add-in manifest (<RevitAddIns><AddIn Type="Application"> with Assembly and
//                    FullClassName); each application's OnStartup runs, then the ribbon is printed
//   --model          a JSON model file (format at the top of stubs/RevitAPI/DB/ModelFile.cs), opened
//                    and made the active document
//   --view           the view to make active (its name or id); default: the model's "activeView"
//   --select         the element ids selected before the commands run
//   --command        runs an IExternalCommand (by full class name) from a loaded add-in, printing its
//                    Result, message and every dialog text; may be repeated
//   --dialog-answer  the button every dialog is answered with, TaskDialogs and the host's own (default:
//                    its default button, else Close); an add-in's DialogBoxShowing handler may answer first
//   the user's actions, each in its own transaction on the active model (add-ins see them through
//   their updaters, FailuresProcessing and DocumentChanged):
//   --delete         deletes the elements (a shared parameter asks first: the dialog answer, else Yes)
//   --import-cad     imports a CAD file of that name (an import instance, not linked) and prints its id
//   --explode        explodes an import instance (it is replaced by two lines)
//   --dimension-text overrides a dimension's text, or one segment's (SEGMENT: its index from 0)
//   --load-family    loads a family file (any existing file; the family is named after it)
//   --host-command   runs a host command by its id (ID_UNDO, Undo or its number; an add-in's binding
//                    may cancel it); Undo undoes the last transaction, posted ones run on the idle pass
//   --command and the user's actions run in the order given, each followed by idle passes
//   --serve          keeps running, pumping Idling and raised external events, until standard input
//                    closes (or an add-in posts the exit command)
//   --save           writes the model to FILE after OnShutdown
//   --version, --language   what the host reports as its version number and UI language
//
// Between steps the host runs idle passes (Idling, then the external events raised since the last).
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitStandIn;

namespace RevitHost;

internal static class Program
{
    private const int SettlePasses = 5;

    private static int Main(string[] args)
    {
        Options options;
        try { options = Options.Parse(args); }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("usage: RevitHost --addin FILE.addin [--model MODEL.json] [--view NAME|ID] [--select ID,...] "
                + "[--command CLASS ...] [--dialog-answer BUTTON] [--delete IDS] [--import-cad NAME] [--explode ID] "
                + "[--dimension-text ID[:SEGMENT]=TEXT] [--load-family PATH] [--host-command ID] [--serve] [--save FILE] [--version V] [--language L]");
            return 2;
        }

        var session = new HostSession(options.Version, options.Language) { DialogAnswer = options.DialogAnswer };
        Console.WriteLine($"[host] stand-in host {options.Version} ({options.Language}), process {Environment.ProcessId}");

        var applications = new List<(string Name, IExternalApplication Application)>();
        var assemblies = new List<Assembly>();
        foreach (var manifest in options.AddIns)
        {
            foreach (var entry in AddInManifest.Read(manifest))
            {
                var assembly = Load(entry, assemblies);
                if (assembly is null || entry.Type != "Application") continue;
                var application = Create<IExternalApplication>(assembly, entry.FullClassName);
                if (application is null) continue;
                Console.WriteLine($"[host] add-in {entry.Name}: {entry.FullClassName} from {entry.AssemblyPath}");
                var result = Guard("OnStartup " + entry.FullClassName, () => application.OnStartup(session.UIControlledApplication), Result.Failed);
                Console.WriteLine($"[host] OnStartup {entry.FullClassName} -> {result}");
                applications.Add((entry.FullClassName, application));
            }
        }
        session.Initialized();

        Console.WriteLine("[ribbon]");
        foreach (var line in session.Ribbon.Describe()) Console.WriteLine(line);

        if (options.Model is not null && !OpenModel(session, options)) return 1;
        Settle(session);

        foreach (var (option, value) in options.Steps)
        {
            if (option == "--command") RunCommand(session, assemblies, value);
            else Guard(option + " " + value, () => UserAction(session, option, value));
            Settle(session);
        }

        if (options.Serve) Serve(session);

        foreach (var (name, application) in applications)
        {
            var result = Guard("OnShutdown " + name, () => application.OnShutdown(session.UIControlledApplication), Result.Failed);
            Console.WriteLine($"[host] OnShutdown {name} -> {result}");
        }

        if (options.Save is not null)
        {
            var document = session.ActiveUIDocument?.Document;
            if (document is null)
            {
                Console.WriteLine("[host] --save: no model is open");
                return 1;
            }
            document.SaveAs(Path.GetFullPath(options.Save), new SaveAsOptions { OverwriteExistingFile = true });
            Console.WriteLine($"[host] saved the model to {Path.GetFullPath(options.Save)}");
        }
        return 0;
    }

    private static Assembly? Load(AddInEntry entry, List<Assembly> loaded)
    {
        var existing = loaded.FirstOrDefault(a => a.Location == entry.AssemblyPath);
        if (existing is not null) return existing;
        if (!File.Exists(entry.AssemblyPath))
        {
            Console.WriteLine($"[host] add-in {entry.Name}: assembly {entry.AssemblyPath} not found");
            return null;
        }
        var assembly = new AddInLoadContext(entry.AssemblyPath).LoadFromAssemblyPath(entry.AssemblyPath);
        loaded.Add(assembly);
        return assembly;
    }

    private static T? Create<T>(Assembly assembly, string fullClassName) where T : class
    {
        var type = assembly.GetType(fullClassName);
        if (type is null || !typeof(T).IsAssignableFrom(type))
        {
            Console.WriteLine($"[host] {fullClassName} is not an {typeof(T).Name} in {assembly.GetName().Name}");
            return null;
        }
        return Guard("creating " + fullClassName, () => (T?)Activator.CreateInstance(type));
    }

    private static bool OpenModel(HostSession session, Options options)
    {
        UIDocument ui;
        try { ui = session.OpenModel(options.Model!); }
        catch (Exception e)
        {
            Console.WriteLine($"[host] the model {options.Model} could not be opened: {e.Message}");
            return false;
        }
        var document = ui.Document;
        if (options.View is not null)
        {
            var view = new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>()
                .FirstOrDefault(v => v.Name == options.View || v.Id.ToString() == options.View);
            if (view is null)
            {
                Console.WriteLine($"[host] the model has no view {options.View}");
                return false;
            }
            ui.ActiveView = view;
        }
        if (options.Selection.Count > 0)
        {
            try { ui.Selection.SetElementIds(options.Selection.Select(id => new ElementId(id)).ToList()); }
            catch (Exception e)
            {
                Console.WriteLine($"[host] --select: {e.Message}");
                return false;
            }
        }
        var active = document.ActiveView;
        Console.WriteLine($"[host] model {document.PathName}: \"{document.Title}\", active view "
            + (active is null ? "none" : $"\"{active.Name}\" ({active.Id}, {active.ViewType})")
            + $", {ui.Selection.GetElementIds().Count} element(s) selected");
        return true;
    }

    /// <summary>One of the user's actions on the active model, printed with its result.</summary>
    private static bool UserAction(HostSession session, string option, string value)
    {
        var document = session.ActiveUIDocument?.Document ?? throw new InvalidOperationException("no model is open");
        ElementId Id(string text) => long.TryParse(text, out var id) ? new ElementId(id) : throw new ArgumentException("not an element id: " + text);
        var done = option switch
        {
            "--delete" => session.Delete(document, value.Split(',', StringSplitOptions.TrimEntries).Select(Id).ToList()),
            "--import-cad" => session.ImportCad(document, value) is { } added && Report("[host] import instance " + added),
            "--explode" => session.Explode(document, Id(value)),
            "--dimension-text" => value.Split('=', 2) is [var target, var text]
                ? session.OverrideDimensionText(document, Id(target.Split(':')[0]), text, target.Contains(':') ? int.Parse(target.Split(':')[1]) : null)
                : throw new ArgumentException("--dimension-text takes ID[:SEGMENT]=TEXT"),
            "--load-family" => session.LoadFamily(document, value),
            _ => session.RunHostCommand(HostSession.FindCommand(value) ?? throw new ArgumentException("unknown host command " + value)),
        };
        Console.WriteLine($"[host] {option} {value} -> " + (done ? "done" : "not done"));
        return done;
    }

    private static bool Report(string line)
    {
        Console.WriteLine(line);
        return true;
    }

    private static void RunCommand(HostSession session, List<Assembly> assemblies, string fullClassName)
    {
        var assembly = assemblies.FirstOrDefault(a => a.GetType(fullClassName) is not null);
        var command = assembly is null ? null : Create<IExternalCommand>(assembly, fullClassName);
        if (command is null)
        {
            Console.WriteLine($"[command] {fullClassName}: not found in the loaded add-ins");
            return;
        }
        Console.WriteLine($"[command] {fullClassName}");
        var message = string.Empty;
        var result = Guard(fullClassName, () => session.RunCommand(command, out message), Result.Failed);
        Console.WriteLine($"[command] {fullClassName} -> {result}" + (string.IsNullOrEmpty(message) ? "" : "; message: " + message));
    }

    /// <summary>Idle passes until nothing runs any more (at most a few), so raised events finish.</summary>
    private static void Settle(HostSession session)
    {
        for (var i = 0; i < SettlePasses && session.PumpIdle(); i++) Thread.Sleep(10);
    }

    private static void Serve(HostSession session)
    {
        Console.WriteLine("[host] serving; close standard input to stop");
        var input = Task.Run(() =>
        {
            while (Console.In.ReadLine() is not null) { }
        });
        while (!input.IsCompleted && !session.ExitRequested)
        {
            session.PumpIdle();
            Thread.Sleep(20);
        }
        Settle(session);
        Console.WriteLine(session.ExitRequested ? "[host] exit posted" : "[host] standard input closed");
    }

    private static T? Guard<T>(string what, Func<T> action, T? failed = default)
    {
        try { return action(); }
        catch (Exception e)
        {
            Console.WriteLine($"[host] {what} threw {e.GetType().FullName}: {e.Message}");
            Console.WriteLine("[host]   at " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
            for (var inner = e.InnerException; inner is not null; inner = inner.InnerException)
                Console.WriteLine($"[host]   inner {inner.GetType().FullName}: {inner.Message}");
            return failed;
        }
    }

    private sealed class Options
    {
        public List<string> AddIns { get; } = [];
        public List<(string Option, string Value)> Steps { get; } = [];
        public List<long> Selection { get; } = [];
        public string? Model { get; private set; }
        public string? View { get; private set; }
        public string? Save { get; private set; }
        public bool Serve { get; private set; }
        public TaskDialogResult? DialogAnswer { get; private set; }
        public string Version { get; private set; } = "2025";
        public LanguageType Language { get; private set; } = LanguageType.English_USA;

        public static Options Parse(string[] args)
        {
            var o = new Options();
            for (var i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--addin": o.AddIns.Add(Value()); break;
                    case "--model": o.Model = Value(); break;
                    case "--view": o.View = Value(); break;
                    case "--select":
                        foreach (var id in Value().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                            o.Selection.Add(long.TryParse(id, out var v) ? v : throw new ArgumentException("--select takes element ids: " + id));
                        break;
                    case "--command" or "--delete" or "--import-cad" or "--explode" or "--dimension-text" or "--load-family" or "--host-command":
                        o.Steps.Add((args[i], Value()));
                        break;
                    case "--dialog-answer":
                        var answer = Value();
                        o.DialogAnswer = Enum.TryParse<TaskDialogResult>(answer, true, out var r) ? r : throw new ArgumentException("unknown dialog answer " + answer);
                        break;
                    case "--serve": o.Serve = true; break;
                    case "--save": o.Save = Value(); break;
                    case "--version": o.Version = Value(); break;
                    case "--language":
                        var language = Value();
                        o.Language = Enum.TryParse<LanguageType>(language, true, out var l) ? l : throw new ArgumentException("unknown language " + language);
                        break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (o.AddIns.Count == 0 && o.Model is null) throw new ArgumentException("give at least one --addin or a --model");
            return o;
        }
    }
}
