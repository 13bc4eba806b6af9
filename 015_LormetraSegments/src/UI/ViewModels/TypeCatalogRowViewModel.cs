/*
 * Immutable row model for the catalog grid and the Typbestimmung tree. Only the static factories
 * create rows, and each one fills every field for one row kind. The excluded, schedule-group and
 * variant factories take the entry's overrides for length, construction color and RAL code, and
 * fall back to the definition's values where an override is null. Lengths go through the unit
 * service's FeetToDisplay, which uses an imperial default when the caller passes none. The
 * computed display properties then format the mark, dimensions and RAL code, putting a dash
 * placeholder where a value is hidden or blank.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>
/// Flat projection of one row in either the type catalog or the Typbestimmung tree.
/// </summary>
public sealed class TypeCatalogRowViewModel
{
    /// <summary>
    /// Dash shown in place of a hidden length or RAL code, and of a blank RAL code in variant
    /// marks.
    /// </summary>
    private const string Placeholder = "—";

    /// <summary>
    /// The constructor stores every argument as given and checks nothing. Rules that depend on the
    /// row kind, such as TypeEntry being set only on Type rows, are kept by the factories alone.
    /// </summary>
    private TypeCatalogRowViewModel(
        TypeCatalogRowKind kind,
        string? headerText,
        TypeCatalogEntryViewModel? typeEntry,
        Guid? definitionId,
        int totalInstanceCount,
        string mark,
        string description,
        double lengthMillimeters,
        double widthMillimeters,
        double thicknessMillimeters,
        double? lengthFeet,
        int previewR,
        int previewG,
        int previewB,
        int constructionR,
        int constructionG,
        int constructionB,
        int transparency,
        int instanceCount,
        string? instanceCountToolTip,
        IReadOnlyList<PlateId> selectablePlateIds,
        IReadOnlyList<Guid> selectableSegmentIds,
        bool isUniqueLengthMode,
        string ralCode,
        int indentLevel,
        bool useExcludedBackground,
        bool showLengthModeLabel,
        bool showDimensionDetails)
    {
        Kind = kind;
        HeaderText = headerText;
        TypeEntry = typeEntry;
        DefinitionId = definitionId;
        // Instance count for the whole definition, as supplied by the caller. InstanceCount holds
        // only this row's share of it.
        TotalInstanceCount = totalInstanceCount;
        Mark = mark;
        Description = description;
        LengthMillimeters = lengthMillimeters;
        WidthMillimeters = widthMillimeters;
        ThicknessMillimeters = thicknessMillimeters;
        // Holds only the entry's own length override, so it is null when the entry has none and
        // always null on Type rows. Parent rows store the definition length here.
        LengthFeet = lengthFeet;
        PreviewR = previewR;
        PreviewG = previewG;
        PreviewB = previewB;
        ConstructionR = constructionR;
        ConstructionG = constructionG;
        ConstructionB = constructionB;
        Transparency = transparency;
        InstanceCount = instanceCount;
        InstanceCountToolTip = instanceCountToolTip;
        SelectablePlateIds = selectablePlateIds;
        SelectableSegmentIds = selectableSegmentIds;
        IsUniqueLengthMode = isUniqueLengthMode;
        RalCode = ralCode;
        IndentLevel = indentLevel;
        UseExcludedBackground = useExcludedBackground;
        ShowLengthModeLabel = showLengthModeLabel;
        ShowDimensionDetails = showDimensionDetails;
    }

    public TypeCatalogRowKind Kind { get; }
    public string? HeaderText { get; }
    public TypeCatalogEntryViewModel? TypeEntry { get; }
    public Guid? DefinitionId { get; }
    public int TotalInstanceCount { get; }
    public string Mark { get; }
    public string Description { get; }
    /// <summary>
    /// These three values are whatever the unit service's FeetToDisplay returns, so their unit
    /// depends on that service.
    /// </summary>
    public double LengthMillimeters { get; }
    public double WidthMillimeters { get; }
    public double ThicknessMillimeters { get; }
    public double? LengthFeet { get; }
    public int PreviewR { get; }
    public int PreviewG { get; }
    public int PreviewB { get; }
    public int ConstructionR { get; }
    public int ConstructionG { get; }
    public int ConstructionB { get; }
    public int Transparency { get; }
    public int InstanceCount { get; }
    public string? InstanceCountToolTip { get; }
    public IReadOnlyList<PlateId> SelectablePlateIds { get; }
    public IReadOnlyList<Guid> SelectableSegmentIds { get; }
    public bool IsUniqueLengthMode { get; }
    public string RalCode { get; }
    public int IndentLevel { get; }
    public bool UseExcludedBackground { get; }
    public bool ShowLengthModeLabel { get; }
    public bool ShowDimensionDetails { get; }

    /// <summary>
    /// Both tree flags come from Kind alone, so they stay false for every flat row kind.
    /// </summary>
    public bool IsTreeParent => Kind == TypeCatalogRowKind.TypeParent;

    public bool IsTreeVariant => Kind == TypeCatalogRowKind.TypeVariant;

    /// <summary>
    /// Variants in one cluster share their definition's mark, so a variant row shows its own length
    /// and RAL code instead. For example, length 1250.46 with RAL "7016" gives "└ 1250.5 · 7016",
    /// and a blank RAL code gives "└ 1250.5 · —". Every other kind shows Mark unchanged.
    /// </summary>
    public string MarkDisplay
        => Kind == TypeCatalogRowKind.TypeVariant
            ? $"└ {LengthMillimeters:0.#} · {(string.IsNullOrWhiteSpace(RalCode) ? Placeholder : RalCode)}"
            : Mark;

    /// <summary>
    /// When details are hidden, as on parent rows whose variants differ in length, the length
    /// becomes the placeholder. Width 120 and thickness 20 then give "— x 120 x 20". Values are
    /// rounded to at most one decimal, so 2400.0 prints as "2400".
    /// </summary>
    public string DimensionsDisplay
        => ShowDimensionDetails
            ? $"{LengthMillimeters:0.#} x {WidthMillimeters:0.#} x {ThicknessMillimeters:0.#}"
            : $"{Placeholder} x {WidthMillimeters:0.#} x {ThicknessMillimeters:0.#}";

    /// <summary>
    /// Parent rows hide the RAL code along with the length, because their variants may each carry a
    /// different override.
    /// </summary>
    public string RalDisplay => ShowDimensionDetails ? RalCode : Placeholder;

    /// <summary>
    /// The title is stored both as HeaderText and as Mark, so Mark-based columns also show it.
    /// Dimension details stay on, so DimensionsDisplay on this row reads "0 x 0 x 0".
    /// </summary>
    public static TypeCatalogRowViewModel CreateSectionHeader(string title)
        => new(
            TypeCatalogRowKind.SectionHeader,
            title,
            typeEntry: null,
            definitionId: null,
            totalInstanceCount: 0,
            mark: title,
            description: string.Empty,
            lengthMillimeters: 0,
            widthMillimeters: 0,
            thicknessMillimeters: 0,
            lengthFeet: null,
            previewR: 0, previewG: 0, previewB: 0,
            constructionR: 0, constructionG: 0, constructionB: 0,
            transparency: 0,
            instanceCount: 0,
            instanceCountToolTip: null,
            selectablePlateIds: Array.Empty<PlateId>(),
            selectableSegmentIds: Array.Empty<Guid>(),
            isUniqueLengthMode: false,
            ralCode: string.Empty,
            indentLevel: 0,
            useExcludedBackground: false,
            showLengthModeLabel: false,
            showDimensionDetails: true);

    /// <summary>
    /// The divider row has no header text, an empty mark, and no ids, so nothing on it can be
    /// selected.
    /// </summary>
    public static TypeCatalogRowViewModel CreateSectionDivider()
        => new(
            TypeCatalogRowKind.SectionDivider,
            headerText: null,
            typeEntry: null,
            definitionId: null,
            totalInstanceCount: 0,
            mark: string.Empty,
            description: string.Empty,
            lengthMillimeters: 0,
            widthMillimeters: 0,
            thicknessMillimeters: 0,
            lengthFeet: null,
            previewR: 0, previewG: 0, previewB: 0,
            constructionR: 0, constructionG: 0, constructionB: 0,
            transparency: 0,
            instanceCount: 0,
            instanceCountToolTip: null,
            selectablePlateIds: Array.Empty<PlateId>(),
            selectableSegmentIds: Array.Empty<Guid>(),
            isUniqueLengthMode: false,
            ralCode: string.Empty,
            indentLevel: 0,
            useExcludedBackground: false,
            showLengthModeLabel: false,
            showDimensionDetails: true);

    /// <summary>
    /// Shared fallback for every factory whose caller passes no unit service. It is created once,
    /// in the imperial system.
    /// </summary>
    private static readonly IUnitService DefaultUnitService = new UnitService(LengthUnitSystem.Imperial);

    /// <summary>
    /// The display length uses the override, or the definition length when there is none, while
    /// LengthFeet keeps only the override. For example, with no override and a 10 ft definition,
    /// the row shows FeetToDisplay(10) and LengthFeet is null. Counts, ids and the tooltip come
    /// from the excluded side of the entry, and the row always uses the excluded background.
    /// </summary>
    public static TypeCatalogRowViewModel CreateExcludedType(
        ExcludedTypeCatalogEntry entry,
        int totalInstanceCount,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        IUnitService units = unitService ?? DefaultUnitService;
        SegmentDefinition definition = entry.Definition;
        // Null means the entry has no own length, so the definition's length is displayed instead.
        double lengthFeet = entry.LengthFeet ?? definition.Dimensions.Length;
        SegmentColor constructionColor = entry.ConstructionColor ?? definition.ConstructionColor;
        string ralCode = entry.RalCode ?? definition.RalCode;
        return new TypeCatalogRowViewModel(
            TypeCatalogRowKind.ExcludedType,
            headerText: null,
            typeEntry: null,
            definitionId: definition.Id,
            totalInstanceCount: totalInstanceCount,
            mark: definition.Mark,
            description: definition.Description ?? string.Empty,
            lengthMillimeters: units.FeetToDisplay(lengthFeet),
            widthMillimeters: units.FeetToDisplay(definition.Dimensions.Width),
            thicknessMillimeters: units.FeetToDisplay(definition.Dimensions.Thickness),
            lengthFeet: entry.LengthFeet,
            previewR: definition.Color.R,
            previewG: definition.Color.G,
            previewB: definition.Color.B,
            constructionR: constructionColor.R,
            constructionG: constructionColor.G,
            constructionB: constructionColor.B,
            transparency: definition.Transparency,
            instanceCount: entry.ExcludedInstanceCount,
            instanceCountToolTip: strings.InstanceCountTooltipExcluded,
            selectablePlateIds: entry.ExcludedPlateIds,
            selectableSegmentIds: entry.ExcludedSegmentIds,
            isUniqueLengthMode: definition.LengthInheritanceMode == LengthInheritanceMode.Unique,
            ralCode: ralCode,
            indentLevel: 0,
            useExcludedBackground: true,
            showLengthModeLabel: true,
            showDimensionDetails: true);
    }

    /// <summary>
    /// Builds the flat counterpart of CreateExcludedType with the same override and fallback steps.
    /// It differs in using the entry's included instance count, plate ids and segment ids, the
    /// schedule-group tooltip, and the normal background.
    /// </summary>
    public static TypeCatalogRowViewModel CreateScheduleGroupType(
        ScheduleGroupCatalogEntry entry,
        int totalInstanceCount,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        IUnitService units = unitService ?? DefaultUnitService;
        SegmentDefinition definition = entry.Definition;
        double lengthFeet = entry.LengthFeet ?? definition.Dimensions.Length;
        SegmentColor constructionColor = entry.ConstructionColor ?? definition.ConstructionColor;
        string ralCode = entry.RalCode ?? definition.RalCode;
        return new TypeCatalogRowViewModel(
            TypeCatalogRowKind.ScheduleGroupType,
            headerText: null,
            typeEntry: null,
            definitionId: definition.Id,
            totalInstanceCount: totalInstanceCount,
            mark: definition.Mark,
            description: definition.Description ?? string.Empty,
            lengthMillimeters: units.FeetToDisplay(lengthFeet),
            widthMillimeters: units.FeetToDisplay(definition.Dimensions.Width),
            thicknessMillimeters: units.FeetToDisplay(definition.Dimensions.Thickness),
            lengthFeet: entry.LengthFeet,
            previewR: definition.Color.R,
            previewG: definition.Color.G,
            previewB: definition.Color.B,
            constructionR: constructionColor.R,
            constructionG: constructionColor.G,
            constructionB: constructionColor.B,
            transparency: definition.Transparency,
            instanceCount: entry.IncludedInstanceCount,
            instanceCountToolTip: strings.InstanceCountTooltipScheduleGroup,
            selectablePlateIds: entry.IncludedPlateIds,
            selectableSegmentIds: entry.IncludedSegmentIds,
            isUniqueLengthMode: definition.LengthInheritanceMode == LengthInheritanceMode.Unique,
            ralCode: ralCode,
            indentLevel: 0,
            useExcludedBackground: false,
            showLengthModeLabel: true,
            showDimensionDetails: true);
    }

    /// <summary>
    /// Tree parent row for a cluster of entries on the same unique-length definition.
    /// </summary>
    public static TypeCatalogRowViewModel CreateTypeParent(
        SegmentDefinition definition,
        int totalInstanceCount,
        int rowInstanceCount,
        IReadOnlyList<PlateId> selectablePlateIds,
        IReadOnlyList<Guid> selectableSegmentIds,
        string instanceCountToolTip,
        bool useExcludedBackground,
        IUnitService? unitService = null)
    {
        // The parent takes only definition values and ignores any entry overrides. Counts and id
        // lists arrive already aggregated from the caller. Unique-length mode is forced on, and
        // dimension details are off, so the length and RAL cells show the placeholder.
        IUnitService units = unitService ?? DefaultUnitService;
        return new TypeCatalogRowViewModel(
            TypeCatalogRowKind.TypeParent,
            headerText: null,
            typeEntry: null,
            definitionId: definition.Id,
            totalInstanceCount: totalInstanceCount,
            mark: definition.Mark,
            description: definition.Description ?? string.Empty,
            lengthMillimeters: units.FeetToDisplay(definition.Dimensions.Length),
            widthMillimeters: units.FeetToDisplay(definition.Dimensions.Width),
            thicknessMillimeters: units.FeetToDisplay(definition.Dimensions.Thickness),
            lengthFeet: definition.Dimensions.Length,
            previewR: definition.Color.R,
            previewG: definition.Color.G,
            previewB: definition.Color.B,
            constructionR: definition.ConstructionColor.R,
            constructionG: definition.ConstructionColor.G,
            constructionB: definition.ConstructionColor.B,
            transparency: definition.Transparency,
            instanceCount: rowInstanceCount,
            instanceCountToolTip: instanceCountToolTip,
            selectablePlateIds: selectablePlateIds,
            selectableSegmentIds: selectableSegmentIds,
            isUniqueLengthMode: true,
            ralCode: definition.RalCode,
            indentLevel: 0,
            useExcludedBackground: useExcludedBackground,
            showLengthModeLabel: true,
            showDimensionDetails: false);
    }

    /// <summary>
    /// Tree variant row (child of a cluster parent) — schedule-group color and length overrides.
    /// </summary>
    public static TypeCatalogRowViewModel CreateTypeVariantFromScheduleGroup(
        ScheduleGroupCatalogEntry entry,
        int totalInstanceCount,
        IPluginStrings strings,
        bool useExcludedBackground = false,
        IUnitService? unitService = null)
    {
        // Same override resolution as the flat rows, but on indent level 1 and without the
        // length-mode label. The background is the caller's choice and is normal by default.
        IUnitService units = unitService ?? DefaultUnitService;
        SegmentDefinition definition = entry.Definition;
        double lengthFeet = entry.LengthFeet ?? definition.Dimensions.Length;
        SegmentColor constructionColor = entry.ConstructionColor ?? definition.ConstructionColor;
        string ralCode = entry.RalCode ?? definition.RalCode;
        return new TypeCatalogRowViewModel(
            TypeCatalogRowKind.TypeVariant,
            headerText: null,
            typeEntry: null,
            definitionId: definition.Id,
            totalInstanceCount: totalInstanceCount,
            mark: definition.Mark,
            description: definition.Description ?? string.Empty,
            lengthMillimeters: units.FeetToDisplay(lengthFeet),
            widthMillimeters: units.FeetToDisplay(definition.Dimensions.Width),
            thicknessMillimeters: units.FeetToDisplay(definition.Dimensions.Thickness),
            lengthFeet: entry.LengthFeet,
            previewR: definition.Color.R,
            previewG: definition.Color.G,
            previewB: definition.Color.B,
            constructionR: constructionColor.R,
            constructionG: constructionColor.G,
            constructionB: constructionColor.B,
            transparency: definition.Transparency,
            instanceCount: entry.IncludedInstanceCount,
            instanceCountToolTip: strings.InstanceCountTooltipScheduleGroup,
            selectablePlateIds: entry.IncludedPlateIds,
            selectableSegmentIds: entry.IncludedSegmentIds,
            isUniqueLengthMode: true,
            ralCode: ralCode,
            indentLevel: 1,
            useExcludedBackground: useExcludedBackground,
            showLengthModeLabel: false,
            showDimensionDetails: true);
    }

    /// <summary>
    /// Tree variant row for an excluded cluster member.
    /// </summary>
    public static TypeCatalogRowViewModel CreateTypeVariantFromExcluded(
        ExcludedTypeCatalogEntry entry,
        int totalInstanceCount,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        // The excluded variant always uses the excluded background, whatever its parent uses. Its
        // counts and ids come from the excluded side of the entry.
        IUnitService units = unitService ?? DefaultUnitService;
        SegmentDefinition definition = entry.Definition;
        double lengthFeet = entry.LengthFeet ?? definition.Dimensions.Length;
        SegmentColor constructionColor = entry.ConstructionColor ?? definition.ConstructionColor;
        string ralCode = entry.RalCode ?? definition.RalCode;
        return new TypeCatalogRowViewModel(
            TypeCatalogRowKind.TypeVariant,
            headerText: null,
            typeEntry: null,
            definitionId: definition.Id,
            totalInstanceCount: totalInstanceCount,
            mark: definition.Mark,
            description: definition.Description ?? string.Empty,
            lengthMillimeters: units.FeetToDisplay(lengthFeet),
            widthMillimeters: units.FeetToDisplay(definition.Dimensions.Width),
            thicknessMillimeters: units.FeetToDisplay(definition.Dimensions.Thickness),
            lengthFeet: entry.LengthFeet,
            previewR: definition.Color.R,
            previewG: definition.Color.G,
            previewB: definition.Color.B,
            constructionR: constructionColor.R,
            constructionG: constructionColor.G,
            constructionB: constructionColor.B,
            transparency: definition.Transparency,
            instanceCount: entry.ExcludedInstanceCount,
            instanceCountToolTip: strings.InstanceCountTooltipExcluded,
            selectablePlateIds: entry.ExcludedPlateIds,
            selectableSegmentIds: entry.ExcludedSegmentIds,
            isUniqueLengthMode: true,
            ralCode: ralCode,
            indentLevel: 1,
            useExcludedBackground: true,
            showLengthModeLabel: false,
            showDimensionDetails: true);
    }

    /// <summary>
    /// Formatting is delegated to a TypeCatalogEntryViewModel built from the entry, and the unit
    /// service is passed to it as received, null included. InstanceCount is the length of
    /// includedPlateIds, so repeated ids count twice. The row carries no segment ids and no length
    /// override.
    /// </summary>
    public static TypeCatalogRowViewModel CreateType(
        SegmentDefinitionCatalogEntry entry,
        IReadOnlyList<PlateId> includedPlateIds,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        TypeCatalogEntryViewModel typeEntry = new(entry, unitService);
        return new TypeCatalogRowViewModel(
            TypeCatalogRowKind.Type,
            headerText: null,
            typeEntry: typeEntry,
            definitionId: entry.Definition.Id,
            totalInstanceCount: entry.InstanceCount,
            mark: typeEntry.Mark,
            description: typeEntry.Description,
            lengthMillimeters: typeEntry.LengthMillimeters,
            widthMillimeters: typeEntry.WidthMillimeters,
            thicknessMillimeters: typeEntry.ThicknessMillimeters,
            lengthFeet: null,
            previewR: typeEntry.PreviewR,
            previewG: typeEntry.PreviewG,
            previewB: typeEntry.PreviewB,
            constructionR: typeEntry.ConstructionR,
            constructionG: typeEntry.ConstructionG,
            constructionB: typeEntry.ConstructionB,
            transparency: typeEntry.Transparency,
            instanceCount: includedPlateIds.Count,
            instanceCountToolTip: strings.InstanceCountTooltipIncluded,
            selectablePlateIds: includedPlateIds,
            selectableSegmentIds: Array.Empty<Guid>(),
            isUniqueLengthMode: entry.Definition.LengthInheritanceMode == LengthInheritanceMode.Unique,
            ralCode: entry.Definition.RalCode,
            indentLevel: 0,
            useExcludedBackground: false,
            showLengthModeLabel: true,
            showDimensionDetails: true);
    }
}
