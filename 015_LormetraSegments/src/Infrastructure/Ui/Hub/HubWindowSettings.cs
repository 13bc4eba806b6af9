/*
 * Saves and restores the hub window's position, size and last selected section, and the column
 * layout of each grid, through the user settings store. LoadLayout checks the saved bounds against
 * the current virtual screen with HubWindowBounds.TryCreate and falls back to a default layout;
 * Apply then puts the result on a window. SaveLayout and SaveColumnLayout each load the current
 * settings, replace only their own part through a With... call and save the whole object back, so
 * every save reads, changes and writes the store. ApplyColumnLayout restores widths and column
 * order only when the stored arrays have as many entries as the grid has columns.
 */
using System.Windows;
using System.Windows.Controls;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.UI.Abstractions;
using Lormetra.Segments.UI.Hub;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

public sealed class HubWindowSettings : IHubWindowSettings
{
    private readonly IUserSettingsStore _userSettingsStore;

    public HubWindowSettings(IUserSettingsStore userSettingsStore)
    {
        _userSettingsStore = userSettingsStore ?? throw new ArgumentNullException(nameof(userSettingsStore));
    }

    public HubWindowLayout LoadLayout()
    {
        var settings = _userSettingsStore.Load();
        // The section is parsed before the bounds are checked, so both the default path and the
        // saved-bounds path carry the same section.
        var section = ParseSection(settings.HubLastSection);
        // Saved bounds are checked against the whole virtual screen, which spans all monitors, as
        // it is now and not as it was when the bounds were saved.
        var virtualLeft = SystemParameters.VirtualScreenLeft;
        var virtualTop = SystemParameters.VirtualScreenTop;
        var virtualWidth = SystemParameters.VirtualScreenWidth;
        var virtualHeight = SystemParameters.VirtualScreenHeight;

        if (!HubWindowBounds.TryCreate(
                settings.HubLeft,
                settings.HubTop,
                settings.HubWidth,
                settings.HubHeight,
                virtualLeft,
                virtualTop,
                virtualWidth,
                virtualHeight,
                out var left,
                out var top,
                out var width,
                out var height))
        {
            // When the check fails, the saved numbers are dropped entirely and the default layout
            // for the current virtual screen is used, still keeping the parsed section.
            return HubWindowLayout.CreateDefault(
                virtualLeft,
                virtualTop,
                virtualWidth,
                virtualHeight,
                section);
        }

        // hasSavedBounds: true records that the position came from the settings store and not from
        // the default.
        return new HubWindowLayout(left, top, width, height, section, hasSavedBounds: true);
    }

    public void Apply(Window window, HubWindowLayout layout)
    {
        if (window is null)
            throw new ArgumentNullException(nameof(window));
        if (layout is null)
            throw new ArgumentNullException(nameof(layout));

        window.Width = layout.Width;
        window.Height = layout.Height;
        // Left and Top only take effect when the startup location is Manual; otherwise WPF would
        // place the window itself.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = layout.Left;
        window.Top = layout.Top;
    }

    public void SaveLayout(Window window, HubSection section)
    {
        if (window is null)
            throw new ArgumentNullException(nameof(window));

        var left = window.Left;
        var top = window.Top;
        var width = window.Width;
        var height = window.Height;

        // When the window is maximized or minimized, Left, Top, Width and Height describe that
        // state, so RestoreBounds is saved instead and the window reopens at its normal size.
        if (window.WindowState != WindowState.Normal)
        {
            var restore = window.RestoreBounds;
            left = restore.Left;
            top = restore.Top;
            width = restore.Width;
            height = restore.Height;
        }

        var virtualLeft = SystemParameters.VirtualScreenLeft;
        var virtualTop = SystemParameters.VirtualScreenTop;
        var virtualWidth = SystemParameters.VirtualScreenWidth;
        var virtualHeight = SystemParameters.VirtualScreenHeight;

        // The out arguments reuse the same locals, so on success the checked values overwrite the
        // raw ones.
        if (!HubWindowBounds.TryCreate(
                left,
                top,
                width,
                height,
                virtualLeft,
                virtualTop,
                virtualWidth,
                virtualHeight,
                out left,
                out top,
                out width,
                out height))
        {
            // If the check fails, the current Left and Top are kept as they are and the size is
            // only raised to the minimum, so this method writes the settings on every call that
            // gets past the null check.
            left = window.Left;
            top = window.Top;
            width = Math.Max(HubWindowBounds.MinWidth, window.Width);
            height = Math.Max(HubWindowBounds.MinHeight, window.Height);
        }

        // Loading right before saving means the save starts from the settings as they are now, so
        // parts written elsewhere since the window opened are not replaced with old values.
        var settings = _userSettingsStore.Load()
            .WithHubWindow(
                section.ToString(),
                left,
                top,
                width,
                height);

        _userSettingsStore.Save(settings);
    }

