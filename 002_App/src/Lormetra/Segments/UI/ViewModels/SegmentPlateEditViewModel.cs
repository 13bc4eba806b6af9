/*
 * Holds the edit form for a segment plate target, which is either one definition or a set of
 * segment instances. LoadFrom copies the target's identity, its effective length and width, and
 * its overlap and side offset into formatted text fields. The user edits those text fields, and
 * GetSaveError parses the text and checks it against limits derived from the stored length and
 * width. The label properties read the current localization and unit system on every get. Both a
 * language change and a unit-system change re-raise notifications for all of them, until Dispose
 * detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using CommunityToolkit.Mvvm.ComponentModel;
using Contracts;
using Factories;
using Lormetra.Segments.Localization;
using Model;

namespace Lormetra.Segments.UI.ViewModels
{
    /// <summary>
    /// Shared edit state for both "Edit segment plate" scenarios:
    /// one selected definition row, or multiple rows of the same family when
    /// editing individual segment instances.
    ///
    /// Property naming:
    /// Label* properties expose only the generic field meaning shared by the
    /// selected-definition and selected-segment modes. Caller-owned section
    /// or button titles must stay in localized resources, not hard-coded here.
    /// </summary>
    public sealed class SegmentPlateEditViewModel : ObservableObject, IDisposable
    {
        private readonly ILocalizationService _localization;
        private readonly IUnitSystemApplier _unitService;
        /// <summary>
        /// Guid.Empty until LoadFrom runs.
        /// </summary>
        private Guid _definitionId;
        private string _mark;
        private string _dimensionsDisplay;
        private string _overlapText;
        private string _sideOffsetText;
        private bool _isMixedOverlap;
        private bool _isMixedSideOffset;
        private int _targetCount;
        /// <summary>
        /// Captured by LoadFrom and used only as the bounds in ValidateOverlap and
        /// ValidateSideOffset.
        /// </summary>
        private double _effectiveLengthFeet;
        private double _effectiveWidthFeet;
        private IReadOnlyList<Guid> _segmentIds;

        public SegmentPlateEditViewModel(
            ILocalizationService localization,
            IUnitSystemApplier unitService = null)
        {
            _mark = string.Empty;
            _dimensionsDisplay = string.Empty;
            _overlapText = string.Empty;
            _sideOffsetText = string.Empty;
            // Starts empty so IsSameEditTarget can compare counts before any load.
            _segmentIds = Array.Empty<Guid>();
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            // Without a unit service, formatting, parsing and labels fall back to metric
            // preferences.
            _unitService = unitService ?? new UnitPreferences(UnitSystem.Metric);
            _localization.LanguageChanged += OnLanguageChanged;
            // Unit changes reuse the language handler, because the overlap and side-offset labels
            // depend on the unit system.
            _unitService.SubscribeUnitSystemChanged(OnLanguageChanged);
        }

        public Guid DefinitionId
        {
            get { return _definitionId; }
        }

        public string Mark
        {
            get { return _mark; }
            private set { SetProperty(ref _mark, value); }
        }

        public string DimensionsDisplay
        {
            get { return _dimensionsDisplay; }
            private set { SetProperty(ref _dimensionsDisplay, value); }
        }

        public string OverlapText
        {
            get { return _overlapText; }
            set { SetProperty(ref _overlapText, value ?? string.Empty); }
        }

        public double? OverlapMillimeters
        {
            get
            {
                double value;
                // Recomputed from OverlapText on every read, with no change notification of its
                // own. It is null whenever the text does not parse.
                return TryParseOffsetText(OverlapText, out value) ? value : (double?)null;
            }
        }

        public string SideOffsetText
        {
            get { return _sideOffsetText; }
            set { SetProperty(ref _sideOffsetText, value ?? string.Empty); }
        }

        public double? SideOffsetMillimeters
        {
            get
            {
                double value;
                return TryParseOffsetText(SideOffsetText, out value) ? value : (double?)null;
            }
        }

        public bool IsMixedOverlap
        {
            get { return _isMixedOverlap; }
            private set { SetProperty(ref _isMixedOverlap, value); }
        }

        public bool IsMixedSideOffset
        {
            get { return _isMixedSideOffset; }
            private set { SetProperty(ref _isMixedSideOffset, value); }
        }

        public int TargetCount
        {
            get { return _targetCount; }
            private set { SetProperty(ref _targetCount, value); }
        }

        public IReadOnlyList<Guid> SegmentIds
        {
            get { return _segmentIds; }
        }

        // ---- Localized text (shared across both modes) ----

        public string LabelOverlapMillimeters
        {
            // Reads the current language and unit system on each get, so it stays correct only if
            // NotifyLanguageChanged is raised after either changes.
            get { return _localization.Current.LabelOverlap(_unitService.UnitSystem); }
        }

        public string LabelSideOffsetMillimeters
        {
            get { return _localization.Current.LabelSideOffset(_unitService.UnitSystem); }
        }

        public string LabelMixedOverlap
        {
            get { return _localization.Current.LabelMixedOverlap; }
        }

        public string LabelMixedSideOffset
        {
            get { return _localization.Current.LabelMixedSideOffset; }
        }

        public string LabelDimensions
        {
            get { return _localization.Current.LabelDimensions; }
        }

        public string GroupGeneral
        {
            get { return _localization.Current.GroupGeneral; }
        }

        public string GroupOverlap
        {
            get { return _localization.Current.GroupOverlap; }
        }

        public string GroupSideOffset
        {
            get { return _localization.Current.GroupSideOffset; }
        }

        public string ColumnMark
        {
            get { return _localization.Current.ColumnMark; }
        }

        public bool IsSameEditTarget(PlateEditTarget target)
        {
            if ((object)target == null)
            {
                return false;
            }

            // A cheap rejection on definition id or id count comes before the set check.
            if (target.DefinitionId() != _definitionId
                || target.SegmentIds().Count != _segmentIds.Count)
            {
                return false;
            }

            // The comparison ignores order. With current ids {A, B}, a target of {B, A} matches,
            // while a target of {A, C} fails at C.
            HashSet<Guid> current = new HashSet<Guid>(_segmentIds);
            foreach (Guid id in target.SegmentIds())
            {
                if (!current.Contains(id))
                {
                    return false;
                }
            }

            return true;
        }

        public void LoadFrom(
            PlateEditTarget target,
            SegmentProfile definition)
        {
            if ((object)target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            _definitionId = target.DefinitionId();
            Mark = target.Mark();
            _effectiveLengthFeet = target.EffectiveLengthFeet();
            _effectiveWidthFeet = target.EffectiveWidthFeet();
            // Stores the target's list as returned and does not copy it.
            _segmentIds = target.SegmentIds();
            TargetCount = target.SegmentIds().Count;
            // A target without an overlap value is shown as mixed, and its text field below is
            // left empty.
            IsMixedOverlap = !target.OverlapMillimeters().HasValue;
            IsMixedSideOffset = !target.SideOffsetMillimeters().HasValue;
            DimensionsDisplay = _unitService.FormatDimensions(
                target.EffectiveLengthFeet(),
                target.EffectiveWidthFeet(),
                definition.Size().Thickness,
                3);
            // The overlap is converted to display units, rounded to 3 decimals, then formatted.
            // For example, 12.5 shows as "12.5" and 10.000 shows as "10".
            OverlapText = target.OverlapMillimeters().HasValue
                ? FormatOffsetMillimeters(
                    _unitService.ConvertToDisplayRounded(target.OverlapMillimeters().Value, 3))
                : string.Empty;
            SideOffsetText = target.SideOffsetMillimeters().HasValue
                ? FormatOffsetMillimeters(
                    _unitService.ConvertToDisplayRounded(target.SideOffsetMillimeters().Value, 3))
                : string.Empty;
        }

        /// <summary>
        /// Returns the first validation error for the entered values, or null
        /// when they are valid.
        /// </summary>
        public string GetSaveError()
        {
            // Checks run in a fixed order: overlap parse, overlap range, side-offset parse,
            // side-offset range. Only the first failure is returned.
            double overlap;
            double sideOffset;
            if (!TryParseOverlapText(OverlapText, out overlap))
            {
                return _localization.Current.ValidationOverlap;
            }

            string overlapError = ValidateOverlap(overlap);
            if (overlapError != null)
            {
                return overlapError;
            }

            // Reached only when the overlap is valid, so an overlap error hides any side-offset
            // problem.
            if (!TryParseOffsetText(SideOffsetText, out sideOffset))
            {
                return _localization.Current.ValidationSideOffset;
            }

            return ValidateSideOffset(sideOffset);
        }

        public string ValidateOverlap(double overlapMillimeters)
        {
            // The allowed range is open at both ends. If the limit converts to 1000, then 999.9
            // passes while 1000 or -1000 returns the error.
            double limit = _unitService.ConvertToDisplayRounded(_effectiveLengthFeet, 3);
            if (overlapMillimeters <= -limit || overlapMillimeters >= limit)
            {
                return _localization.Current.ValidationOverlap;
            }

            return null;
        }

        public string ValidateSideOffset(double sideOffsetMillimeters)
        {
            // Uses the effective width the same way ValidateOverlap uses the length.
            double limit = _unitService.ConvertToDisplayRounded(_effectiveWidthFeet, 3);
            if (sideOffsetMillimeters <= -limit || sideOffsetMillimeters >= limit)
            {
                return _localization.Current.ValidationSideOffset;
            }

            return null;
        }

        /// <summary>
        /// Retranslates localized TextBlock bindings when the active language
        /// changes at runtime.
        /// </summary>
        public void NotifyLanguageChanged()
        {
            // Every localized property must be listed here. A label that is missing keeps its old
            // text after a language or unit switch.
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

        internal bool TryParseOverlapText(string text, out double value)
        {
            // Both fields share the same unit-service parsing rules.
            return TryParseOffsetText(text, out value);
        }

        internal bool TryParseOffsetText(string text, out double value)
        {
            return _unitService.TryParseLength(text, out value);
        }

        private static string FormatOffsetMillimeters(double millimeters)
        {
            // Up to three decimals are shown, trailing zeros are dropped, and the decimal
            // separator follows the current culture.
            return millimeters.ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);
        }

        private void OnLanguageChanged()
        {
            NotifyLanguageChanged();
        }

        public void Dispose()
        {
            // Until this runs, the localization service's event holds a reference to this instance
            // and keeps calling back into it.
            _localization.LanguageChanged -= OnLanguageChanged;
            _unitService.UnsubscribeUnitSystemChanged(OnLanguageChanged);
        }

    }
}
