// Stand-in for the CAD host's API (Autodesk.Revit.UI ribbon): panels and buttons that record what
// an add-in added, so the host can print its ribbon. Images are kept as the caller gave them (a
// pack URI text, or an image object the stand-in never draws).
using Autodesk.Revit.DB;
using RevitStandIn;

namespace Autodesk.Revit.UI;

public enum Tab { AddIns = 0, Analyze = 1 }

public enum ContextualHelpType { None = 0, Url = 1, ChmFile = 2, ContextId = 3 }

public class ContextualHelp
{
    public ContextualHelp(ContextualHelpType type, string helpPath) { HelpType = type; HelpPath = helpPath; }
    public ContextualHelpType HelpType { get; }
    public string HelpPath { get; }
    public string HelpTopicUrl { get; set; } = string.Empty;
}

public enum RibbonItemType { PushButton = 0, PulldownButton = 1, SplitButton = 2, ToggleButton = 3, TextBox = 5 }

public abstract class RibbonItemData
{
    protected RibbonItemData(string name) { Name = name; }
    public string Name { get; }
    public string Text { get; set; } = string.Empty;
    public string? ToolTip { get; set; }
    public string? LongDescription { get; set; }
    public object? ToolTipImage { get; set; }
    public void SetContextualHelp(ContextualHelp help) => Help = help;
    internal ContextualHelp? Help { get; private set; }
}

public abstract class ButtonData : RibbonItemData
{
    protected ButtonData(string name, string text) : base(name) { Text = text; }
    public object? Image { get; set; }
    public object? LargeImage { get; set; }
}

public class PushButtonData : ButtonData
{
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
    {
        AssemblyName = assemblyName;
        ClassName = className;
    }

    public string AssemblyName { get; set; }
    public string ClassName { get; set; }
    public string? AvailabilityClassName { get; set; }
}

public abstract class RibbonItem
{
    private ContextualHelp? _help;

    internal RibbonItem(RibbonPanel panel, RibbonItemData data)
    {
        Panel = panel;
        Name = data.Name;
        ItemText = data.Text;
        ToolTip = data.ToolTip;
        LongDescription = data.LongDescription;
        ToolTipImage = data.ToolTipImage;
        _help = data.Help;
    }

    internal RibbonPanel Panel { get; }
    internal bool InSlideOut { get; init; }
    public string Name { get; }
    public string ItemText { get; set; }
    public string? ToolTip { get; set; }
    public string? LongDescription { get; set; }
    public object? ToolTipImage { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;
    public abstract RibbonItemType ItemType { get; }
    public void SetContextualHelp(ContextualHelp help) => _help = help;
    public ContextualHelp? GetContextualHelp() => _help;
}

public abstract class RibbonButton : RibbonItem
{
    internal RibbonButton(RibbonPanel panel, ButtonData data) : base(panel, data)
    {
        Image = data.Image;
        LargeImage = data.LargeImage;
    }

    public object? Image { get; set; }
    public object? LargeImage { get; set; }
}

public class PushButton : RibbonButton
{
    internal PushButton(RibbonPanel panel, PushButtonData data) : base(panel, data)
    {
        AssemblyName = data.AssemblyName;
        ClassName = data.ClassName;
        AvailabilityClassName = data.AvailabilityClassName;
    }

    public override RibbonItemType ItemType => RibbonItemType.PushButton;
    public string AssemblyName { get; }
    public string ClassName { get; }
    public string? AvailabilityClassName { get; set; }
}

/// <summary>A panel on a tab; items after AddSlideOut go to its slide-out.</summary>
public class RibbonPanel
{
    private readonly List<RibbonItem> _items = [];
    private bool _slideOut;

    internal RibbonPanel(string tabName, string name)
    {
        TabName = tabName;
        Name = name;
        Source = new Autodesk.Windows.RibbonPanel(name, this);
        Source.Source.Id = "CustomCtrl_%" + tabName + "%" + name;
    }

    internal string TabName { get; }
    internal Autodesk.Windows.RibbonPanel Source { get; }
    public string Name { get; }
    public string Title { get => Source.Source.Title; set => Source.Source.Title = value; }
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;

