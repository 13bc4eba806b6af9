/*
 * Backs the segment type editor: it holds the editable mark, description, schedule group,
 * dimensions, image and RAL selection, and compares them with a loaded SegmentDefinition to decide
 * what kind of save an edit needs. Each dimension is kept both as a number in the current display
 * unit and as text, and each setter updates the other without re-entering it. The length mode and
 * group-edit baselines live in a SegmentTypeEditLengthCoordinator, reached through thin forwarding
 * members. A unit-system change rescales the stored dimensions, and NotifyLanguageChanged
 * re-raises every localized label. The file also holds the combo-box option type and a read-only
 * catalog row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using Microsoft.Win32;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>
/// Shared select-or-define editor for segment types.
/// </summary>
public sealed class SegmentTypeEditViewModel : ObservableObject
{
	private readonly ILocalizationService _localization;
	private readonly IUnitService _unitService;
	/// <summary>
	/// Shares this instance's unit service, so its display conversions use the same unit as the
	/// fields here.
	/// </summary>
	private readonly SegmentTypeEditLengthCoordinator _length;
	private Guid _definitionId;
	private string _description = null!;
	private string _unfoldedWidth = null!;
	/// <summary>
	/// Despite the Millimeters names, the three dimension fields hold values in the current display
	/// unit, as produced by FeetToDisplay.
	/// </summary>
	private double _lengthMillimeters;
	private double _widthMillimeters;
	private double _thicknessMillimeters;
	private int _previewR;
	private int _previewG;
	private int _previewB;
	private string _imagePath = null!;
	private string _mark = string.Empty;
	private string _scheduleGroup = SegmentDefinition.DefaultScheduleGroup;
	private string _lengthText = string.Empty;
	private string _widthText = string.Empty;
	private string _thicknessText = string.Empty;
	/// <summary>
	/// Display value of 1000 feet in the unit last seen; OnUnitSystemChanged divides by it to get
	/// the rescale factor.
	/// </summary>
	private double _displayPerThousandFeet;

	public SegmentTypeEditViewModel(ILocalizationService localization, IUnitService? unitService = null)
	{
		_localization = localization ?? throw new ArgumentNullException(nameof(localization));
		_unitService = unitService ?? new UnitService(LengthUnitSystem.Metric);
		_length = new SegmentTypeEditLengthCoordinator(_unitService);
		Ral = new RalSelectionViewModel();
		BrowseImageCommand = new RelayCommand(ExecuteBrowseImage);
		ClearImageCommand = new RelayCommand(ExecuteClearImage, () => HasImage);
		// A unit change converts the dimension values to the new unit and re-raises every label and
		// the dimension texts, because the unit symbol and the display values depend on it.
		_displayPerThousandFeet = _unitService.FeetToDisplay(1000.0);
		// The handler divides by _displayPerThousandFeet, so that value is captured before
		// subscribing.
		_unitService.UnitSystemChanged += OnUnitSystemChanged;
	}

	private void OnUnitSystemChanged()
	{
		var newDisplayPerThousandFeet = _unitService.FeetToDisplay(1000.0);
		// Example: if 1000 feet displayed as 304800 before and as 12000 after, the factor is 12000
		// / 304800, about 0.03937, so a length of 3000 becomes about 118.11.
		var factor = newDisplayPerThousandFeet / _displayPerThousandFeet;
		// The stored ratio is updated before the setters run, so the next change is measured from
		// the new unit.
		_displayPerThousandFeet = newDisplayPerThousandFeet;
		LengthMillimeters = LengthMillimeters * factor;
		WidthMillimeters = WidthMillimeters * factor;
		ThicknessMillimeters = ThicknessMillimeters * factor;
		NotifyLanguageChanged();
	}

	public RalSelectionViewModel Ral { get; }
	public System.Windows.Window? OwnerWindow { get; set; }
	public RelayCommand BrowseImageCommand { get; }
	public RelayCommand ClearImageCommand { get; }

	/// <summary>
	/// When enabled, the target length inheritance mode is <see cref="LengthInheritanceMode.Unique"/>;
	/// otherwise it is <see cref="LengthInheritanceMode.Shared"/>.
	/// </summary>
	public bool IsUniqueLengthEnabled
	{
		get => _length.IsUniqueLengthEnabled;
		set
		{
			// Returns early on no change so no redundant PropertyChanged fires.
			if (_length.IsUniqueLengthEnabled == value)
			{
				return;
			}

			_length.IsUniqueLengthEnabled = value;
			OnPropertyChanged(nameof(IsUniqueLengthEnabled));
		}
	}

	/// <summary>True when the toggle should persist a definition mode change (ignored during silent load / restore).</summary>
	public bool ShouldPersistLengthModeChange => _length.ShouldPersistLengthModeChange;

	/// <summary>
	/// Writes straight to the coordinator and bypasses the IsUniqueLengthEnabled setter, so this
	/// view model raises no IsUniqueLengthEnabled change for it.
	/// </summary>
	public void SetLengthModeSilently(bool isUnique) => _length.SetLengthModeSilently(isUnique);

	public void CommitPersistedLengthMode(LengthInheritanceMode mode) => _length.CommitPersistedLengthMode(mode);

	public void RevertLengthModeToPersisted() => _length.RevertLengthModeToPersisted();

	public string? ImagePath
	{
		get => _imagePath;
		set
		{
			// Only a real change raises the dependent notifications and re-queries whether the
			// clear command can run.
			if (!SetProperty(ref _imagePath, value))
			{
				return;
			}

			OnPropertyChanged(nameof(ImageDisplay));
			OnPropertyChanged(nameof(HasImage));
			ClearImageCommand.NotifyCanExecuteChanged();
		}
	}

	/// <summary>
	/// Shows only the file name, or the localized placeholder when no path is set.
	/// </summary>
	public string ImageDisplay =>
		string.IsNullOrWhiteSpace(ImagePath)
			? _localization.Current.ImageNonePlaceholder
			: Path.GetFileName(ImagePath);

	public bool HasImage => !string.IsNullOrWhiteSpace(ImagePath);

	/// <summary>
	/// Any dimension at zero, including one whose text failed to parse, makes the editor invalid.
	/// </summary>
	public bool IsValid =>
		!string.IsNullOrWhiteSpace(Mark) &&
		LengthMillimeters > 0 &&
		WidthMillimeters > 0 &&
		ThicknessMillimeters > 0;

	public Func<string, string?>? ValidateMark { get; set; }

	/// <summary>Returns a display message when save is not allowed; null when the editor state is saveable.</summary>
	public string? GetSaveError()
	{
		// Checks run in order: field validity, then image format, then whether the file exists,
		// then the external mark check. The first failure wins, and with no ValidateMark set the
		// result is null.
		if (!IsValid)
		{
			return _localization.Current.ValidationTypeEdit;
		}

		var imageValidation = SegmentImagePath.ValidateFile(ImagePath);
		if (imageValidation == ImagePathValidationResult.InvalidFormat)
		{
			return _localization.Current.ValidationImageInvalidFormat;
		}

		if (imageValidation == ImagePathValidationResult.FileNotFound)
		{
			return _localization.Current.ValidationImageFileNotFound;
		}

		return ValidateMark?.Invoke(Mark);
	}

	public LengthEditScope GetLengthEditScope() => _length.GetLengthEditScope();

	public double? GetPreviousLengthForGroupEdit() => _length.GetPreviousLengthForGroupEdit();

	public IReadOnlyList<Guid>? GetTargetSegmentIdsForLengthEdit() => _length.GetTargetSegmentIdsForLengthEdit();

	public string? GetPreviousRalForGroupEdit() => _length.GetPreviousRalForGroupEdit();

	public SegmentColor? GetPreviousConstructionColorForGroupEdit() => _length.GetPreviousConstructionColorForGroupEdit();

	public void SyncUniqueLengthEditTargets(
		double baselineLengthFeet,
		string baselineRalCode,
		SegmentColor baselineConstructionColor,
		IReadOnlyList<Guid>? targetSegmentIds,
		bool refreshFields = false,
		string? baselineImagePath = null) =>
		_length.SyncUniqueLengthEditTargets(
			baselineLengthFeet,
			baselineRalCode,
			baselineConstructionColor,
			targetSegmentIds,
			refreshFields,
			value => LengthMillimeters = value,
			(ral, color) => Ral.LoadFromPaint(ral, color),
			path => ImagePath = path,
			baselineImagePath);

	public LengthInheritanceMode GetTargetLengthInheritanceMode() => _length.GetTargetLengthInheritanceMode();

	public bool RequiresUniqueToSharedConfirmation(SegmentDefinition currentDefinition) =>
		_length.RequiresUniqueToSharedConfirmation();

	/// <summary>
	/// Length and RAL are not compared here; HasLengthOrColorChanges covers them.
	/// </summary>
	public bool HasSharedTypeFieldChanges(SegmentDefinition currentDefinition)
	{
		if (currentDefinition is null)
		{
			throw new ArgumentNullException(nameof(currentDefinition));
		}

		// Mark and schedule group compare trimmed and case-sensitive; description and unfolded
		// width treat blank and null as equal.
		if (!string.Equals(Mark.Trim(), currentDefinition.Mark.Trim(), StringComparison.Ordinal))
		{
			return true;
		}

		if (!string.Equals(NormalizeOptional(Description), NormalizeOptional(currentDefinition.Description), StringComparison.Ordinal))
		{
			return true;
		}

		if (!string.Equals(NormalizeOptional(UnfoldedWidth), NormalizeOptional(currentDefinition.UnfoldedWidth), StringComparison.Ordinal))
		{
			return true;
		}

		if (!string.Equals(ScheduleGroup.Trim(), currentDefinition.ScheduleGroup.Trim(), StringComparison.Ordinal))
		{
			return true;
		}

		// Width and thickness are compared in the display unit. The definition's feet value is
		// converted and rounded to three decimals as LoadFrom does, so an untouched field compares
		// equal.
		if (!NearlyEqualMm(WidthMillimeters, _unitService.FeetToDisplay(currentDefinition.Dimensions.Width, roundDecimals: 3)))
		{
			return true;
		}

		if (!NearlyEqualMm(ThicknessMillimeters, _unitService.FeetToDisplay(currentDefinition.Dimensions.Thickness, roundDecimals: 3)))
		{
			return true;
		}

		// The image path counts as a shared change only while the toggle is off, and it is
		// compared case-insensitively.
		if (!IsUniqueLengthEnabled
			&& !string.Equals(
				NormalizeOptional(ImagePath),
				NormalizeOptional(currentDefinition.ImagePath),
				StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// True when the edit only changes per-instance length and/or RAL (unique length mode).
	/// </summary>
	public bool HasLengthOrColorOnlyChanges(SegmentDefinition currentDefinition)
	{
		if (currentDefinition is null)
		{
			throw new ArgumentNullException(nameof(currentDefinition));
		}

		if (HasSharedTypeFieldChanges(currentDefinition))
		{
			return false;
		}

		// Reached only when no shared field changed, so a true result means the edit touches just
		// length or RAL.
		var lengthChanged = !NearlyEqualMm(
			LengthMillimeters,
			_unitService.FeetToDisplay(currentDefinition.Dimensions.Length, roundDecimals: 3));
		// The editor's RAL code is normalized before the ordinal comparison with the definition's
		// stored code.
		var ralChanged = !string.Equals(
			SegmentDefinition.NormalizeRalCode(Ral.RalCode),
			currentDefinition.RalCode,
			StringComparison.Ordinal);

		return lengthChanged || ralChanged;
	}

	/// <summary>True when the length or RAL differs from the loaded type.</summary>
	public bool HasLengthOrColorChanges(SegmentDefinition currentDefinition)
	{
		if (currentDefinition is null)
		{
			throw new ArgumentNullException(nameof(currentDefinition));
		}

		var lengthChanged = !NearlyEqualMm(
			LengthMillimeters,
			_unitService.FeetToDisplay(currentDefinition.Dimensions.Length, roundDecimals: 3));
		var ralChanged = !string.Equals(
			SegmentDefinition.NormalizeRalCode(Ral.RalCode),
			currentDefinition.RalCode,
			StringComparison.Ordinal);
		return lengthChanged || ralChanged;
	}

	public SegmentColor GetConstructionColor() => Ral.GetConstructionColor();

	private static string? NormalizeOptional(string? value) =>
		string.IsNullOrWhiteSpace(value) ? null : value.Trim();

	/// <summary>
	/// The tolerance is strictly under one thousandth of a display unit: 1200.0004 equals 1200, but
	/// 1200.002 does not.
	/// </summary>
	private static bool NearlyEqualMm(double left, double right) => Math.Abs(left - right) < 0.001;

	public void LoadFrom(
		SegmentDefinition definition,
		double? lengthGroupFeet = null,
		IReadOnlyList<Guid>? targetSegmentIdsForLengthEdit = null)
	{
		if (definition is null)
		{
			throw new ArgumentNullException(nameof(definition));
		}

		DefinitionId = definition.Id;
		Mark = definition.Mark;
		Description = definition.Description;
		UnfoldedWidth = definition.UnfoldedWidth;
		ScheduleGroup = definition.ScheduleGroup;
		// The coordinator loads first, so its baseline feeds the length field below; a group
		// length, when given, is used instead of the definition's own length.
		var lengthEditBaselineFeet = _length.LoadFrom(definition, lengthGroupFeet, targetSegmentIdsForLengthEdit);
		// Setting the numeric properties also rewrites the dimension texts through FormatValue.
		LengthMillimeters = _unitService.FeetToDisplay(lengthEditBaselineFeet, roundDecimals: 3);
		WidthMillimeters = _unitService.FeetToDisplay(definition.Dimensions.Width, roundDecimals: 3);
		ThicknessMillimeters = _unitService.FeetToDisplay(definition.Dimensions.Thickness, roundDecimals: 3);
		PreviewR = definition.Color.R;
		PreviewG = definition.Color.G;
		PreviewB = definition.Color.B;
		ImagePath = definition.ImagePath;
		Ral.LoadFrom(definition);
	}

	private void ExecuteBrowseImage()
	{
		var dialog = new OpenFileDialog
		{
			Filter = _localization.Current.ImageFileFilter,
			CheckFileExists = true,
			Multiselect = false,
		};

		// A cancelled or closed dialog leaves the current image path unchanged.
		if (dialog.ShowDialog(OwnerWindow) != true)
		{
			return;
		}

		ImagePath = dialog.FileName;
	}

	private void ExecuteClearImage() => ImagePath = null;

	public Guid DefinitionId
	{
		get => _definitionId;
		private set => SetProperty(ref _definitionId, value);
	}

	public string Mark { get => _mark; set => SetProperty(ref _mark, value); }
	public string Description { get => _description; set => SetProperty(ref _description, value); }
	public string UnfoldedWidth { get => _unfoldedWidth; set => SetProperty(ref _unfoldedWidth, value); }
	public string ScheduleGroup { get => _scheduleGroup; set => SetProperty(ref _scheduleGroup, value); }

	public double LengthMillimeters
	{
		get => _lengthMillimeters;
		set
		{
			// The text is rebuilt by writing the backing field rather than the LengthText setter,
			// so the new text is not parsed back.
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
			if (SetProperty(ref _lengthText, value ?? string.Empty))
			{
				// A parsed value at or below zero counts as invalid, like unparseable text; either
				// one sets the number to zero, which IsValid rejects.
				if (_unitService.TryParseDisplay(value, out var mm) && mm > 0)
				{
					// The number changes only when it differs by more than 1e-6, and the text
					// stays as typed, so input such as 12.50 is not reformatted to 12.5 while
					// typing.
					if (Math.Abs(_lengthMillimeters - mm) > 0.000001)
					{
						_lengthMillimeters = mm;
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
				// Same parse, zero-on-failure and tolerance rules as LengthText.
				if (_unitService.TryParseDisplay(value, out var mm) && mm > 0)
				{
					if (Math.Abs(_widthMillimeters - mm) > 0.000001)
					{
						_widthMillimeters = mm;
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
				// Same parse, zero-on-failure and tolerance rules as LengthText.
				if (_unitService.TryParseDisplay(value, out var mm) && mm > 0)
				{
					if (Math.Abs(_thicknessMillimeters - mm) > 0.000001)
					{
						_thicknessMillimeters = mm;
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

	/// <summary>
	/// Up to three decimals in invariant culture: 1234.56789 gives 1234.568 and 5 gives 5.
	/// </summary>
	private static string FormatValue(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
	public int PreviewR { get => _previewR; set => SetProperty(ref _previewR, value); }
	public int PreviewG { get => _previewG; set => SetProperty(ref _previewG, value); }
	public int PreviewB { get => _previewB; set => SetProperty(ref _previewB, value); }

	// Localized labels
	public string LabelImage => _localization.Current.LabelImage;
	public string LabelTypePicker => _localization.Current.LabelTypePicker;
	public string LabelScheduleGroup => _localization.Current.LabelScheduleGroup;
	/// <summary>
	/// These labels embed the current unit symbol, so they must be re-raised on unit switches as
	/// well as language switches.
	/// </summary>
	public string LabelLengthMillimeters => _localization.Current.LabelLength(_unitService.UnitSymbol);
	public string LabelWidthMillimeters => _localization.Current.LabelWidth(_unitService.UnitSymbol);
	public string LabelThicknessMillimeters => _localization.Current.LabelThickness(_unitService.UnitSymbol);
	public string LabelUnfoldedWidth => _localization.Current.LabelUnfoldedWidth;
	public string LabelRal => _localization.Current.LabelRal;
	public string LabelPaintRgb => _localization.Current.LabelPaintRgb;
	public string LabelOverlapMillimeters => _localization.Current.LabelOverlap(_unitService.UnitSymbol);
	public string ButtonBrowseImage => _localization.Current.ButtonBrowseImage;
	public string ButtonClearImage => _localization.Current.ButtonClearImage;

	// Localized section and column headers for the type panel.
	public string GroupGeneral => _localization.Current.GroupGeneral;
	public string GroupDimensionsAndColor => _localization.Current.GroupDimensionsAndColor;
	public string LengthModeSharedLabel => _localization.Current.LengthModeSharedLabel;
	public string LengthModeUniqueLabel => _localization.Current.LengthModeUniqueLabel;
	public string ColumnLengthMode => _localization.Current.ColumnLengthMode;
	public string ColumnMark => _localization.Current.ColumnMark;
	public string ColumnDescription => _localization.Current.ColumnDescription;
	public string ColumnCheck => _localization.Current.ColumnCheck;

	// Localized readable field tooltips.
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

	/// <summary>
	/// Call after the current language changes. It also re-raises ImageDisplay, whose empty-state
	/// placeholder is localized, and the three dimension texts.
	/// </summary>
	public void NotifyLanguageChanged()
	{
		OnPropertyChanged(nameof(LabelImage));
		OnPropertyChanged(nameof(LabelTypePicker));
		OnPropertyChanged(nameof(LabelScheduleGroup));
		OnPropertyChanged(nameof(LabelLengthMillimeters));
		OnPropertyChanged(nameof(LabelWidthMillimeters));
		OnPropertyChanged(nameof(LabelThicknessMillimeters));
		OnPropertyChanged(nameof(LabelUnfoldedWidth));
		OnPropertyChanged(nameof(LabelRal));
		OnPropertyChanged(nameof(LabelPaintRgb));
		OnPropertyChanged(nameof(LabelOverlapMillimeters));
		OnPropertyChanged(nameof(ButtonBrowseImage));
		OnPropertyChanged(nameof(ButtonClearImage));
		OnPropertyChanged(nameof(ImageDisplay));
		OnPropertyChanged(nameof(GroupGeneral));
		OnPropertyChanged(nameof(GroupDimensionsAndColor));
		OnPropertyChanged(nameof(LengthModeSharedLabel));
		OnPropertyChanged(nameof(LengthModeUniqueLabel));
		OnPropertyChanged(nameof(ColumnLengthMode));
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
		OnPropertyChanged(nameof(LengthText));
		OnPropertyChanged(nameof(WidthText));
		OnPropertyChanged(nameof(ThicknessText));
	}

}

/// <summary>Selection item for the Select existing type combo box.</summary>
public sealed class SegmentTypeOption
{
	private readonly Func<string> _newTypeLabel;

	public SegmentTypeOption(SegmentDefinition? definition, Func<string>? newTypeLabel = null)
	{
		Definition = definition;
		// Display calls this function on each read, so the label shown is whatever it returns at
		// that moment.
		_newTypeLabel = newTypeLabel ?? (() => "<New type...>");
	}

	public SegmentDefinition? Definition { get; }

	public bool IsNew => Definition is null;

	/// <summary>
	/// A null Definition marks the entry that starts a new type.
	/// </summary>
	public string Display => IsNew ? _newTypeLabel() : Definition!.Mark;
}

// List row for a defined type and its instance count
public sealed class TypeCatalogEntryViewModel : ObservableObject
{
	/// <summary>
	/// Builds a snapshot: values are converted once here, rounded to one decimal, and do not follow
	/// later unit changes.
	/// </summary>
	public TypeCatalogEntryViewModel(SegmentDefinitionCatalogEntry entry, IUnitService? unitService = null)
	{
		if (entry is null)
		{
			throw new ArgumentNullException(nameof(entry));
		}

		// Without a unit service the row uses metric conversion.
		var units = unitService ?? new UnitService(LengthUnitSystem.Metric);
		DefinitionId = entry.Definition.Id;
		Mark = entry.Definition.Mark;
		Description = entry.Definition.Description ?? string.Empty;
		LengthMillimeters = units.FeetToDisplay(entry.Definition.Dimensions.Length, roundDecimals: 1);
		WidthMillimeters = units.FeetToDisplay(entry.Definition.Dimensions.Width, roundDecimals: 1);
		ThicknessMillimeters = units.FeetToDisplay(entry.Definition.Dimensions.Thickness, roundDecimals: 1);
		PreviewR = entry.Definition.Color.R;
		PreviewG = entry.Definition.Color.G;
		PreviewB = entry.Definition.Color.B;
		ConstructionR = entry.Definition.ConstructionColor.R;
		ConstructionG = entry.Definition.ConstructionColor.G;
		ConstructionB = entry.Definition.ConstructionColor.B;
		Transparency = entry.Definition.Transparency;
		InstanceCount = entry.InstanceCount;
	}

	public Guid DefinitionId { get; }
	public string Mark { get; }
	public string Description { get; }
	public double LengthMillimeters { get; }
	public double WidthMillimeters { get; }
	public double ThicknessMillimeters { get; }
	public int PreviewR { get; }
	public int PreviewG { get; }
	public int PreviewB { get; }
	public int ConstructionR { get; }
	public int ConstructionG { get; }
	public int ConstructionB { get; }
	public int Transparency { get; }
	public int InstanceCount { get; }

	/// <summary>
	/// Example: 3000, 1200.5 and 0.7 display as 3000 x 1200.5 x 0.7.
	/// </summary>
	public string DimensionsDisplay =>
		$"{LengthMillimeters:0.#} x {WidthMillimeters:0.#} x {ThicknessMillimeters:0.#}";
}
