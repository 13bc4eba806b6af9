/*
 * Edits the placement overlap and side offset shared by one or more existing plates of a single
 * segment definition. LoadFrom copies a CatalogPlateEditTarget into the view model: effective
 * sizes stay in feet, while offsets become editable text in the current display unit. Either
 * offset is left blank and flagged as mixed when the target has no single baseline value.
 * GetSaveError and the public Validate methods parse that text and check it against the effective
 * length or width. The view model subscribes to language and unit changes in its constructor, so
 * Dispose must be called to detach it from both services.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Localization;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>
/// View model for placement parameter editing on existing plates.
/// </summary>
public sealed class SegmentPlateEditViewModel : ObservableObject, IDisposable
{
    private readonly ILocalizationService _localization;
    private readonly IUnitService _unitService;
    /// <summary>
    /// Stays Guid.Empty until LoadFrom runs; IsSameEditTarget compares incoming targets against it.
    /// </summary>
    private Guid _definitionId;
    private bool _isMixedOverlap;
    private bool _isMixedSideOffset;
    private int _targetCount;
    private double _effectiveLengthFeet;
    private double _effectiveWidthFeet;
    /// <summary>
    /// Unit system the offset texts are currently written in. OnUnitSystemChanged reads it before
    /// replacing it, so the old text is parsed in the unit it was typed in.
    /// </summary>
    private LengthUnitSystem _unitSystem;
    /// <summary>
    /// Null until LoadFrom runs; after that, only its thickness is read, to redraw
    /// DimensionsDisplay after a unit change.
    /// </summary>
    private SegmentDefinition? _definition;
    private string _mark = string.Empty;
    private string _dimensionsDisplay = string.Empty;
    private string _overlapText = string.Empty;
    private string _sideOffsetText = string.Empty;
    private IReadOnlyList<Guid> _segmentIds = Array.Empty<Guid>();

    public SegmentPlateEditViewModel(
        ILocalizationService localization,
        IUnitService? unitService = null)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _unitService = unitService ?? new UnitService();
        _unitSystem = _unitService.UnitSystem;
        _localization.LanguageChanged += OnLanguageChanged;
        // A unit system change converts the loaded values and refreshes the labels, because every
        // unit-bearing label embeds the unit symbol.
        _unitService.UnitSystemChanged += OnUnitSystemChanged;
    }

    public Guid DefinitionId => _definitionId;

    public string Mark
    {
        get => _mark;
        private set => SetProperty(ref _mark, value);
    }

    public string DimensionsDisplay
    {
        get => _dimensionsDisplay;
        private set => SetProperty(ref _dimensionsDisplay, value);
    }

    public string OverlapText
    {
        get => _overlapText;
        // Null becomes an empty string and nothing is validated here; OverlapMillimeters parses
        // the text again on every read.
        set => SetProperty(ref _overlapText, value ?? string.Empty);
    }

    /// <summary>
    /// Null whenever the text does not parse in the current display unit; the value is in display
    /// units, whatever the name says.
    /// </summary>
    public double? OverlapMillimeters =>
        TryParseOffsetText(OverlapText, out var overlapMillimeters) ? overlapMillimeters : null;

    public string SideOffsetText
    {
        get => _sideOffsetText;
        set => SetProperty(ref _sideOffsetText, value ?? string.Empty);
    }

    public double? SideOffsetMillimeters =>
        TryParseOffsetText(SideOffsetText, out var sideOffsetMillimeters) ? sideOffsetMillimeters : null;

    public bool IsMixedOverlap
    {
        get => _isMixedOverlap;
        private set => SetProperty(ref _isMixedOverlap, value);
    }

    public bool IsMixedSideOffset
    {
        get => _isMixedSideOffset;
        private set => SetProperty(ref _isMixedSideOffset, value);
    }

    public int TargetCount
    {
        get => _targetCount;
        private set => SetProperty(ref _targetCount, value);
    }

    public IReadOnlyList<Guid> SegmentIds => _segmentIds;

    public string LabelOverlapMillimeters =>
        _localization.Current.LabelOverlap(_unitService.UnitSymbol);

    public string LabelSideOffsetMillimeters =>
        _localization.Current.LabelSideOffset(_unitService.UnitSymbol);

    public string LabelMixedOverlap => _localization.Current.LabelMixedOverlap;

    public string LabelMixedSideOffset => _localization.Current.LabelMixedSideOffset;

    public string LabelDimensions => _localization.Current.LabelDimensions;

    public string GroupGeneral => _localization.Current.GroupGeneral;
    public string GroupOverlap => _localization.Current.GroupOverlap;
    public string GroupSideOffset => _localization.Current.GroupSideOffset;
    public string ColumnMark => _localization.Current.ColumnMark;

    /// <summary>
    /// Matches when the definition and the set of plate ids agree, so a caller can tell whether the
    /// target is already loaded.
    /// </summary>
    public bool IsSameEditTarget(CatalogPlateEditTarget? target)
    {
        if (target is null)
            return false;
        if (target.DefinitionId != _definitionId)
            return false;
        if (target.SegmentIds.Count != _segmentIds.Count)
            return false;

        // The ids go into a hash set, so the check ignores the order in which the target lists its
        // plates.
        var shownIds = new HashSet<Guid>(_segmentIds);
        foreach (var segmentId in target.SegmentIds)
        {
            if (!shownIds.Contains(segmentId))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces the whole edit state. Both arguments are required, and the segment id list is kept
    /// as the target's own reference.
    /// </summary>
    public void LoadFrom(CatalogPlateEditTarget target, SegmentDefinition definition)
    {
        if (target is null)
            throw new ArgumentNullException(nameof(target));
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        _definitionId = target.DefinitionId;
        _definition = definition;
        Mark = target.Mark;
        _effectiveLengthFeet = target.EffectiveLengthFeet;
        _effectiveWidthFeet = target.EffectiveWidthFeet;
        _segmentIds = target.SegmentIds;
        TargetCount = target.SegmentIds.Count;
        // A null baseline means the plates have no common value: the mixed flag is set and the
        // matching text is left empty.
        IsMixedOverlap = target.BaselineOverlapFeet is null;
        IsMixedSideOffset = target.BaselineSideOffsetFeet is null;

        DimensionsDisplay = _unitService.FormatDimensions(
            target.EffectiveLengthFeet,
            target.EffectiveWidthFeet,
            definition.Dimensions.Thickness);

        // Baselines are stored in feet and shown in the display unit. For example, 250.4567
        // display units becomes "250.457".
        OverlapText = target.BaselineOverlapFeet is double overlapFeet
            ? FormatOffsetMillimeters(_unitService.FeetToDisplay(overlapFeet))
            : string.Empty;
        SideOffsetText = target.BaselineSideOffsetFeet is double sideOffsetFeet
            ? FormatOffsetMillimeters(_unitService.FeetToDisplay(sideOffsetFeet))
            : string.Empty;
    }

    /// <summary>
    /// Validates the current edit state. Returns an error message, or <c>null</c> when valid.
    /// </summary>
    public string? GetSaveError()
    {
        // Checks run in a fixed order (overlap parse, overlap range, side-offset parse,
        // side-offset range), and the first failure is the only message returned.
        if (!TryParseOffsetText(OverlapText, out var overlapMillimeters))
            return _localization.Current.ValidationOverlap;

        var overlapError = ValidateOverlap(overlapMillimeters);
        if (overlapError is not null)
            return overlapError;

        if (!TryParseOffsetText(SideOffsetText, out var sideOffsetMillimeters))
            return _localization.Current.ValidationSideOffset;

        return ValidateSideOffset(sideOffsetMillimeters);
    }

    /// <summary>
    /// Validates an overlap value in millimeters against the effective plate length.
    /// </summary>
    public string? ValidateOverlap(double overlapMillimeters)
    {
        // The range is open and symmetric around zero. If the effective length is 1000 display
        // units, 999.9 and -999.9 pass, but 1000 and -1000 are rejected.
        var lengthMillimeters = _unitService.FeetToDisplay(_effectiveLengthFeet);
        if (overlapMillimeters <= -lengthMillimeters || overlapMillimeters >= lengthMillimeters)
            return _localization.Current.ValidationOverlap;

        return null;
    }

    /// <summary>
    /// Validates a side offset value in millimeters against the effective plate width.
    /// </summary>
    public string? ValidateSideOffset(double sideOffsetMillimeters)
    {
        // Uses the same open interval as ValidateOverlap, bounded by the effective width converted
        // from feet.
        var widthMillimeters = _unitService.FeetToDisplay(_effectiveWidthFeet);
        if (sideOffsetMillimeters <= -widthMillimeters || sideOffsetMillimeters >= widthMillimeters)
            return _localization.Current.ValidationSideOffset;

        return null;
    }

    /// <summary>
    /// Only the label properties are raised. Mark, the texts and the flags do not depend on the
    /// language. OnUnitSystemChanged reuses this method because two of the labels carry the unit
    /// symbol.
    /// </summary>
    public void NotifyLanguageChanged()
    {
        OnPropertyChanged(nameof(LabelOverlapMillimeters));
        OnPropertyChanged(nameof(LabelSideOffsetMillimeters));
        OnPropertyChanged(nameof(LabelMixedOverlap));
        OnPropertyChanged(nameof(LabelMixedSideOffset));
        OnPropertyChanged(nameof(LabelDimensions));
        OnPropertyChanged(nameof(GroupGeneral));
        OnPropertyChanged(nameof(GroupOverlap));
        OnPropertyChanged(nameof(GroupSideOffset));
        OnPropertyChanged(nameof(ColumnMark));
    }

    private void OnLanguageChanged() => NotifyLanguageChanged();

    private void OnUnitSystemChanged()
    {
        // The previous system must be captured before _unitSystem is updated, otherwise
        // ConvertOffsetText would parse the old text as if it were in the new unit.
        var previousSystem = _unitSystem;
        _unitSystem = _unitService.UnitSystem;
        OverlapText = ConvertOffsetText(OverlapText, previousSystem);
        SideOffsetText = ConvertOffsetText(SideOffsetText, previousSystem);
        // Before LoadFrom there is no thickness to format, so DimensionsDisplay stays as it is.
        if (_definition is not null)
        {
            DimensionsDisplay = _unitService.FormatDimensions(
                _effectiveLengthFeet,
                _effectiveWidthFeet,
                _definition.Dimensions.Thickness);
        }

        NotifyLanguageChanged();
    }

    /// <summary>
    /// Parses the text in the previous unit to get feet, then formats those feet in the new display
    /// unit. Text that does not parse, including an empty mixed field, is returned unchanged.
    /// </summary>
    private string ConvertOffsetText(string text, LengthUnitSystem previousSystem) =>
        LengthInputParser.TryParse(text, previousSystem, out _, out var feet)
            ? FormatOffsetMillimeters(_unitService.FeetToDisplay(feet))
            : text;

    /// <summary>
    /// Detaches both handlers added in the constructor. Without this, the shared services keep this
    /// instance alive and keep updating it.
    /// </summary>
    public void Dispose()
    {
        _localization.LanguageChanged -= OnLanguageChanged;
        _unitService.UnitSystemChanged -= OnUnitSystemChanged;
    }

    internal bool TryParseOverlapText(string? text, out double value) =>
        TryParseOffsetText(text, out value);

    /// <summary>
    /// Parsing is delegated to the unit service, so the accepted syntax and the unit follow the
    /// current display system.
    /// </summary>
    internal bool TryParseOffsetText(string? text, out double value) =>
        _unitService.TryParseDisplay(text, out value);

    /// <summary>
    /// Uses at most three decimals and the current culture's separator, so 12.3456 becomes
    /// "12.346", or "12,346" in a comma-decimal culture.
    /// </summary>
    private static string FormatOffsetMillimeters(double millimeters) =>
        millimeters.ToString("0.###", CultureInfo.CurrentCulture);
}
