/*
 * Keeps a RAL code, the matching catalog entry and an RGB construction color in line with each
 * other as any of them is edited. Choosing a catalog item sets both the code and the color. Typing
 * a code looks it up and, if it is known, selects the item and copies its color; the RGB values
 * can also be edited on their own. _suppressRalSync is raised around every update made from code,
 * so writes during one synchronization cannot start another through the RalCode setter.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>Выбор RAL и цвета заливки.</summary>
public sealed class RalSelectionViewModel : ObservableObject
{
    private string _ralCode = SegmentDefinition.DefaultRalCode;
    private int _constructionR = SegmentDefinition.DefaultConstructionColor.R;
    private int _constructionG = SegmentDefinition.DefaultConstructionColor.G;
    private int _constructionB = SegmentDefinition.DefaultConstructionColor.B;
    private RalCatalogItem? _selectedRal;
    /// <summary>
    /// True while code, selection and color are being set from code; the RalCode setter ignores
    /// incoming values then, so no second sync can start while one is running.
    /// </summary>
    private bool _suppressRalSync;

    public ObservableCollection<RalCatalogItem> RalOptions { get; } = new();

    public RalSelectionViewModel()
    {
        foreach (var item in RalColorLookup.GetAll())
            RalOptions.Add(item);

        // Sets the selection from the default code without raising notifications, because no
        // handler can be subscribed yet inside the constructor.
        _selectedRal = FindCatalogItem(_ralCode);
    }

    /// <summary>Выбранная позиция каталога RAL.</summary>
    public RalCatalogItem? SelectedRal
    {
        get => _selectedRal;
        set
        {
            // Clearing the selection only clears it; the code and color keep their last values.
            if (value is null)
            {
                if (_selectedRal is not null)
                {
                    _selectedRal = null;
                    OnPropertyChanged(nameof(SelectedRal));
                }

                return;
            }

            SelectCatalogItem(value);
        }
    }

    public void SelectCatalogItem(RalCatalogItem item)
    {
        if (item is null)
            throw new ArgumentNullException(nameof(item));

        // Notification is raised only when a different instance is picked, but the code and color
        // are applied again even for the same item, which restores them if they had been edited.
        if (!ReferenceEquals(_selectedRal, item))
        {
            _selectedRal = item;
            OnPropertyChanged(nameof(SelectedRal));
        }

        _suppressRalSync = true;
        try
        {
            ApplyCatalogSelection(item);
        }
        finally
        {
            _suppressRalSync = false;
        }
    }

    public string RalCode
    {
        get => _ralCode;
        set
        {
            // While a sync is running, any write to RalCode is dropped entirely, not held back for
            // later.
            if (_suppressRalSync)
                return;

            var normalized = RalColorLookup.NormalizeCode(value);
            // Setting a code equal to the current normalized one does nothing, so the catalog
            // lookup runs only on a real change.
            if (!SetProperty(ref _ralCode, normalized))
                return;

            // An unknown code clears the selection, because FindCatalogItem returns null, and
            // leaves the RGB values as they were.
            SyncFromCode(normalized);
        }
    }

    public int ConstructionR
    {
        get => _constructionR;
        // Values outside 0–255 are clamped: 300 becomes 255 and -5 becomes 0, so the byte casts in
        // GetConstructionColor cannot wrap.
        set => SetProperty(ref _constructionR, ClampByte(value));
    }

    public int ConstructionG
    {
        get => _constructionG;
        set => SetProperty(ref _constructionG, ClampByte(value));
    }

    public int ConstructionB
    {
        get => _constructionB;
        set => SetProperty(ref _constructionB, ClampByte(value));
    }

    public SegmentColor GetConstructionColor() =>
        new((byte)ConstructionR, (byte)ConstructionG, (byte)ConstructionB);

    public void ResetDefaults()
    {
        // The flag covers the notifications raised here, so a handler that writes RalCode back
        // during them is ignored instead of starting a new lookup.
        _suppressRalSync = true;
        try
        {
            ApplyRalCode(SegmentDefinition.DefaultRalCode);
            SetConstructionColor(SegmentDefinition.DefaultConstructionColor);
            SetSelectedRal(FindCatalogItem(SegmentDefinition.DefaultRalCode));
        }
        finally
        {
            _suppressRalSync = false;
        }
    }

    public void LoadFrom(SegmentDefinition definition)
    {
        LoadFromPaint(definition.RalCode, definition.ConstructionColor);
    }

    public void LoadFromPaint(string ralCode, SegmentColor constructionColor)
    {
        _suppressRalSync = true;
        try
        {
            // The code is normalized by SegmentDefinition and again by ApplyRalCode through
            // RalColorLookup; the saved color is applied as it is, even if it differs from the
            // catalog color for that code.
            ApplyRalCode(SegmentDefinition.NormalizeRalCode(ralCode));
            SetConstructionColor(constructionColor);
            // The selection is looked up from the stored _ralCode, that is, after both
            // normalizations.
            SetSelectedRal(FindCatalogItem(_ralCode));
        }
        finally
        {
            _suppressRalSync = false;
        }
    }

    private void SyncFromCode(string normalizedCode)
    {
        _suppressRalSync = true;
        try
        {
            var catalogItem = FindCatalogItem(normalizedCode);
            SetSelectedRal(catalogItem);

            // The color is copied only for codes with known RGB values; an unknown code keeps the
            // current color.
            if (RalColorLookup.TryGetRgb(normalizedCode, out var color))
                SetConstructionColor(color);
        }
        finally
        {
            _suppressRalSync = false;
        }
    }

    private void ApplyCatalogSelection(RalCatalogItem item)
    {
        ApplyRalCode(item.Code);
        SetConstructionColor(item.Color);
    }

    private void ApplyRalCode(string ralCode)
    {
        // Writes the field directly, skipping the RalCode setter and its SyncFromCode call, and
        // always raises the notification.
        _ralCode = RalColorLookup.NormalizeCode(ralCode);
        OnPropertyChanged(nameof(RalCode));
    }

    private void SetSelectedRal(RalCatalogItem? item)
    {
        // Only the same catalog instance counts as unchanged, since this compares references.
        if (ReferenceEquals(_selectedRal, item))
            return;

        _selectedRal = item;
        OnPropertyChanged(nameof(SelectedRal));
    }

    private void SetConstructionColor(SegmentColor color)
    {
        // Goes through the public setters, so each channel is clamped and raises its own
        // notification.
        ConstructionR = color.R;
        ConstructionG = color.G;
        ConstructionB = color.B;
    }

    private static RalCatalogItem? FindCatalogItem(string code) =>
        RalColorLookup.TryGetCatalogItem(code, out var item) ? item : null;

    private static int ClampByte(int value) => Math.Max(0, Math.Min(255, value));
}
