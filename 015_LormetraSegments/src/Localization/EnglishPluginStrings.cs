namespace Lormetra.Segments.Localization;

/// <summary>
/// Строки плагина на английском.
/// </summary>
public sealed class EnglishPluginStrings : IPluginStrings
{
    /// <inheritdoc />
    public string SectionCatalog => "Creation & catalog";

    /// <inheritdoc />
    public string SectionSchedule => "Schedule";

    /// <inheritdoc />
    public string SectionDisplay => "Display";

    /// <inheritdoc />
    public string CatalogPlacementHint => "Pick a face, then a reference edge.";

    /// <inheritdoc />
    public string CatalogLockedFieldsHint =>
        "Parameters are locked for this type. Switch to Edit type to change them.";

    /// <inheritdoc />
    public string CatalogEmptyTitle => "How to create the first segment";

    /// <inheritdoc />
    public string CatalogEmptyStep1 => "1. Fill in the type parameters (or keep the defaults).";

    /// <inheritdoc />
    public string CatalogEmptyStep2 => "2. Click Place.";

    /// <inheritdoc />
    public string CatalogEmptyStep3 => "3. Pick a planar face in the model.";

    /// <inheritdoc />
    public string CatalogEmptyStep4 =>
        "4. Pick a reference edge (R — rotate, Space — mirror; snap near joints, otherwise 5 mm steps).";

    /// <inheritdoc />
    public string CatalogEmptyStep5 => "5. After placement, the segment appears in the catalog.";

    /// <inheritdoc />
    public string CatalogEmptyLengthModeNote =>
        "When editing a type: “Shared for type” — length, color, and image are shared; " +
        "“Per segment” — for the selected segments / variant. Other parameters are always the same for the type.";

    /// <inheritdoc />
    public string CatalogTypeEditHint =>
        "Edit parameters. Common fields apply to the whole type; in “Per segment” mode, length, color, and image apply to the selected segments / variant.";

    /// <inheritdoc />
    public string CatalogPlateEditHint =>
        "Edit overlap/gap and side offset. The snap anchor does not move; positive and negative shift opposite ways from the anchor.";

    /// <inheritdoc />
    public string PlacementModeTitle => "Placement";

    /// <inheritdoc />
    public string PlateEditTitle => "Overlap and side offset";

    /// <inheritdoc />
    public string ModeTabParameters => "Edit type";

    /// <inheritdoc />
    public string ModeTabOverlap => "Overlap and side offset";

    /// <inheritdoc />
    public string CatalogModePath(string modeTitle, string mark) =>
        string.IsNullOrWhiteSpace(mark)
            ? $"{SectionCatalog} · {modeTitle}"
            : $"{SectionCatalog} · {modeTitle} · {mark}";

    /// <inheritdoc />
    public string CatalogActionGoal(string mark, int count) =>
        count == 1
            ? $"Selected: mark {mark} · {count} segment"
            : $"Selected: mark {mark} · {count} segments";

    /// <inheritdoc />
    public string CatalogActionGoalEmpty => "Select a catalog row.";

    /// <inheritdoc />
    public string ScheduleHint =>
        "Schedules are created from the Schedule group field on segments. Select a group to open, create, or export the matching schedule to Excel. If you rename a schedule with standard Revit tools, the plugin picks up the new name for every type in that group.";

    /// <inheritdoc />
    public string ScheduleEmptyTitle => "How to get the first schedule";

    /// <inheritdoc />
    public string ScheduleEmptyStep1 => "1. Create and place segments in the Creation & catalog tab.";

    /// <inheritdoc />
    public string ScheduleEmptyStep2 =>
        "2. Set the Schedule group field on segments (in Properties or when editing the type).";

    /// <inheritdoc />
    public string ScheduleEmptyStep3 => "3. Groups will appear in the list on this tab.";

    /// <inheritdoc />
    public string ScheduleEmptyStep4 =>
        "4. Select a group and click Open or Create (or Create all missing).";

    /// <inheritdoc />
    public string DisplayHint =>
        "Segment display mode applies to selected views. For a sheet — to all views on the sheet. The setting is remembered per view.";

    /// <inheritdoc />
    public string DisplayEmptyTitle => "How to set display";

    /// <inheritdoc />
    public string DisplayEmptyStep1 => "1. Select one or more views or sheets in the list.";

    /// <inheritdoc />
    public string DisplayEmptyStep2 => "2. Choose a mode (Check, Construction, Drafting, or Hidden).";

    /// <inheritdoc />
    public string DisplayEmptyStep3 => "3. Click Apply.";

