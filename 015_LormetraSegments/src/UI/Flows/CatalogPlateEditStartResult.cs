namespace Lormetra.Segments.UI.Flows;

/// <summary>Итог попытки стартовать правку нахлёста для пластины типа. Только внутреннее.</summary>
internal enum CatalogPlateEditStartResult
{
    /// <summary>
    /// Only Started means the edit is open; the other values are reasons it could not start.
    /// </summary>
    Started,
    TargetMissing,
    DefinitionMissing,
}
