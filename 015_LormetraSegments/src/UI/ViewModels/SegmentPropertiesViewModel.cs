/*
 * Backs a dialog where the user either defines a new segment type or picks an existing catalog
 * type, whose values are then copied into the fields. Changing SelectedOption runs ApplySelection.
 * This either resets the colour, image and group defaults for the placeholder, or calls
 * LoadFromDefinition to fill in the type's values. Length, width, thickness, overlap and side
 * offset each have a numeric property and a text property that keep each other in step, in display
 * units. A unit change rescales all of them by a single ratio. GetSaveError combines IsValid, the
 * external mark check, the image file check and the placement range checks into one message.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Lormetra.Segments.Core;
using Microsoft.Win32;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>
/// View model for the segment properties dialog (new type or parameter edit).
/// </summary>
public sealed class SegmentPropertiesViewModel : ObservableObject
{
    private SegmentTypeOption? _selectedOption;
    private string _description = null!;
    private string _unfoldedWidth = null!;
    private double _lengthMillimeters;
    private double _widthMillimeters;
    private double _thicknessMillimeters;
    private double _overlapMillimeters;
    private double _sideOffsetMillimeters;
    private int _previewR;
    private int _previewG;
    private int _previewB;
    private string? _imagePath;
    private bool _isParametersExpanded;
    private readonly ILocalizationService _localization;
    private readonly IUnitService _unitService;
    private string _mark = string.Empty;
    /// <summary>
    /// Default group for new types; ApplySelection restores the same default.
    /// </summary>
    private string _scheduleGroup = Domain.SegmentDefinition.DefaultScheduleGroup;
    private string _lengthText = string.Empty;
    private string _widthText = string.Empty;
    private string _thicknessText = string.Empty;
    private string _overlapText = string.Empty;
    private string _sideOffsetText = string.Empty;
    /// <summary>
    /// True while OverlapText is empty or parses. It is false only after unparsable text has been
    /// entered, and ValidatePlacementOffsets then reports an overlap error.
    /// </summary>
    private bool _overlapTextParsed = true;
    private bool _sideOffsetTextParsed = true;
    /// <summary>
    /// Display value of 1000 feet in the current unit system. A unit change divides the new value
    /// by this one to get the factor for rescaling every stored number.
    /// </summary>
    private double _displayPerThousandFeet;

    /// <summary>Dropdown entries including the new-type placeholder.</summary>
    public ObservableCollection<SegmentTypeOption> Options { get; } = new();

    /// <summary>Color applied to the placeholder preview.</summary>
    public SegmentColor NewTypeColor { get; set; } = SegmentColor.Default;

    public SegmentPropertiesViewModel(
        ILocalizationService localization,
        IUnitService? unitService = null)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _unitService = unitService ?? new UnitService();
        Ral = new RalSelectionViewModel();
        BrowseImageCommand = new RelayCommand(ExecuteBrowseImage);
        // The clear command is enabled only while an image is set; the ImagePath setter re-queries
        // it after each change.
        ClearImageCommand = new RelayCommand(ExecuteClearImage, () => HasImage);
        ToggleParametersExpandedCommand = new RelayCommand(() => IsParametersExpanded = !IsParametersExpanded);
        // Only unit changes are subscribed here: they convert the entered values to the new unit
        // and refresh the labels; a language switch relies on RefreshLocalizedLabels being called
        // from outside. This subscription is never removed.
        _displayPerThousandFeet = _unitService.FeetToDisplay(1000.0);
        _unitService.UnitSystemChanged += OnUnitSystemChanged;
    }

    private void OnUnitSystemChanged()
    {
        var newDisplayPerThousandFeet = _unitService.FeetToDisplay(1000.0);
        // The factor is taken before the stored reference is replaced. For instance, if 1000 feet
        // showed as 304800 before and as 1000 after, the factor is 1000/304800, so a length of
        // 3048 becomes 10.
        var factor = newDisplayPerThousandFeet / _displayPerThousandFeet;
        _displayPerThousandFeet = newDisplayPerThousandFeet;
        // The values are assigned through their properties, so each setter also rewrites the
        // matching text in the new unit and re-raises IsValid.
        LengthMillimeters = LengthMillimeters * factor;
        WidthMillimeters = WidthMillimeters * factor;
        ThicknessMillimeters = ThicknessMillimeters * factor;
        // An offset text that did not parse keeps its text, so it is still reported as invalid.
        if (_overlapTextParsed)
            OverlapMillimeters = OverlapMillimeters * factor;
        if (_sideOffsetTextParsed)
            SideOffsetMillimeters = SideOffsetMillimeters * factor;
        RefreshLocalizedLabels();
    }

    public RalSelectionViewModel Ral { get; }
    public System.Windows.Window? OwnerWindow { get; set; }

    public string LabelImage => _localization.Current.LabelImage;

    public string LabelTypePicker =>
        _localization.Current.LabelTypePicker;

    public string LabelScheduleGroup =>
        _localization.Current.LabelScheduleGroup;

    public string LabelLengthMillimeters =>
        _localization.Current.LabelLength(_unitService.UnitSymbol);
    public string LabelWidthMillimeters =>
        _localization.Current.LabelWidth(_unitService.UnitSymbol);
    public string LabelThicknessMillimeters =>
        _localization.Current.LabelThickness(_unitService.UnitSymbol);
    public string LabelUnfoldedWidth =>
        _localization.Current.LabelUnfoldedWidth;
    public string LabelRal =>
        _localization.Current.LabelRal;
    public string LabelPaintRgb =>
        _localization.Current.LabelPaintRgb;
    public string ButtonBrowseImage =>
        _localization.Current.ButtonBrowseImage;
    public string ButtonClearImage =>
        _localization.Current.ButtonClearImage;

    // Localized group headers
    public string GroupGeneral => _localization.Current.GroupGeneral;
    public string GroupDimensionsAndColor => _localization.Current.GroupDimensionsAndColor;

    // Localized column headers
    public string LabelOverlapMillimeters =>
        _localization.Current.LabelPlacementOverlap(_unitService.UnitSymbol);

    public string LabelSideOffsetMillimeters =>
        _localization.Current.LabelPlacementSideOffset(_unitService.UnitSymbol);

    public string ColumnMark => _localization.Current.ColumnMark;
    public string ColumnDescription => _localization.Current.ColumnDescription;
    public string ColumnCheck => _localization.Current.ColumnCheck;

    // Hover tooltip texts
    public string MarkFieldTooltip => _localization.Current.MarkFieldTooltip;
    public string DescriptionFieldTooltip => _localization.Current.DescriptionFieldTooltip;
    public string ScheduleGroupFieldTooltip => _localization.Current.ScheduleGroupFieldTooltip;
    public string LengthFieldTooltip => _localization.Current.LengthFieldTooltip;
    public string WidthFieldTooltip => _localization.Current.WidthFieldTooltip;
    public string ThicknessFieldTooltip => _localization.Current.ThicknessFieldTooltip;
    public string UnfoldedWidthFieldTooltip => _localization.Current.UnfoldedWidthFieldTooltip;
    public string ImageFieldTooltip => _localization.Current.ImageFieldTooltip;
    public string CheckColorFieldTooltip => _localization.Current.CheckColorFieldTooltip;
    public string RalFieldTooltip => _localization.Current.RalFieldTooltip;
    public string PaintRgbFieldTooltip => _localization.Current.PaintRgbFieldTooltip;

    public SegmentTypeOption? SelectedOption
    {
        get => _selectedOption;
        set
        {
            // Nothing is reloaded when the same option is chosen again. IsNewType is raised before
            // ApplySelection, so bindings see the new mode before the fields change.
            if (!SetProperty(ref _selectedOption, value))
                return;

            OnPropertyChanged(nameof(IsNewType));
            ApplySelection();
        }
    }

    /// <summary>Placeholder or existing catalog type.</summary>
    public bool IsNewType => SelectedOption is null || SelectedOption.IsNew;

    /// <summary>When false, only general data and placement are shown.</summary>
    public bool IsParametersExpanded
    {
        get => _isParametersExpanded;
        set
        {
            if (!SetProperty(ref _isParametersExpanded, value))
                return;

            OnPropertyChanged(nameof(ToggleParametersButtonLabel));
        }
    }

    /// <summary>
    /// Button text follows the expanded state; the IsParametersExpanded setter raises it on every
    /// change.
    /// </summary>
    public string ToggleParametersButtonLabel =>
        IsParametersExpanded
            ? _localization.Current.ButtonHideParameters
            : _localization.Current.ButtonShowAllParameters;

    public RelayCommand ToggleParametersExpandedCommand { get; }

    public string Mark
    {
        get => _mark;
        set
        {
            // Mark is part of IsValid for a new type, so validity is re-raised whenever the mark
            // changes.
            if (SetProperty(ref _mark, value))
                OnPropertyChanged(nameof(IsValid));
        }
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string UnfoldedWidth
    {
        get => _unfoldedWidth;
        set => SetProperty(ref _unfoldedWidth, value);
    }

    public string ScheduleGroup
    {
        get => _scheduleGroup;
        set => SetProperty(ref _scheduleGroup, value);
    }

    public double LengthMillimeters
    {
        get => _lengthMillimeters;
        set
        {
            // Setting the number rewrites the text from it. Without this, a value set in code or
            // by rescaling would leave the field showing the old text.
            if (SetProperty(ref _lengthMillimeters, value))
            {
                _lengthText = FormatValue(value);
                OnPropertyChanged(nameof(LengthText));
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    public string LengthText
    {
        get => _lengthText;
        set
        {
            // Text that does not parse, or parses to zero or less, drops the number to 0, which
            // makes IsValid false for a new type.
            if (SetProperty(ref _lengthText, value ?? string.Empty))
            {
                if (_unitService.TryParseDisplay(value, out var parsed) && parsed > 0)
                {
                    // The backing field is written instead of the property. Going through the
                    // property would reformat the typed text, for example turning "12.50" into
                    // "12.5" while the user types. Within the tolerance, nothing is raised.
                    if (Math.Abs(_lengthMillimeters - parsed) > 0.000001)
                    {
                        _lengthMillimeters = parsed;
                        OnPropertyChanged(nameof(LengthMillimeters));
                    }
                }
                else
                {
                    _lengthMillimeters = 0;
                    OnPropertyChanged(nameof(LengthMillimeters));
                }

                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    public double WidthMillimeters
    {
        get => _widthMillimeters;
        set
        {
            if (SetProperty(ref _widthMillimeters, value))
            {
                _widthText = FormatValue(value);
                OnPropertyChanged(nameof(WidthText));
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    public string WidthText
    {
        get => _widthText;
        set
        {
            if (SetProperty(ref _widthText, value ?? string.Empty))
            {
                // Same rule as LengthText: anything unparsable or not positive sets the width to
                // 0.
                if (_unitService.TryParseDisplay(value, out var parsed) && parsed > 0)
                {
                    if (Math.Abs(_widthMillimeters - parsed) > 0.000001)
                    {
                        _widthMillimeters = parsed;
                        OnPropertyChanged(nameof(WidthMillimeters));
                    }
                }
                else
                {
                    _widthMillimeters = 0;
                    OnPropertyChanged(nameof(WidthMillimeters));
                }

                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    public double ThicknessMillimeters
    {
        get => _thicknessMillimeters;
        set
        {
            if (SetProperty(ref _thicknessMillimeters, value))
            {
                _thicknessText = FormatValue(value);
                OnPropertyChanged(nameof(ThicknessText));
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    public string ThicknessText
    {
        get => _thicknessText;
        set
        {
            if (SetProperty(ref _thicknessText, value ?? string.Empty))
            {
                // Same rule as LengthText: anything unparsable or not positive sets the thickness
                // to 0.
                if (_unitService.TryParseDisplay(value, out var parsed) && parsed > 0)
                {
                    if (Math.Abs(_thicknessMillimeters - parsed) > 0.000001)
                    {
                        _thicknessMillimeters = parsed;
                        OnPropertyChanged(nameof(ThicknessMillimeters));
                    }
                }
                else
                {
                    _thicknessMillimeters = 0;
                    OnPropertyChanged(nameof(ThicknessMillimeters));
                }

                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    public double OverlapMillimeters
    {
        get => _overlapMillimeters;
        set
        {
            // A number set in code always counts as parsed and replaces any invalid text still in
            // the field.
            if (SetProperty(ref _overlapMillimeters, value))
            {
                _overlapText = FormatValue(value);
                _overlapTextParsed = true;
                OnPropertyChanged(nameof(OverlapText));
            }
        }
    }

    public string OverlapText
    {
        get => _overlapText;
        set
        {
            if (SetProperty(ref _overlapText, value ?? string.Empty))
            {
                // Unlike the dimensions, unparsable overlap text leaves the previous number in
                // place; the placement validation then reports the text as invalid. An empty
                // field, as at the start, is zero.
                _overlapTextParsed = _unitService.TryParseDisplay(value, out var parsed) || string.IsNullOrWhiteSpace(value);
                if (_overlapTextParsed)
                {
                    // As with the dimensions, the field is written directly so the typed text is
                    // kept as entered.
                    if (Math.Abs(_overlapMillimeters - parsed) > 0.000001)
                    {
                        _overlapMillimeters = parsed;
                        OnPropertyChanged(nameof(OverlapMillimeters));
                    }
                }
            }
        }
    }

    public double SideOffsetMillimeters
    {
        get => _sideOffsetMillimeters;
        set
        {
            // Mirrors OverlapMillimeters: setting the number marks the text as parsed and
            // reformats it.
            if (SetProperty(ref _sideOffsetMillimeters, value))
            {
                _sideOffsetText = FormatValue(value);
                _sideOffsetTextParsed = true;
                OnPropertyChanged(nameof(SideOffsetText));
            }
        }
    }

    public string SideOffsetText
    {
        get => _sideOffsetText;
        set
        {
            if (SetProperty(ref _sideOffsetText, value ?? string.Empty))
            {
                // Same rule as OverlapText: unparsable text keeps the previous number and clears
                // the parsed flag, and blank text counts as parsed.
                _sideOffsetTextParsed = _unitService.TryParseDisplay(value, out var parsed) || string.IsNullOrWhiteSpace(value);
                if (_sideOffsetTextParsed)
                {
                    if (Math.Abs(_sideOffsetMillimeters - parsed) > 0.000001)
                    {
                        _sideOffsetMillimeters = parsed;
                        OnPropertyChanged(nameof(SideOffsetMillimeters));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses invariant culture with at most three decimals, so 1234.5678 becomes "1234.568" with a
    /// dot in every culture.
    /// </summary>
    private static string FormatValue(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    public int PreviewR
    {
        get => _previewR;
        set => SetProperty(ref _previewR, value);
    }

    public int PreviewG
    {
        get => _previewG;
        set => SetProperty(ref _previewG, value);
    }

    public int PreviewB
    {
        get => _previewB;
        set => SetProperty(ref _previewB, value);
    }

    public string? ImagePath
    {
        get => _imagePath;
        set
        {
            // An unchanged path raises nothing. A changed one also refreshes the file-name
            // display, HasImage and the clear command.
            if (!SetProperty(ref _imagePath, value))
                return;

            OnPropertyChanged(nameof(ImageDisplay));
            OnPropertyChanged(nameof(HasImage));
            ClearImageCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Shows only the file name, or a localized placeholder when no path is set.
    /// </summary>
    public string ImageDisplay =>
        string.IsNullOrWhiteSpace(ImagePath)
            ? _localization.Current.ImageNonePlaceholder
            : Path.GetFileName(ImagePath);

    public bool HasImage => !string.IsNullOrWhiteSpace(ImagePath);

    public RelayCommand BrowseImageCommand { get; }

    public RelayCommand ClearImageCommand { get; }

    /// <summary>
    /// A new type needs a non-blank mark and three positive dimensions. An existing type only needs
    /// its option to carry a definition, whatever the fields hold.
    /// </summary>
    public bool IsValid =>
        IsNewType
            ? !string.IsNullOrWhiteSpace(Mark)
              && LengthMillimeters > 0
              && WidthMillimeters > 0
              && ThicknessMillimeters > 0
            : SelectedOption?.Definition is not null;

    /// <summary>
    /// Optional callback set by the owner. It returns an error text for a mark or null, and is
    /// consulted only for new types.
    /// </summary>
    public Func<string, string?>? ValidateMark { get; set; }

    public string? GetSaveError()
    {
        // Errors are returned one at a time in this order: basic validity, mark, image, then
        // placement offsets.
        if (!IsValid)
            return _localization.Current.ValidationPlacement;

        if (IsNewType && ValidateMark is not null)
        {
            var markError = ValidateMark(Mark);
            if (markError is not null)
                return markError;
        }

        var imageError = ValidateImagePath(ImagePath);
        if (imageError is not null)
            return imageError;

        return ValidatePlacementOffsets();
    }

    private string? ValidatePlacementOffsets()
    {
        // Both offsets must lie strictly inside plus or minus the matching dimension in display
        // units. With a length of 2000, an overlap of -1999 passes, while 2000 and -2000 fail.
        if (!_overlapTextParsed || OverlapMillimeters <= -LengthMillimeters || OverlapMillimeters >= LengthMillimeters)
            return _localization.Current.ValidationOverlap;

        if (!_sideOffsetTextParsed || SideOffsetMillimeters <= -WidthMillimeters || SideOffsetMillimeters >= WidthMillimeters)
            return _localization.Current.ValidationSideOffset;

        return null;
    }

    public SegmentColor GetConstructionColor() => Ral.GetConstructionColor();

    public void ResetConstructionDefaults() { Ral.ResetDefaults(); }

    /// <summary>Notifies all localization-dependent labels after a runtime language switch.</summary>
    public void RefreshLocalizedLabels()
    {
        OnPropertyChanged(nameof(GroupGeneral));
        OnPropertyChanged(nameof(GroupDimensionsAndColor));
        OnPropertyChanged(nameof(LabelOverlapMillimeters));
        OnPropertyChanged(nameof(LabelSideOffsetMillimeters));
        OnPropertyChanged(nameof(ColumnMark));
        OnPropertyChanged(nameof(ColumnDescription));
        OnPropertyChanged(nameof(ColumnCheck));
        OnPropertyChanged(nameof(MarkFieldTooltip));
        OnPropertyChanged(nameof(DescriptionFieldTooltip));
        OnPropertyChanged(nameof(ScheduleGroupFieldTooltip));
        OnPropertyChanged(nameof(LengthFieldTooltip));
        OnPropertyChanged(nameof(WidthFieldTooltip));
        OnPropertyChanged(nameof(ThicknessFieldTooltip));
        OnPropertyChanged(nameof(UnfoldedWidthFieldTooltip));
        OnPropertyChanged(nameof(ImageFieldTooltip));
        OnPropertyChanged(nameof(CheckColorFieldTooltip));
        OnPropertyChanged(nameof(RalFieldTooltip));
        OnPropertyChanged(nameof(PaintRgbFieldTooltip));
        OnPropertyChanged(nameof(LabelImage));
        OnPropertyChanged(nameof(LabelTypePicker));
        OnPropertyChanged(nameof(LabelScheduleGroup));
        OnPropertyChanged(nameof(LabelLengthMillimeters));
        OnPropertyChanged(nameof(LabelWidthMillimeters));
        OnPropertyChanged(nameof(LabelThicknessMillimeters));
        OnPropertyChanged(nameof(LabelUnfoldedWidth));
        OnPropertyChanged(nameof(LabelRal));
        OnPropertyChanged(nameof(LabelPaintRgb));
        OnPropertyChanged(nameof(ButtonBrowseImage));
        OnPropertyChanged(nameof(ButtonClearImage));
        OnPropertyChanged(nameof(ImageDisplay));
        OnPropertyChanged(nameof(ToggleParametersButtonLabel));
        // The text fields are renotified because their labels carry the unit symbol; a unit change
        // has already converted their values.
        OnPropertyChanged(nameof(LengthText));
        OnPropertyChanged(nameof(WidthText));
        OnPropertyChanged(nameof(ThicknessText));
        OnPropertyChanged(nameof(OverlapText));
        OnPropertyChanged(nameof(SideOffsetText));

        // Only the first placeholder is replaced. Putting a new instance in the collection raises
        // a change, so the dropdown re-reads the placeholder text in the new language.
        for (var i = 0; i < Options.Count; i++)
        {
            if (!Options[i].IsNew)
                continue;

            var wasSelected = ReferenceEquals(SelectedOption, Options[i]);
            var replacement = new SegmentTypeOption(
                definition: null,
                newTypeLabel: () => _localization.Current.NewTypePlaceholder);
            Options[i] = replacement;
            // Reassigning goes through the SelectedOption setter, so ApplySelection runs for the
            // replacement just as for a user selection.
            if (wasSelected)
                SelectedOption = replacement;

            break;
        }
    }

    private void ApplySelection()
    {
        // For the placeholder, only the image, schedule group, preview colour and RAL defaults are
        // reset. Mark, description and dimensions keep whatever was entered last.
        if (IsNewType)
        {
            ImagePath = null;
            ScheduleGroup = Domain.SegmentDefinition.DefaultScheduleGroup;
            SetPreview(NewTypeColor);
            ResetConstructionDefaults();
            return;
        }

        // IsNewType is false here, so both SelectedOption and its Definition are non-null.
        LoadFromDefinition(SelectedOption!.Definition!);
    }

    /// <summary>
    /// Copies a catalog type into the fields. resolvedLengthFeet, when given, replaces the
    /// definition's length. Feet are converted to display units through the numeric setters, so the
    /// texts and IsValid follow.
    /// </summary>
    public void LoadFromDefinition(Domain.SegmentDefinition definition, double? resolvedLengthFeet = null)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        Mark = definition.Mark;
        Description = definition.Description;
        UnfoldedWidth = definition.UnfoldedWidth;
        ImagePath = definition.ImagePath;
        ScheduleGroup = definition.ScheduleGroup;
        var effectiveLengthFeet = resolvedLengthFeet ?? definition.Dimensions.Length;
        LengthMillimeters = _unitService.FeetToDisplay(effectiveLengthFeet);
        WidthMillimeters = _unitService.FeetToDisplay(definition.Dimensions.Width);
        ThicknessMillimeters = _unitService.FeetToDisplay(definition.Dimensions.Thickness);
        SetPreview(definition.Color);
        Ral.LoadFrom(definition);
    }

    private void SetPreview(SegmentColor color)
    {
        PreviewR = color.R;
        PreviewG = color.G;
        PreviewB = color.B;
    }

    private void ExecuteBrowseImage()
    {
        var dialog = new OpenFileDialog
        {
            Filter = _localization.Current.ImageFileFilter,
            CheckFileExists = true,
            Multiselect = false
        };

        // If the dialog is cancelled or closed, the current image is kept.
        if (dialog.ShowDialog(OwnerWindow) != true)
            return;

        ImagePath = dialog.FileName;
    }

    private void ExecuteClearImage()
    {
        ImagePath = null;
    }

    /// <summary>
    /// Extensions are compared ignoring case, so ".PNG" and ".png" both match.
    /// </summary>
    private static readonly HashSet<string> AllowedImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".bmp",
        ".jpg",
        ".jpeg",
        ".png",
        ".tif"
    };

    /// <summary>
    /// A blank path is valid and means no image. The extension is checked before the file's
    /// existence, and both are checked only when saving.
    /// </summary>
    private string? ValidateImagePath(string? imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath))
            return null;

        var extension = Path.GetExtension(imagePath);
        if (!AllowedImageExtensions.Contains(extension))
            return _localization.Current.ValidationImageInvalidFormat;

        if (!File.Exists(imagePath))
            return _localization.Current.ValidationImageFileNotFound;

        return null;
    }
}