    /// <inheritdoc />
    public string HelpTitle => "How to use";

    /// <inheritdoc />
    public string HelpIntroTitle => "Opening the plugin";

    /// <inheritdoc />
    public string HelpIntroBody =>
        "On the Revit ribbon open the Lormetra tab and click Segments. The hub opens with Creation & catalog, Schedule, Display, and How to use. Window size, position, and the last section are remembered.";

    /// <inheritdoc />
    public string HelpCreateTitle => "Creating a segment";

    /// <inheritdoc />
    public string HelpCreateBody =>
        "1. Fill in the type parameters (or keep the defaults), or select an existing type in the catalog. " +
        "The placement form always shows the type and length; the rest of the fields (including the type mark) are collapsed — click \"Show all parameters\" or open the type list to expand them.\n" +
        "2. Click Place.\n" +
        "3. Pick a planar face in the model.\n" +
        "4. Pick a reference edge. While picking: R — rotate, Space — mirror. Magnetic snap pulls only when close to segment ends and face corners; otherwise the point moves along the edge in 5 mm steps.\n" +
        "5. After placement, the segment appears in the catalog.";

    /// <inheritdoc />
    public string HelpCatalogTitle => "Catalog";

    /// <inheritdoc />
    public string HelpCatalogBody =>
        "The catalog lists segment marks (types): sizes, check and construction colors, RAL color, and instance counts. " +
        "Rows are grouped by the Schedule group field; segments excluded from the schedule appear separately. In Per segment mode, a mark has a parent row " +
        "and nested length/color variants. The Length & color column shows the length/color mode for the mark. Clicking a row fills the placement form for that type and selects the matching segments in the model; selecting a segment in the model highlights the catalog row. Clearing the model selection keeps the catalog row selected — the selected line next to the catalog filter shows the mark and segment count. Right-click a row for Place, Edit type, Overlap and side offset, or Delete. Shift- or Ctrl-click to select several rows at once — Delete then removes all selected types together; the other actions only work on a single row. The filter box above the grid narrows the list by mark and description.";

    /// <inheritdoc />
    public string HelpParametersTitle => "Parameters, overlap, and side offset";

    /// <inheritdoc />
    public string HelpParametersBody =>
        "Mode tabs at the top of the section: Placement, Edit type, Overlap and side offset.\n" +
        "Edit type — type parameters (mark, description, sizes, image, RAL, and more); Save applies changes. In “Per segment” mode, length, color, and image apply to the selected segments or nested variant (the length+color group); on the parent row, length, color, and image apply only to new segments (see Length and color).\n" +
        "When the model selection (or catalog row) changes, the Edit type form switches to the newly selected segment’s type; unsaved edits are discarded.\n" +
        "Overlap and side offset edits overlap/gap and side offset for the selected segments only: overlap along length, side offset across width; the snap anchor does not move.\n" +
        "Return to placement with the Placement tab. Edits target the selected line (shown next to the catalog filter — the highlighted catalog row and the matching model selection when present). The same fields can also be edited in Revit Properties.\n" +
        "Delete removes the mark and all its segments from the model (with confirmation).";

    /// <inheritdoc />
    public string HelpLengthColorTitle => "Length and color";

    /// <inheritdoc />
    public string HelpLengthColorBody =>
        "“Shared for type” — length, RAL color, and image are the same for every segment of the mark; edits change the whole type.\n" +
        "“Per segment” — length, RAL, and image can differ across length+color groups; other parameters stay the same for the type. " +
        "In the catalog, that mark gets a parent row and nested length/color variants.\n" +
        "How to change the actual length, color, or image of an existing segment in “Per segment” mode:\n" +
        "1. Select a nested catalog variant or a plate in the model.\n" +
        "2. Open Edit type.\n" +
        "3. Change Length, RAL / RGB, and/or the image and click Save.\n" +
        "The image applies to the whole group that shares the same length and color, not to every plate of the mark.\n" +
        "The parent row of the mark sets length, color, and image only for new placements; existing plates and 3D are not changed from it.\n" +
        "Alternative: in Properties or a Revit schedule, change only the Length (or RAL / Image) field on the plate.\n" +
        "RAL and Construction RGB set the Construction display color; Check color is the mark’s automatic color for Check mode.\n" +
        "Switching modes asks for confirmation. When editing length or color in Properties on a “Shared for type” mark with several plates, you can change the entire type or switch to “Per segment” for the current segment (hub Save for “Shared for type” always updates the whole type). In the dialog you can choose “Don’t ask again” — for a saved project that choice is remembered across sessions.\n" +
        "If a “Per segment” mark shows one length in the hub/Properties but different lengths in 3D, the plugin may restore lengths from geometry on open; or use “Restore lengths from model” in the catalog.";

