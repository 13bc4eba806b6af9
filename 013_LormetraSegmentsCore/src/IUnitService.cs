/*
 * Declares unit handling in which lengths are kept in feet and converted to and from the chosen
 * display system, with defaults, formatting and parsing.
 */
using System;

namespace Lormetra.Segments.Core;

public interface IUnitService
{
    LengthUnitSystem UnitSystem { get; }
    string UnitSymbol { get; }
    double FeetToDisplay(double feet);
    /// <summary>
    /// This overload also takes the number of decimals to round the converted value to.
    /// </summary>
    double FeetToDisplay(double feet, int roundDecimals);
    double DisplayToFeet(double displayValue);
    double DefaultLengthFeet { get; }
    double DefaultWidthFeet { get; }
    double DefaultThicknessFeet { get; }
    double EdgeStepFeet { get; }
    string FormatLength(double lengthFeet, int roundDecimals = 1);
    string FormatDimensions(double lengthFeet, double widthFeet, double thicknessFeet, int roundDecimals = 1);
    /// <summary>
    /// TryParseDisplay gives a value in display units and TryParseFeet gives one in feet; each
    /// returns a bool and puts the parsed value in its out parameter.
    /// </summary>
    bool TryParseDisplay(string input, out double displayValue);
    bool TryParseFeet(string input, out double feetValue);
    void SetUnitSystem(LengthUnitSystem system);
    event Action UnitSystemChanged;
}
