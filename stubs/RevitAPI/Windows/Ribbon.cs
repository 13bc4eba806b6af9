// Stand-in for the CAD host's ribbon framework (Autodesk.Windows, AdWindows): the tab, panel and
// item model behind the host's ribbon. The host session's Autodesk.Revit.UI ribbon builds it, and
// code that reorders panels here changes the order the host prints.
using System.Collections.ObjectModel;
using RevitStandIn;

namespace Autodesk.Windows;

public static class ComponentManager
{
    public static RibbonControl? Ribbon => HostSession.Current.Ribbon.Control;
}

public class RibbonControl
{
    public ObservableCollection<RibbonTab> Tabs { get; } = [];
    public RibbonTab? ActiveTab => Tabs.FirstOrDefault(t => t.IsActive);
    public RibbonTab? FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
}

public class RibbonTab
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool IsVisible { get; set; } = true;
    public ObservableCollection<RibbonPanel> Panels { get; } = [];
}

public class RibbonPanel
{
    public RibbonPanel() { Source = new RibbonPanelSource(); }

    internal RibbonPanel(string name, object owner)
    {
        Owner = owner;
        Source = new RibbonPanelSource { Name = name, Title = name };
    }

    internal object? Owner { get; }
    public RibbonPanelSource Source { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
}

public class RibbonPanelSource
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public ObservableCollection<RibbonItem> Items { get; } = [];
}

public class RibbonItem
{
    public string Id { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public object? ToolTip { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public bool IsCheckable { get; set; }
    public bool IsChecked { get; set; }
}

public class RibbonButton : RibbonCommandItem
{
    public RibbonButton() { }

    internal RibbonButton(Autodesk.Revit.UI.RibbonItem item)
    {
        Id = "CustomCtrl_%" + item.Panel.TabName + "%" + item.Panel.Name + "%" + item.Name;
        Name = item.Name;
        Text = item.ItemText;
        ToolTip = item.ToolTip;
    }
}

public class RibbonToggleButton : RibbonButton { }

public class RibbonCommandItem : RibbonItem
{
    public System.Windows.Input.ICommand? CommandHandler { get; set; }
}