    /// <inheritdoc />
    public string HelpSchedulesTitle => "Schedules";

    /// <inheritdoc />
    public string HelpSchedulesBody =>
        "Groups come from the Schedule group field on segments. Select a group: Open — an existing schedule, Create — a missing one. " +
        "Create all missing builds schedules for every group that still needs one. If you rename a schedule in the Project Browser " +
        "or with other Revit tools, the plugin updates Schedule group on every type in that group and will not offer to create a duplicate.\n" +
        "Export to Excel saves the selected group's schedule as an .xlsx file that reproduces the Revit schedule's own look (fonts, colors, " +
        "borders, merged cells, column widths) and embeds each type's image — always as one continuous table, even if the schedule is split " +
        "across sheet fragments when placed on a sheet. Export all to Excel does the same for every created schedule, one worksheet per group " +
        "in a single workbook.";

    /// <inheritdoc />
    public string HelpDisplayTitle => "Display";

    /// <inheritdoc />
    public string HelpDisplayBody =>
        "Select views (or sheets — the mode applies to all views on the sheet) and click Apply. Modes:\n" +
        "• Check — semi-transparent color from the Check color field;\n" +
        "• Construction — RAL/RGB fill, black edges;\n" +
        "• Drafting — white fill, black edges;\n" +
        "• Hidden — Lormetra plates are hidden on that view.\n" +
        "Filters: all / 3D / plans / sections / elevations / sheets. The setting is remembered per view.";

    /// <inheritdoc />
    public string HelpInModelTitle => "In the model and UI";

    /// <inheritdoc />
    public string HelpInModelBody =>
        "You can edit segment parameters in the hub and in the Properties palette / Revit schedules — they are the same fields; invalid values are reverted with a toast. " +
        "Delete a plate with Del in the model — no confirmation; undo with Ctrl+Z (a short toast appears). " +
        "You can move plates with Revit’s Move tool — the snap anchor moves with them. " +
        "Copying a plate (Revit Copy/Paste) creates a new segment of the same mark — it appears in the catalog and schedules. " +
        "On selected segments: R — rotate, Space — mirror (Revit’s Rotate is blocked for Lormetra plates); only while a Revit window is active (including the hub). " +
        "The EN/RU toggle at the bottom of the sidebar switches the hub language. “Restore lengths from model” in the catalog rewrites stored/Properties length from 3D for “Per segment” marks when they disagree.";

    /// <inheritdoc />
    public string TypeEditTitle => "Edit type";

    /// <inheritdoc />
    public string TypeEditScopeHint(int count) =>
        TypeEditScopeHint(Core.Abstractions.TypeEditNotificationKind.AllInstances, count);

    /// <inheritdoc />
    public string TypeEditScopeHint(Core.Abstractions.TypeEditNotificationKind kind, int count) =>
        kind switch
        {
            Core.Abstractions.TypeEditNotificationKind.SingleInstance =>
                "Length and color apply to the selected segment.",
            Core.Abstractions.TypeEditNotificationKind.LengthGroup =>
                count > 0
                    ? $"Length and color apply to the selected segments (currently: {count})."
                    : "Length and color apply to the selected segments.",
            Core.Abstractions.TypeEditNotificationKind.DefaultOnly =>
                "Length and color on the parent row apply only to new segments. To change existing ones, select a nested variant or a segment in the model.",
            _ =>
                count > 0
                    ? $"Changes apply to all segments of this type (currently: {count})."
                    : "Changes apply to all segments of this type."
        };

    /// <inheritdoc />
    public string ButtonEditTooltip =>
        "Edit parameters. Common fields apply to the whole type; in “Per segment” mode, length, color, and image apply to the selected segments / variant.";

    /// <inheritdoc />
    public string ButtonEditPlateTooltip =>
        "Edit overlap/gap of the selected segment only.";

    /// <inheritdoc />
    public string MarkFieldTooltip => "Revit parameter: Segment Type. Not the built-in Revit Mark.";

    /// <inheritdoc />
    public string DescriptionFieldTooltip => "Revit parameter: Description";

    /// <inheritdoc />
    public string ScheduleGroupFieldTooltip => "Revit parameter: Schedule group";

    /// <inheritdoc />
    public string LengthFieldTooltip => "Revit parameter: Length";

    /// <inheritdoc />
    public string WidthFieldTooltip => "Revit parameter: Width";

    /// <inheritdoc />
    public string ThicknessFieldTooltip => "Revit parameter: Thickness";

