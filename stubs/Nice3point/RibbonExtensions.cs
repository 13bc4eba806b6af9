// Stand-in for the Nice3point Revit extensions (not served by the registry): the ribbon helpers
// this project's add-ins call, written over the host stand-in's ribbon objects.
using Autodesk.Revit.UI;

namespace Nice3point.Revit.Extensions.UI;

public static class RibbonExtensions
{
    /// <summary>Returns the panel of that name on the Add-Ins tab, creating it when missing.</summary>
    public static RibbonPanel CreatePanel(this UIControlledApplication application, string panelName)
    {
        return application.GetRibbonPanels(Tab.AddIns).FirstOrDefault(p => p.Name == panelName)
               ?? application.CreateRibbonPanel(panelName);
    }

    /// <summary>Returns the panel of that name on the tab, creating the tab and the panel when missing.</summary>
    public static RibbonPanel CreatePanel(this UIControlledApplication application, string panelName, string tabName)
    {
        try { application.CreateRibbonTab(tabName); }
        catch (Autodesk.Revit.Exceptions.ArgumentException) { }
        return application.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == panelName)
               ?? application.CreateRibbonPanel(tabName, panelName);
    }

    /// <summary>Adds a button that runs TCommand, named after the command class.</summary>
    public static PushButton AddPushButton<TCommand>(this RibbonPanel panel, string buttonText)
        where TCommand : IExternalCommand, new()
    {
        var type = typeof(TCommand);
        var data = new PushButtonData(type.FullName!, buttonText, type.Assembly.Location, type.FullName!);
        return (PushButton)panel.AddItem(data);
    }

    /// <summary>Sets the small image from a pack URI; the stand-in keeps the URI text.</summary>
    public static T SetImage<T>(this T button, string uri) where T : RibbonButton
    {
        button.Image = uri;
        return button;
    }

    /// <summary>Sets the large image from a pack URI; the stand-in keeps the URI text.</summary>
    public static T SetLargeImage<T>(this T button, string uri) where T : RibbonButton
    {
        button.LargeImage = uri;
        return button;
    }

    public static T SetToolTip<T>(this T item, string toolTip) where T : RibbonItem
    {
        item.ToolTip = toolTip;
        return item;
    }

    public static T SetContextualHelp<T>(this T item, ContextualHelp help) where T : RibbonItem
    {
        item.SetContextualHelp(help);
        return item;
    }
}
