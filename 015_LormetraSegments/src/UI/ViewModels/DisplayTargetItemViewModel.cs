/*
 * One view or sheet row in the segment display list. Its id, name and labels are fixed at
 * construction, and only IsSelected changes, raising a change notification through
 * ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Core;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>Строка списка отображения сегментов (view или лист).</summary>
public sealed class DisplayTargetItemViewModel : ObservableObject
{
    private bool _isSelected;

    public DisplayTargetItemViewModel(
        long elementIdValue,
        string name,
        bool isSheet,
        string modeLabel,
        string kindLabel,
        DisplayTargetCategory category)
    {
        ElementIdValue = elementIdValue;
        Name = name;
        IsSheet = isSheet;
        ModeLabel = modeLabel;
        KindLabel = kindLabel;
        Category = category;
    }

    public long ElementIdValue { get; }

    public string Name { get; }

    public bool IsSheet { get; }

    public DisplayTargetCategory Category { get; }

    public string KindLabel { get; }

    public string ModeLabel { get; }

    public bool IsSelected
    {
        get => _isSelected;
        // SetProperty raises PropertyChanged only when the value actually changes.
        set => SetProperty(ref _isSelected, value);
    }
}