    /// <inheritdoc />
    public string UnfoldedWidthFieldTooltip => "Revit parameter: Unfolded width";

    /// <inheritdoc />
    public string ImageFieldTooltip => "Revit parameter: Segment Image";

    /// <inheritdoc />
    public string CheckColorFieldTooltip => "Display mode Check. Assigned automatically.";

    /// <inheritdoc />
    public string RalFieldTooltip => "In Revit: RAL color. Display mode Construction and schedules.";

    /// <inheritdoc />
    public string PaintRgbFieldTooltip =>
        "Fill in Construction mode (incl. codes outside the RAL catalog).";

    /// <inheritdoc />
    public string LengthModeHint =>
        "“Shared for type” — length, color, and image are shared for the mark. “Per segment” — for the selected segment or nested variant; the parent row applies only to new segments.";

    /// <inheritdoc />
    public string PropertiesHubBridgeHint =>
        "The same fields are available in Revit Properties — you can edit them there too.";

    /// <inheritdoc />
    public string ButtonHelpMoreInfo => "More in Help";

    /// <inheritdoc />
    public string ConfirmSharedLengthOrColorEditHelpHint =>
        "More: Lormetra hub → How to use → Length and color.";

    /// <inheritdoc />
    public string ButtonPlace => "Place";

    /// <inheritdoc />
    public string ContextMenuPlaceAnother => ButtonPlace;

    /// <inheritdoc />
    public string ContextMenuEditParameters => ModeTabParameters;

    /// <inheritdoc />
    public string ContextMenuEditOverlap => ModeTabOverlap;

    /// <inheritdoc />
    public string ContextMenuDelete => "Delete";

    /// <inheritdoc />
    public string CatalogFilterLabel => "Filter by mark and description";

    /// <inheritdoc />
    public string ButtonSave => "Save";

    /// <inheritdoc />
    public string ButtonEdit => ModeTabParameters;

    /// <inheritdoc />
    public string ButtonEditPlate => ModeTabOverlap;

    /// <inheritdoc />
    public string ButtonDelete => "Delete";

    /// <inheritdoc />
    public string ButtonClose => "Close";

    /// <inheritdoc />
    public string ButtonHowToUse => "How to use";

    /// <inheritdoc />
    public string ButtonOpen => "Open";

    /// <inheritdoc />
    public string ButtonCreate => "Create";

    /// <inheritdoc />
    public string ButtonCreateAllMissing => "Create all missing";

    /// <inheritdoc />
    public string ButtonExportExcel => "Export to Excel";

    /// <inheritdoc />
    public string ButtonExportAllExcel => "Export all to Excel";

    /// <inheritdoc />
    public string ButtonApply => "Apply";

    /// <inheritdoc />
    public string ButtonSelectAll => "Select all";

    /// <inheritdoc />
    public string ButtonClearSelection => "Clear selection";

    /// <inheritdoc />
    public string DialogButtonOk => "OK";

    /// <inheritdoc />
    public string DialogButtonCancel => "Cancel";

    /// <inheritdoc />
    public string DialogButtonYes => "Yes";

    /// <inheritdoc />
    public string DialogButtonNo => "No";

    /// <inheritdoc />
    public string ColumnGroup => "Group";

    /// <inheritdoc />
    public string ColumnTypes => "Types";

    /// <inheritdoc />
    public string ColumnPlates => "Segments";

    /// <inheritdoc />
    public string ColumnSchedule => "Schedule";

    /// <inheritdoc />
    public string ColumnViewName => "View name";

    /// <inheritdoc />
    public string ColumnKind => "Kind";

    /// <inheritdoc />
    public string ColumnName => "Name";

    /// <inheritdoc />
    public string ColumnMode => "Mode";

    /// <inheritdoc />
    public string ColumnMark => "Segment Type";

    /// <inheritdoc />
    public string ColumnDescription => "Description";

    /// <inheritdoc />
    public string ColumnLengthMode => "Length & color";

    /// <inheritdoc />
    public string ColumnSizeMillimeters => ColumnSize("mm");

    /// <inheritdoc />
    public string ColumnSize(string unitSymbol) => $"Size, {unitSymbol}";

    /// <inheritdoc />
    public string ColumnCheck => "Check color";

    /// <inheritdoc />
    public string ColumnConstruction => "Construction";

    /// <inheritdoc />
    public string ColumnRal => "RAL color";

    /// <inheritdoc />
    public string ColumnInstances => "Segments";

    /// <inheritdoc />
    public string GroupGeneral => "General";

