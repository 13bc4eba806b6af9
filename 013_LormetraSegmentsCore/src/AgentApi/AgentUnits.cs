/*
 * Converts lengths between internal feet and display units (мм for Metric, м otherwise), rounds
 * and formats them, and validates user-entered dimensions. All conversions go through one
 * UnitService built for the chosen unit system. TryValidateDimension first rejects non-finite or
 * non-positive display input. It then converts the value to feet and enforces the feet bounds, so
 * the limits are the same whatever the unit system.
 */
using System;
using System.Globalization;

namespace Lormetra.Segments.Core.AgentApi;

public sealed class AgentUnits
{
	/// <summary>
	/// The bounds are in feet and are checked after conversion. A value exactly at either bound
	/// passes.
	/// </summary>
	public const double MinDimensionFeet = 0.0001;
	public const double MaxDimensionFeet = 1000.0;

	private readonly UnitService _unitService;

	public AgentUnits(LengthUnitSystem unitSystem)
	{
		_unitService = new UnitService(unitSystem);
	}

	public LengthUnitSystem UnitSystem => _unitService.UnitSystem;

	public string UnitCode => UnitSystem == LengthUnitSystem.Metric ? "мм" : "м";

	/// <summary>
	/// Metric shows 1 decimal; any other system shows 3.
	/// </summary>
	public int DisplayDecimals => UnitSystem == LengthUnitSystem.Metric ? 1 : 3;

	public double FeetToDisplay(double feet) => RoundDisplay(_unitService.FeetToDisplay(feet));

	/// <summary>
	/// With AwayFromZero, 2.25 at 1 decimal gives 2.3, where banker's rounding would give 2.2.
	/// </summary>
	public double RoundDisplay(double displayValue) =>
		Math.Round(displayValue, DisplayDecimals, MidpointRounding.AwayFromZero);

	public double DisplayToFeet(double displayValue) => _unitService.DisplayToFeet(displayValue);

	public string FormatValue(double feet) =>
		FeetToDisplay(feet).ToString("F" + DisplayDecimals, CultureInfo.InvariantCulture) + " " + UnitCode;

	public bool TryValidateDimension(string fieldName, double displayValue, out double feet, out string error)
	{
		// feet is reset first so the out value is 0 on every failure path.
		feet = 0.0;
		if (double.IsNaN(displayValue) || double.IsInfinity(displayValue))
		{
			error = "Поле «" + fieldName + "» должно быть числом";
			return false;
		}

		// Zero and negative input fail here with a unit-aware message, before any conversion.
		if (displayValue <= 0.0)
		{
			error = "Поле «" + fieldName + "» должно быть больше нуля (" + UnitCode + ")";
			return false;
		}

		var converted = DisplayToFeet(displayValue);
		if (converted < MinDimensionFeet)
		{
			// The bound is shown in display units at display precision, so the message matches
			// what the user typed in.
			var minDisplay = RoundDisplay(_unitService.FeetToDisplay(MinDimensionFeet));
			error = "Поле «" + fieldName + "» меньше допустимого минимума (" +
				minDisplay.ToString("F" + DisplayDecimals, CultureInfo.InvariantCulture) + " " + UnitCode + ")";
			return false;
		}

		if (converted > MaxDimensionFeet)
		{
			var maxDisplay = RoundDisplay(_unitService.FeetToDisplay(MaxDimensionFeet));
			error = "Поле «" + fieldName + "» больше допустимого максимума (" +
				maxDisplay.ToString("F" + DisplayDecimals, CultureInfo.InvariantCulture) + " " + UnitCode + ")";
			return false;
		}

		// On success feet holds the unrounded converted value, and error is null.
		feet = converted;
		error = null;
		return true;
	}
}