    /// <summary>
    /// Unknown, null or undefined numeric values (for example "42") fall back to Catalog; names
    /// match case-insensitively.
    /// </summary>
    public static HubSection ParseSection(string? value) =>
        Enum.TryParse<HubSection>(value, ignoreCase: true, out var section) &&
        Enum.IsDefined(section)
            ? section
                    : HubSection.Catalog;

    public void ApplyColumnLayout(DataGrid grid, string gridKey)
    {
        if (grid is null)
            throw new ArgumentNullException(nameof(grid));
        // A null or empty key is treated as nothing to restore, with no exception.
        if (string.IsNullOrEmpty(gridKey))
            return;

        var settings = _userSettingsStore.Load();
        IReadOnlyDictionary<string, Lormetra.Segments.Core.Models.HubColumnLayout>? layouts = settings.HubColumnLayouts;
        // A missing dictionary, a missing key and a null entry all leave the grid's current layout
        // untouched.
        if (layouts is null ||
            !layouts.TryGetValue(gridKey, out var layout) ||
            layout is null)
        {
            return;
        }

        var columns = grid.Columns;
        // A grid with no columns has nothing to match the stored arrays against.
        if (columns.Count == 0)
            return;

        // Widths are applied before order, and each helper checks its own array lengths, so a
        // layout with bad display indices can still restore widths.
        ApplyWidths(columns, layout);
        ApplyDisplayIndices(columns, layout);
    }

    public void SaveColumnLayout(DataGrid grid, string gridKey)
    {
        if (grid is null)
            throw new ArgumentNullException(nameof(grid));
        if (string.IsNullOrEmpty(gridKey))
            return;

        var columns = grid.Columns;
        if (columns.Count == 0)
            return;

        // These three parallel arrays are indexed by position in grid.Columns, not by display
        // order, which is how ApplyWidths and ApplyDisplayIndices read them back.
        var widths = new double[columns.Count];
        var unitTypes = new int[columns.Count];
        var displayIndices = new int[columns.Count];

        for (var i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            var length = column.Width;
            // The value and the unit type are stored separately: a 2* column is saved as 2 plus
            // the integer value of Star, and is rebuilt as new DataGridLength(2, Star).
            widths[i] = length.Value;
            unitTypes[i] = (int)length.UnitType;
            displayIndices[i] = column.DisplayIndex;
        }

        var gridLayout = new Lormetra.Segments.Core.Models.HubColumnLayout
        {
            Widths = widths,
            WidthUnitTypes = unitTypes,
            DisplayIndices = displayIndices
        };

        var settings = _userSettingsStore.Load()
            .WithHubColumnLayout(gridKey, gridLayout);
        _userSettingsStore.Save(settings);
    }

    private static void ApplyWidths(
        System.Collections.ObjectModel.ObservableCollection<DataGridColumn> columns,
        Lormetra.Segments.Core.Models.HubColumnLayout layout)
    {
        var widths = layout.Widths;
        var unitTypes = layout.WidthUnitTypes;

        // A count mismatch means the stored positions no longer line up with the grid's columns,
        // so no widths are applied at all.
        if (widths.Count != columns.Count ||
            unitTypes.Count != columns.Count)
        {
            return;
        }

        for (var i = 0; i < columns.Count; i++)
        {
            // The int is cast back to the enum it was stored from in SaveColumnLayout.
            var unit = (DataGridLengthUnitType)unitTypes[i];
            columns[i].Width = new DataGridLength(widths[i], unit);
        }
    }

    private static void ApplyDisplayIndices(
        System.Collections.ObjectModel.ObservableCollection<DataGridColumn> columns,
        Lormetra.Segments.Core.Models.HubColumnLayout layout)
    {
        var indices = layout.DisplayIndices;
        if (indices.Count != columns.Count)
            return;

        // До установки DisplayIndex: каждый индекс валиден и встречается ровно один раз.
        var seen = new bool[indices.Count];
        foreach (var index in indices)
        {
            if (index < 0 || index >= indices.Count || seen[index])
                return;
            seen[index] = true;
        }

        // Columns are set in ascending order of target index, so a column already placed at a
        // lower position is not shifted by later assignments; for indices [2,0,1], columns 1, 2
        // and 0 get indices 0, 1 and 2 in that order.
        var columnOrder = Enumerable.Range(0, columns.Count)
            .OrderBy(i => indices[i])
            .ToArray();

        foreach (var i in columnOrder)
            columns[i].DisplayIndex = indices[i];
    }
}