    /// <inheritdoc />
    public string GroupDimensionsAndColor => "Dimensions & color";

    /// <inheritdoc />
    public string GroupOverlap => "Overlap / gap";

    /// <inheritdoc />
    public string GroupSideOffset => "Side offset";

    /// <inheritdoc />
    public string LabelOverlapMillimeters => LabelOverlap("mm");

    /// <inheritdoc />
    public string LabelOverlap(string unitSymbol) => $"Overlap / gap, {unitSymbol}";

    /// <inheritdoc />
    public string LabelPlacementOverlapMillimeters => LabelPlacementOverlap("mm");

    /// <inheritdoc />
    public string LabelPlacementOverlap(string unitSymbol) => $"Overlap for next placement, {unitSymbol}";

    /// <inheritdoc />
    public string LabelSideOffsetMillimeters => LabelSideOffset("mm");

    /// <inheritdoc />
    public string LabelSideOffset(string unitSymbol) => $"Side offset, {unitSymbol}";

    /// <inheritdoc />
    public string LabelPlacementSideOffsetMillimeters => LabelPlacementSideOffset("mm");

    /// <inheritdoc />
    public string LabelPlacementSideOffset(string unitSymbol) =>
        $"Side offset for next placement, {unitSymbol}";

    /// <inheritdoc />
    public string LabelMixedOverlap => "(mixed)";

    /// <inheritdoc />
    public string LabelMixedSideOffset => "(mixed)";

    /// <inheritdoc />
    public string LabelDisplayMode => "Mode";

    /// <inheritdoc />
    public string LabelDisplayTypeFilter => "Type";

    /// <inheritdoc />
    public string LabelDisplayNameFilter => "Name";

    /// <inheritdoc />
    public string DisplayFilterAll => "All";

    /// <inheritdoc />
    public string DisplayFilterThreeD => "3D";

    /// <inheritdoc />
    public string DisplayFilterPlans => "Plans";

    /// <inheritdoc />
    public string DisplayFilterSections => "Sections";

    /// <inheritdoc />
    public string DisplayFilterElevations => "Elevations";

    /// <inheritdoc />
    public string DisplayFilterSheets => "Sheets";

    /// <inheritdoc />
    public string LabelImage => "Segment Image";

    /// <inheritdoc />
    public string LabelTypePicker => "Type";

    /// <inheritdoc />
    public string LabelScheduleGroup => "Schedule group";

    /// <inheritdoc />
    public string LabelLengthMillimeters => LabelLength("mm");

    /// <inheritdoc />
    public string LabelLength(string unitSymbol) => $"Length, {unitSymbol}";

    /// <inheritdoc />
    public string LabelWidthMillimeters => LabelWidth("mm");

    /// <inheritdoc />
    public string LabelWidth(string unitSymbol) => $"Width, {unitSymbol}";

    /// <inheritdoc />
    public string LabelThicknessMillimeters => LabelThickness("mm");

    /// <inheritdoc />
    public string LabelThickness(string unitSymbol) => $"Thickness, {unitSymbol}";

    /// <inheritdoc />
    public string LabelUnfoldedWidth => "Unfolded width";

    /// <inheritdoc />
    public string LabelRal => "RAL color";

    /// <inheritdoc />
    public string LabelPaintRgb => "Construction RGB";

    /// <inheritdoc />
    public string LabelDimensions => "Dimensions";

    /// <inheritdoc />
    public string LengthModeSharedLabel => "Shared for type";

    /// <inheritdoc />
    public string LengthModeUniqueLabel => "Per segment";

    /// <inheritdoc />
    public string ConfirmEnableUniqueLengthOrColor =>
        "After this, segments of this mark can have different lengths and RAL colors. " +
        "The catalog will show a parent mark row and nested length/color variants. Continue?";

    /// <inheritdoc />
    public string ConfirmSharedLengthOrColorEditMessage(string mark, int count) =>
        $"Length and RAL color for mark '{mark}' are currently the same for all segments ({count}).\n\n" +
        "What do you want to do?\n\n" +
        ConfirmSharedLengthOrColorEditHelpHint;

    /// <inheritdoc />
    public string ConfirmSharedLengthOrColorEditChangeType => "Change for entire type";

    /// <inheritdoc />
    public string ConfirmSharedLengthOrColorEditEnableUnique =>
        "Switch to “Per segment” and apply to this segment";

    /// <inheritdoc />
    public string ConfirmSharedLengthOrColorEditDontAskAgain =>
        "Don't ask again for this mark in this project";

