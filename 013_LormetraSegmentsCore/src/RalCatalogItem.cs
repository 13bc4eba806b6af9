/*
 * Holds one RAL palette entry with its code, English and Russian names, and color. It exposes a
 * display name that follows the global RAL language setting, and raises change notifications so
 * bound views refresh when that setting switches.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Код RAL и имя из палитры.
/// </summary>
public sealed class RalCatalogItem : INotifyPropertyChanged
{
    public RalCatalogItem(string code, string nameEn, string nameRu, SegmentColor color)
    {
        Code = code;
        NameEn = nameEn;
        // A blank Russian name falls back to the English one, so the Russian display is never
        // empty unless the English name is too.
        NameRu = string.IsNullOrWhiteSpace(nameRu) ? nameEn : nameRu;
        Color = color;
    }

    public string Code { get; }
    public string NameEn { get; }
    public string NameRu { get; }

    /// <summary>Имя на языке, выбранном в настройках.</summary>
    public string Name => RalDisplayLanguage.Current == RalNameLanguage.Russian ? NameRu : NameEn;

    public string Display => Code + " — " + Name;

    public SegmentColor Color { get; }

    /// <summary>Обновляет Name и Display после смены языка.</summary>
    internal void NotifyLanguageChanged()
    {
        // Name and Display are computed from RalDisplayLanguage.Current rather than stored, so
        // raising both events is what makes bindings re-read them.
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Display));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