    public RibbonItem AddItem(RibbonItemData itemData)
    {
        if (_items.Any(i => i.Name == itemData.Name))
            throw new Exceptions.ArgumentException("An item named " + itemData.Name + " already exists in the panel.");
        // Only push buttons are built here. Any other item data (pulldown, split, radio-group,
        // combo-box or text-box) throws ArgumentException in this stub, unlike the host's AddItem,
        // which accepts them. The duplicate-name check runs first, so an unsupported item whose
        // name is already taken fails with the duplicate message instead.
        RibbonItem item = itemData switch
        {
            PushButtonData push => new PushButton(this, push) { InSlideOut = _slideOut },
            _ => throw new Exceptions.ArgumentException("The stand-in adds push buttons only."),
        };
        _items.Add(item);
        Source.Source.Items.Add(new Autodesk.Windows.RibbonButton(item));
        return item;
    }

    /// <summary>
    /// The host stacks the two or three items vertically in one slot, but this stub adds them as
    /// ordinary items one after another, so Describe prints them as separate lines with no
    /// stacking. If the second or third name is a duplicate, it throws after the earlier items have
    /// already been added to the panel.
    /// </summary>
    public IList<RibbonItem> AddStackedItems(RibbonItemData a, RibbonItemData b) => [AddItem(a), AddItem(b)];
    public IList<RibbonItem> AddStackedItems(RibbonItemData a, RibbonItemData b, RibbonItemData c) => [AddItem(a), AddItem(b), AddItem(c)];
    /// <summary>
    /// This body is empty in this stub, unlike the host, which adds a separator to the panel.
    /// Nothing is recorded here, so Describe shows no separator.
    /// </summary>
    public void AddSeparator() { }
    public void AddSlideOut() => _slideOut = true;
    public IList<RibbonItem> GetItems() => _items.ToList();
}

/// <summary>The session's ribbon: tabs in order, each with its panels (kept in Autodesk.Windows order).</summary>
public class Ribbon
{
    internal const string AddInsTab = "Add-Ins";

    internal Ribbon()
    {
        Control.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = AddInsTab, Title = AddInsTab, Name = AddInsTab });
    }

    internal Autodesk.Windows.RibbonControl Control { get; } = new();

    internal void CreateTab(string name)
    {
        if (name == AddInsTab || Control.Tabs.Any(t => t.Id == name))
            throw new Exceptions.ArgumentException("The tab " + name + " already exists.");
        Control.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = name, Title = name, Name = name });
    }

    internal RibbonPanel CreatePanel(string tabName, string panelName)
    {
        var tab = Control.Tabs.FirstOrDefault(t => t.Id == tabName)
                  ?? throw new Exceptions.ArgumentException("The tab " + tabName + " does not exist.");
        if (Panels(tabName).Any(p => p.Name == panelName))
            throw new Exceptions.ArgumentException("A panel named " + panelName + " already exists on " + tabName + ".");
        var panel = new RibbonPanel(tabName, panelName);
        tab.Panels.Add(panel.Source);
        return panel;
    }

    internal List<RibbonPanel> Panels(string tabName) =>
        Control.Tabs.FirstOrDefault(t => t.Id == tabName)?.Panels.Select(p => p.Owner).OfType<RibbonPanel>().ToList()
        ?? throw new Exceptions.ArgumentException("The tab " + tabName + " does not exist.");

    /// <summary>The ribbon as text: one line per tab, panel and item, with what each item runs.</summary>
    public IEnumerable<string> Describe()
    {
        foreach (var tab in Control.Tabs.Where(t => t.Panels.Count > 0))
        {
            yield return "Tab \"" + tab.Title + "\"";
            foreach (var source in tab.Panels)
            {
                if (source.Owner is not RibbonPanel panel) continue;
                yield return "  Panel \"" + panel.Name + "\" (title \"" + panel.Title.Replace("\u200b", "\\u200b").Replace("\u200B", "\\u200B") + "\")";
                foreach (var item in panel.GetItems())
                {
                    var text = item.ItemText.Replace("\n", "\\n");
                    var line = "    " + (item.InSlideOut ? "[slide-out] " : "") + item.ItemType + " \"" + text + "\" (" + item.Name + ")";
                    if (item is PushButton b)
                    {
                        line += " -> " + b.ClassName;
                        if (b.AvailabilityClassName is not null) line += ", availability " + b.AvailabilityClassName;
                        line += "; image " + Image(b.Image) + ", large image " + Image(b.LargeImage);
                    }
                    if (!item.Enabled) line += "; disabled";
                    yield return line;
                    if (!string.IsNullOrEmpty(item.ToolTip)) yield return "      tooltip: " + item.ToolTip.Replace("\n", "\\n");
                    if (item.GetContextualHelp() is { } help) yield return "      help: " + help.HelpType + " " + help.HelpPath;
                }
            }
        }
    }

    private static string Image(object? image) => image switch
    {
        null => "none",
        string s => s,
        _ => image.GetType().Name,
    };
}