    /// <inheritdoc />
    public string ConfirmUniqueToSharedLength =>
        "This type has segments with different lengths or colors. " +
        "When switching to “Shared for type”, length and paint will be taken from the oldest segment " +
        "and all segments will be adjusted. Continue?";

    /// <inheritdoc />
    public string ButtonBrowseImage => "Browse…";

    /// <inheritdoc />
    public string ButtonClearImage => "Clear";

    /// <inheritdoc />
    public string ButtonShowAllParameters => "Show all parameters ▾";

    /// <inheritdoc />
    public string ButtonHideParameters => "Hide parameters ▴";

    /// <inheritdoc />
    public string ImageNonePlaceholder => "(none)";

    /// <inheritdoc />
    public string ImageFileFilter =>
        "Image files (*.bmp;*.jpg;*.jpeg;*.png;*.tif)|*.bmp;*.jpg;*.jpeg;*.png;*.tif";

    /// <inheritdoc />
    public string ExcelFileFilter => "Excel workbook (*.xlsx)|*.xlsx";

    /// <inheritdoc />
    public string ExportAllSchedulesDefaultFileName => "Lormetra Segments schedules";

    /// <inheritdoc />
    public string DisplayModeCheck => "Check";

    /// <inheritdoc />
    public string DisplayModeConstruction => "Construction";

    /// <inheritdoc />
    public string DisplayModeDrafting => "Drafting";

    /// <inheritdoc />
    public string DisplayModeHidden => "Hidden";

    /// <inheritdoc />
    public string DisplayModeMixed => "Mixed";

    /// <inheritdoc />
    public string DisplayModeNone => "—";

    /// <inheritdoc />
    public string ScheduleStatusCreated => "Created";

    /// <inheritdoc />
    public string ScheduleStatusNotCreated => "Not created";

    /// <inheritdoc />
    public string KindSheet => "Sheet";

    /// <inheritdoc />
    public string KindView => "View";

    /// <inheritdoc />
    public string DialogCatalog => "Catalog";

    /// <inheritdoc />
    public string DialogTypeEdit => "Edit type";

    /// <inheritdoc />
    public string DialogPlateEdit => "Overlap and side offset";

    /// <inheritdoc />
    public string DialogDisplay => "Display";

    /// <inheritdoc />
    public string InfoSelectTypeToEdit => "Select a type in the catalog or select one or more segments in the model.";

    /// <inheritdoc />
    public string InfoSelectPlateToEdit => "Select a segment in the model or a catalog row with segments.";

    /// <inheritdoc />
    public string InfoSelectTypeToDelete => "Select a type to delete.";

    /// <inheritdoc />
    public string InfoSelectDisplayModeAndTarget => "Select a mode and at least one view or sheet.";

    /// <inheritdoc />
    public string WarningTypeNotFoundInCatalog => "Type was not found in the model catalog.";

    /// <inheritdoc />
    public string ConfirmDeleteTypeWithInstances(string mark, int count) =>
        $"Delete type '{mark}' and all {count} segment(s) from the model?";

    /// <inheritdoc />
    public string ConfirmDeleteTypeFromCatalog(string mark) => $"Delete type '{mark}' from the catalog?";

    /// <inheritdoc />
    public string ConfirmDeleteMultipleTypesFromCatalog(int typeCount, int totalInstanceCount) =>
        totalInstanceCount > 0
            ? $"Delete {typeCount} segment types and all {totalInstanceCount} placed segment(s) from the model?"
            : $"Delete {typeCount} segment types from the catalog?";

    /// <inheritdoc />
    public string ConfirmTypeEditAffectsElements(string mark, int count) =>
        ConfirmTypeEditAffectsElements(mark, Core.Abstractions.TypeEditNotificationKind.AllInstances, count);

    /// <inheritdoc />
    public string ConfirmTypeEditAffectsElements(
        string mark,
        Core.Abstractions.TypeEditNotificationKind kind,
        int count) =>
        kind switch
        {
            Core.Abstractions.TypeEditNotificationKind.SingleInstance =>
                $"Save changes to type '{mark}'? The selected segment will be updated.",
            Core.Abstractions.TypeEditNotificationKind.LengthGroup =>
                $"Save changes to type '{mark}'? The selected segments will be updated ({count}).",
            Core.Abstractions.TypeEditNotificationKind.DefaultOnly =>
                $"Save changes to type '{mark}'? Length and color apply only to new segments; existing plates will not change. " +
                "To change existing ones, select a nested variant or a segment in the model.",
            _ =>
                $"Save changes to type '{mark}'? All {count} segments of this type will be updated."
        };

