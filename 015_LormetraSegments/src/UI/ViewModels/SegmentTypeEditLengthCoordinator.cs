/*
 * Holds the length-mode toggle and the baseline length, RAL code and construction colour for
 * editing a segment type, and the view model forwards its length members to it. LoadFrom records
 * the persisted inheritance mode and the baselines. The toggle can then differ from that mode
 * until CommitPersistedLengthMode or RevertLengthModeToPersisted brings the two back in line. The
 * group-edit getters return the baselines and target ids only when the toggle is on and the
 * resolved scope uses instance targets. SyncUniqueLengthEditTargets replaces those baselines and
 * can push them back into the editor through callbacks.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.UI.ViewModels;

internal sealed class SegmentTypeEditLengthCoordinator
{
	private readonly IUnitService _unitService;
	private double? _lengthGroupFeet;
	private double _lengthEditBaselineFeet;
	/// <summary>
	/// Null means no instance targets; SyncUniqueLengthEditTargets stores an empty list as null.
	/// </summary>
	private IReadOnlyList<Guid>? _targetSegmentIdsForLengthEdit;
	/// <summary>
	/// True only while SetLengthModeSilently assigns the toggle, so ShouldPersistLengthModeChange
	/// reads false during that assignment.
	/// </summary>
	private bool _suppressLengthModePersistence;
	private bool _isUniqueLengthEnabled;
	private string _paintEditBaselineRalCode = SegmentDefinition.DefaultRalCode;
	private SegmentColor _paintEditBaselineColor = SegmentDefinition.DefaultConstructionColor;
	private LengthInheritanceMode _loadedLengthInheritanceMode = LengthInheritanceMode.Shared;

	public SegmentTypeEditLengthCoordinator(IUnitService? unitService = null)
	{
		_unitService = unitService ?? new UnitService(LengthUnitSystem.Metric);
	}

	public bool IsUniqueLengthEnabled
	{
		get => _isUniqueLengthEnabled;
		set => _isUniqueLengthEnabled = value;
	}

	public LengthInheritanceMode LoadedLengthInheritanceMode => _loadedLengthInheritanceMode;

	/// <summary>
	/// Example: loaded Shared with the toggle set to true gives Unique, which differs, so true;
	/// after CommitPersistedLengthMode(Unique) the same toggle gives false.
	/// </summary>
	public bool ShouldPersistLengthModeChange =>
		!_suppressLengthModePersistence && GetTargetLengthInheritanceMode() != _loadedLengthInheritanceMode;

	public void SetLengthModeSilently(bool isUnique)
	{
		_suppressLengthModePersistence = true;
		try
		{
			IsUniqueLengthEnabled = isUnique;
		}
		finally
		{
			// The finally resets the flag even if the assignment throws, so later toggles are not
			// left suppressed.
			_suppressLengthModePersistence = false;
		}
	}

	public void CommitPersistedLengthMode(LengthInheritanceMode mode) => _loadedLengthInheritanceMode = mode;

	public void RevertLengthModeToPersisted() => SetLengthModeSilently(_loadedLengthInheritanceMode == LengthInheritanceMode.Unique);

	public LengthEditScope GetLengthEditScope() =>
		SegmentTypeEditLengthScope.Resolve(
			IsUniqueLengthEnabled,
			_targetSegmentIdsForLengthEdit,
			_loadedLengthInheritanceMode);

	public double? GetPreviousLengthForGroupEdit()
	{
		// All four group-edit getters share this gate: null unless the toggle is on and the scope,
		// resolved from the toggle, the targets and the loaded mode, uses instance targets.
		if (!IsUniqueLengthEnabled || !SegmentTypeEditLengthScope.UsesInstanceEditTargets(GetLengthEditScope()))
		{
			return null;
		}

		return _lengthEditBaselineFeet;
	}

	public IReadOnlyList<Guid>? GetTargetSegmentIdsForLengthEdit()
	{
		if (!IsUniqueLengthEnabled || !SegmentTypeEditLengthScope.UsesInstanceEditTargets(GetLengthEditScope()))
		{
			return null;
		}

		return _targetSegmentIdsForLengthEdit;
	}

	public string? GetPreviousRalForGroupEdit()
	{
		if (!IsUniqueLengthEnabled || !SegmentTypeEditLengthScope.UsesInstanceEditTargets(GetLengthEditScope()))
		{
			return null;
		}

		return _paintEditBaselineRalCode;
	}

	public SegmentColor? GetPreviousConstructionColorForGroupEdit()
	{
		if (!IsUniqueLengthEnabled || !SegmentTypeEditLengthScope.UsesInstanceEditTargets(GetLengthEditScope()))
		{
			return null;
		}

		return _paintEditBaselineColor;
	}

	public void SyncUniqueLengthEditTargets(
		double baselineLengthFeet,
		string baselineRalCode,
		SegmentColor baselineConstructionColor,
		IReadOnlyList<Guid>? targetSegmentIds,
		bool refreshFields,
		Action<double>? setLengthMillimeters,
		Action<string, SegmentColor>? loadRalPaint,
		Action<string?>? setImagePath = null,
		string? baselineImagePath = null)
	{
		_lengthEditBaselineFeet = baselineLengthFeet;
		_paintEditBaselineRalCode = SegmentDefinition.NormalizeRalCode(baselineRalCode);
		_paintEditBaselineColor = baselineConstructionColor;
		// An empty selection is treated the same as having no targets.
		_targetSegmentIdsForLengthEdit = targetSegmentIds is { Count: > 0 } ? targetSegmentIds : null;
		if (refreshFields)
		{
			// Feet are converted to the display unit and rounded to three decimals, the same
			// conversion the view model's LoadFrom uses.
			setLengthMillimeters?.Invoke(_unitService.FeetToDisplay(baselineLengthFeet, roundDecimals: 3));
			loadRalPaint?.Invoke(_paintEditBaselineRalCode, _paintEditBaselineColor);
			setImagePath?.Invoke(baselineImagePath);
		}
	}

	public LengthInheritanceMode GetTargetLengthInheritanceMode() =>
		IsUniqueLengthEnabled ? LengthInheritanceMode.Unique : LengthInheritanceMode.Shared;

	public bool RequiresUniqueToSharedConfirmation() =>
		SegmentTypeEditLengthScope.RequiresUniqueToSharedConfirmation(
			_loadedLengthInheritanceMode,
			IsUniqueLengthEnabled);

	public double LoadFrom(
		SegmentDefinition definition,
		double? lengthGroupFeet,
		IReadOnlyList<Guid>? targetSegmentIdsForLengthEdit)
	{
		// The loaded mode is recorded before the toggle is set, so the two agree right after
		// loading and no mode change counts as pending.
		_loadedLengthInheritanceMode = definition.LengthInheritanceMode;
		SetLengthModeSilently(definition.LengthInheritanceMode == LengthInheritanceMode.Unique);
		_lengthGroupFeet = lengthGroupFeet;
		// A group length, when given, replaces the definition's own length as the baseline; the
		// value returned is this baseline in feet.
		_lengthEditBaselineFeet = lengthGroupFeet ?? definition.Dimensions.Length;
		_paintEditBaselineRalCode = definition.RalCode;
		_paintEditBaselineColor = definition.ConstructionColor;
		_targetSegmentIdsForLengthEdit = targetSegmentIdsForLengthEdit;
		return _lengthEditBaselineFeet;
	}
}
