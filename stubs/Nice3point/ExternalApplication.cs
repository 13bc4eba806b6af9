// Stand-in for the Nice3point Revit toolkit (not served by the registry): the base classes of an
// add-in's application and commands, with only the members this project's add-ins call.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Nice3point.Revit.Toolkit.External;

/// <summary>Base of an add-in's application: the host calls OnStartup/OnShutdown through IExternalApplication.</summary>
public abstract class ExternalApplication : IExternalApplication
{
    /// <summary>The host's application handed in at startup.</summary>
    public UIControlledApplication Application { get; private set; } = null!;

    /// <summary>Result reported back to the host; Succeeded unless the add-in sets another.</summary>
    public Result Result { get; set; } = Result.Succeeded;

    public abstract void OnStartup();

    public virtual void OnShutdown() { }

    Result IExternalApplication.OnStartup(UIControlledApplication application)
    {
        Application = application;
        OnStartup();
        return Result;
    }

    Result IExternalApplication.OnShutdown(UIControlledApplication application)
    {
        Application = application;
        OnShutdown();
        return Result.Succeeded;
    }
}

/// <summary>Base of an add-in's command: Execute() runs with the command data set on the properties.</summary>
public abstract class ExternalCommand : IExternalCommand
{
    public ExternalCommandData ExternalCommandData { get; private set; } = null!;
    public UIApplication Application => ExternalCommandData.Application;
    public UIDocument UiDocument => Application.ActiveUIDocument!;
    public Document Document => UiDocument.Document;
    public View ActiveView => Document.ActiveView!;

    /// <summary>Result handed back to the host; Succeeded unless the command sets another.</summary>
    public Result Result { get; set; } = Result.Succeeded;

    /// <summary>Message handed back to the host when the command fails.</summary>
    public string ErrorMessage { get; set; } = string.Empty;

    public ElementSet ElementSet { get; private set; } = null!;

    public abstract void Execute();

    Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        ExternalCommandData = commandData;
        ElementSet = elements;
        Execute();
        if (!string.IsNullOrEmpty(ErrorMessage)) message = ErrorMessage;
        return Result;
    }
}