    /// <inheritdoc />
    public string ConfirmSharedLengthAdjustment(string mark) =>
        $"Adjust segment length to type '{mark}'?\n\n" +
        "The length will be set to the same length for all segments of this type.";

    /// <inheritdoc />
    public string ValidationPlacement =>
        "Pick an existing type, or enter a segment type and positive length/width/thickness for a new type.";

    /// <inheritdoc />
    public string ValidationOverlap =>
        "Value must be greater than negative length and less than segment length. Positive = overlap, negative = gap.";

    /// <inheritdoc />
    public string ValidationSideOffset =>
        "Value must be greater than negative width and less than segment width. Positive and negative shift opposite ways from the anchor.";

    /// <inheritdoc />
    public string ValidationTypeEdit => "Enter a segment type and positive length/width/thickness.";

    /// <inheritdoc />
    public string ValidationImageFileNotFound => "Image file was not found.";

    /// <inheritdoc />
    public string ValidationImageInvalidFormat => "Unsupported image format. Use bmp, jpg, png, or tif.";

    /// <inheritdoc />
    public string ToastParameterRevertEmptyMark => "Segment Type cannot be empty.";

    /// <inheritdoc />
    public string ToastParameterRevertInvalidLength => "Length must be greater than 0.";

    /// <inheritdoc />
    public string ToastParameterRevertInvalidWidth => "Width must be greater than 0.";

    /// <inheritdoc />
    public string ToastParameterRevertInvalidThickness => "Thickness must be greater than 0.";

    /// <inheritdoc />
    public string ToastParameterRevertDuplicateMark =>
        "A segment type with this name already exists.";

    /// <inheritdoc />
    public string ToastParameterRevertValueRestored => "Value restored.";

    /// <inheritdoc />
    public string ToastParameterRevertValuesRestored => "Values restored.";

    /// <inheritdoc />
    public string ToastParameterRevertCouldNotApply(int count) =>
        $"Could not apply changes ({count}):";

    /// <inheritdoc />
    public string ToastPlateDeleted(int count) =>
        count <= 1
            ? "Segment deleted · Ctrl+Z to undo"
            : $"Deleted segments: {count} · Ctrl+Z to undo";

    /// <inheritdoc />
    public string MarkAlreadyUsed(string mark) => $"Segment type '{mark.Trim()}' is already used by another catalog type.";

    /// <inheritdoc />
    public string StatusSegmentCreated(string mark) => $"Segment of type '{mark}' created. Place the next ones — magnetic snap will pull to the end.";

    /// <inheritdoc />
    public string StatusSegmentCreatedWithSnap(string mark, string snapLabel) =>
        $"Segment of type '{mark}' created (snap: {snapLabel}). Place the next ones — magnetic snap will pull to the end.";

    /// <inheritdoc />
    public string StatusSegmentShortcutsActive =>
        "Lormetra segments selected: R — rotate, Space — mirror (Revit Rotate is unavailable).";

    /// <inheritdoc />
    public string StatusPlacementCancelled => "Placement cancelled.";

    /// <inheritdoc />
    public string StatusPlacementError => "Placement error.";

    /// <inheritdoc />
    public string StatusTypeNotSelected => "Type not selected.";

    /// <inheritdoc />
    public string StatusEditingType(string mark) => $"Editing type '{mark}'.";

    /// <inheritdoc />
    public string StatusEditingPlate(string mark) => $"Editing segment '{mark}'.";

    /// <inheritdoc />
    public string StatusPlateOverlapSaved(string mark) => $"Overlap and side offset for '{mark}' saved.";

    /// <inheritdoc />
    public string StatusPickCancelled => "Model pick cancelled.";

    /// <inheritdoc />
    public string StatusPickError => "Pick error.";

    /// <inheritdoc />
    public string StatusTypeNotFoundInCatalog => "The segment type was not found in this model's catalog.";

    /// <inheritdoc />
    public string StatusTypeSaved(string mark) => $"Type '{mark}' saved.";

    /// <inheritdoc />
    public string StatusTypeDeleted(string mark) => $"Type '{mark}' deleted.";

    /// <inheritdoc />
    public string StatusSelectScheduleGroup => "Select a schedule group.";

    /// <inheritdoc />
    public string StatusSchedulesCreated(int count) => $"Schedules created: {count}.";

    /// <inheritdoc />
    public string StatusAllSchedulesExist => "All schedules already exist.";

    /// <inheritdoc />
    public string StatusScheduleNotCreated(string group) => $"Schedule for group '{group}' was not created.";

    /// <inheritdoc />
    public string StatusScheduleOpened(string name) => $"Schedule '{name}' opened.";

    /// <inheritdoc />
    public string StatusScheduleExported(string fileName) => $"Schedule exported to '{fileName}'.";

    /// <inheritdoc />
    public string StatusAllSchedulesExported(int count, string fileName) =>
        $"{count} schedule(s) exported to '{fileName}'.";

    /// <inheritdoc />
    public string StatusNoSchedulesToExport => "No created schedules to export.";

    /// <inheritdoc />
    public string StatusNoViewsSelected => "No views or sheets selected.";

    /// <inheritdoc />
    public string StatusNoViewsToApply => "No views to apply the mode to.";

    /// <inheritdoc />
    public string StatusDisplayModeApplied(string mode, int count) => $"Mode \"{mode}\" applied to {count} view(s).";

    /// <inheritdoc />
    public string StatusDisplayApplyError => "Failed to apply display mode.";

    /// <inheritdoc />
    public string FailedCreateSegment(string message) => $"Failed to create segment:\n{message}";

    /// <inheritdoc />
    public string FailedEditSegmentType(string message) => $"Failed to edit segment type:\n{message}";

    /// <inheritdoc />
    public string FailedEditPlateOverlap(string message) =>
        $"Failed to edit segment overlap and side offset:\n{message}";

    /// <inheritdoc />
    public string FailedCreateSchedules(string message) => $"Failed to create segment schedules:\n{message}";

    /// <inheritdoc />
    public string FailedBuildSchedule(string message) => $"Failed to build the segment schedule:\n{message}";

    /// <inheritdoc />
    public string FailedExportSchedule(string message) => $"Failed to export the schedule to Excel:\n{message}";

    /// <inheritdoc />
    public string FailedApplyDisplayMode(string message) => $"Failed to apply display mode:\n{message}";

    /// <inheritdoc />
    public string FailedOpenHub(string message) => $"Failed to open Lormetra.Segments:\n{message}";

    /// <inheritdoc />
    public string PickPlanarFace => "Select a planar face";

    /// <inheritdoc />
    public string PickReferenceEdge => "Reference edge: click — place · Space — mirror · R — rotate · Esc — cancel";

    /// <inheritdoc />
    public string SelectedFaceNotPlanar => "The selected face is not planar.";

    /// <inheritdoc />
    public string SelectedObjectNotAnEdge => "The selected object is not an edge.";

    /// <inheritdoc />
    public string CatalogSectionExcluded => "Excluded from schedule";

    /// <inheritdoc />
    public string CatalogSectionSchedule(string groupName) => $"Schedule: {groupName}";

    /// <inheritdoc />
    public string InstanceCountTooltipExcluded =>
        "Not included in the schedule (Include in schedule)";

    /// <inheritdoc />
    public string InstanceCountTooltipScheduleGroup =>
        "Included in this schedule group (Schedule group)";

    /// <inheritdoc />
    public string InstanceCountTooltipIncluded =>
        "Included in the schedule (Include in schedule)";

    /// <inheritdoc />
    public string NewTypePlaceholder => "<New type...>";

    /// <inheritdoc />
    public string SelectTypeToDelete => "Select a type to delete.";

    /// <inheritdoc />
    public string DeleteNotAvailable => "Delete is not available.";

    /// <inheritdoc />
    public string GetDisplayModeLabel(Core.SegmentViewDisplayMode mode) =>
        mode switch
        {
            Core.SegmentViewDisplayMode.Check => DisplayModeCheck,
            Core.SegmentViewDisplayMode.Construction => DisplayModeConstruction,
            Core.SegmentViewDisplayMode.Drafting => DisplayModeDrafting,
            Core.SegmentViewDisplayMode.Hidden => DisplayModeHidden,
            _ => mode.ToString()
        };

    /// <inheritdoc />
    public string GetSnapKindLabel(Core.Abstractions.SnapAnchorKind kind) =>
        kind switch
        {
            Core.Abstractions.SnapAnchorKind.Start => "segment end",
            Core.Abstractions.SnapAnchorKind.End => "segment end",
            Core.Abstractions.SnapAnchorKind.SideWidthStart => "butt end",
            Core.Abstractions.SnapAnchorKind.SideWidthEnd => "butt end",
            Core.Abstractions.SnapAnchorKind.SideLengthStart => "T-joint",
            Core.Abstractions.SnapAnchorKind.SideLengthEnd => "T-joint",
            Core.Abstractions.SnapAnchorKind.HostFaceCorner => "panel corner",
            _ => kind.ToString()
        };

    /// <inheritdoc />
    public string DisplayTargetsFilteredCount(int visible, int total) => $"{visible} / {total}";
}
