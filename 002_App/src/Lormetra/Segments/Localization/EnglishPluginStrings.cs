/*
 * Supplies the fixed English text of the segments hub through the IPluginStrings contract: section
 * titles, empty-state steps, help pages, tooltips, buttons, column and field labels,
 * confirmations, validation and toast messages, status lines and error prefixes. Most members are
 * expression-bodied properties that build their text when read. Some reuse other members, so
 * related captions stay identical. Unit-labelled properties pass "mm" to a matching method that
 * takes the unit symbol. A few methods format counts and marks, and three switch on Model enums
 * (EditScope, WorkflowStage, CornerKind). The class has no fields, so it keeps no state between
 * calls.
 */
using App.Segments;
using Model;

namespace Lormetra.Segments.Localization {
    /// <summary>
    /// Sealed and field-free. Every member is either a literal, a concatenation, an interpolation
    /// or a switch, so reading any member in any order returns the same text.
    /// </summary>
    public sealed class EnglishPluginStrings : IPluginStrings {
        /// <summary>
        /// The three section titles also appear as literal text inside several help and step
        /// strings, such as ScheduleEmptyStep1 and HelpIntroBody. Renaming a section here does not
        /// update those texts; only CatalogModePath reads SectionCatalog directly.
        /// </summary>
        public string SectionCatalog => "Creation & catalog";
        public string SectionSchedule => "Schedule";
        public string SectionDisplay => "Display";
        /// <summary>
        /// The two picks named here follow the same order as the PickPlanarFace and
        /// PickReferenceEdge prompts shown during placement.
        /// </summary>
        public string CatalogPlacementHint => "Pick a face, then a reference edge.";
        public string CatalogLockedFieldsHint => "Parameters are locked for this type. Switch to Edit type to change them.";
        public string CatalogEmptyTitle => "How to create the first segment";
        public string CatalogEmptyStep1 => "1. Fill in the type parameters (or keep the defaults).";
        public string CatalogEmptyStep2 => "2. Click Place.";
        public string CatalogEmptyStep3 => "3. Pick a planar face in the model.";
        /// <summary>
        /// The R and Space shortcuts and the 5 mm step are also written out in HelpCreateBody,
        /// HelpInModelBody, PickReferenceEdge and StatusSegmentShortcutsActive. Changing a shortcut
        /// means editing each of these literals.
        /// </summary>
        public string CatalogEmptyStep4 => "4. Pick a reference edge (R — rotate, Space — mirror; snap near joints, otherwise 5 mm steps).";
        public string CatalogEmptyStep5 => "5. After placement, the segment appears in the catalog.";
        /// <summary>
        /// The curly-quoted mode names are typed inline rather than read from LengthModeSharedLabel
        /// and LengthModeUniqueLabel, so renaming those labels leaves this text unchanged. The +
        /// joins adjacent literals without adding spaces, so each piece keeps its own trailing
        /// space.
        /// </summary>
        public string CatalogEmptyLengthModeNote => "When editing a type: “Shared for type” — length, color, and image are shared; " +
            "“Per segment” — for the selected segments / variant. Other parameters are " +
            "always the same for the type.";
        public string CatalogTypeEditHint => "Edit parameters. Common fields apply to the whole type; in “Per segment” mode, length, color, and image " +
            "apply to the selected segments / variant.";
        /// <summary>
        /// Describes the overlap and side-offset editor. The same sign convention appears in
        /// ValidationSideOffset and HelpParametersBody.
        /// </summary>
        public string CatalogPlateEditHint => "Edit overlap/gap and side offset. The snap anchor does not move; positive and negative shift " +
            "opposite ways from the anchor.";
        public string PlacementModeTitle => "Placement";
        public string PlateEditTitle => "Overlap and side offset";
        public string ModeTabParameters => "Edit type";
        public string ModeTabOverlap => "Overlap and side offset";
        /// <summary>
        /// Joins the section title, the mode title and an optional mark with " · ". A null, empty
        /// or whitespace-only mark drops the third part. For example, ("Edit type", "A1") gives
        /// "Creation &amp; catalog · Edit type · A1", and ("Edit type", "  ") gives "Creation &amp;
        /// catalog · Edit type". A non-blank mark is inserted untrimmed.
        /// </summary>
        public string CatalogModePath(string modeTitle, string? mark)
            => string.IsNullOrWhiteSpace(mark)
                ? SectionCatalog + " · " + modeTitle
                : SectionCatalog + " · " + modeTitle + " · " + mark;
        /// <summary>
        /// Only a count of exactly 1 takes the singular "segment". Zero, negative and larger counts
        /// all take "segments". For example, ("A1", 3) gives "Selected: mark A1 · 3 segments", and
        /// ("A1", 0) gives "Selected: mark A1 · 0 segments".
        /// </summary>
        public string CatalogActionGoal(string mark, int count)
            => count == 1
                ? $"Selected: mark {mark} · {count} segment"
                : $"Selected: mark {mark} · {count} segments";
        public string CatalogActionGoalEmpty => "Select a catalog row.";
        /// <summary>
        /// The two sentences are joined with +, so the trailing space on the first literal is what
        /// separates them.
        /// </summary>
        public string ScheduleHint =>
            "Schedules are created from the Schedule group field on segments. Select a group to open, create, or export the matching schedule to Excel. " +
            "If you rename a schedule with standard Revit tools, the plugin picks up the new name for every type in that group.";
        public string ScheduleEmptyTitle => "How to get the first schedule";
        public string ScheduleEmptyStep1 => "1. Create and place segments in the Creation & catalog tab.";
        public string ScheduleEmptyStep2 => "2. Set the Schedule group field on segments (in Properties or when editing the type).";
        public string ScheduleEmptyStep3 => "3. Groups will appear in the list on this tab.";
        public string ScheduleEmptyStep4 => "4. Select a group and click Open or Create (or Create all missing).";
        /// <summary>
        /// "Remembered per view" matches the closing sentence of HelpDisplayBody. The modes
        /// themselves are listed in DisplayEmptyStep2 and the DisplayMode* labels.
        /// </summary>
        public string DisplayHint =>
            "Segment display mode applies to selected views. For a sheet — to all views on the sheet. The setting is remembered per view.";
        public string DisplayEmptyTitle => "How to set display";
        public string DisplayEmptyStep1 => "1. Select one or more views or sheets in the list.";
        public string DisplayEmptyStep2 => "2. Choose a mode (Check, Construction, Drafting, or Hidden).";
        public string DisplayEmptyStep3 => "3. Click Apply.";
        public string HelpTitle => "How to use";
        public string HelpIntroTitle => "Opening the plugin";
        /// <summary>
        /// Unlike the step-by-step help bodies, this one has no embedded \n, so it renders as a
        /// single paragraph.
        /// </summary>
        public string HelpIntroBody =>
            "On the Revit ribbon open the Lormetra tab and click Segments. The hub opens with " +
            "Creation & catalog, Schedule, Display, and How to use. Window size, position, and the last section are remembered.";
        public string HelpCreateTitle => "Creating a segment";
        /// <summary>
        /// Each numbered step ends with an explicit \n, so the steps render on separate lines. The
        /// quoted "Show all parameters" is written with escaped double quotes and without the ▾
        /// that ButtonShowAllParameters adds.
        /// </summary>
        public string HelpCreateBody =>
            "1. Fill in the type parameters (or keep the defaults), or select an existing type in the catalog. " +
            "The placement form always shows the type and length; the rest of the fields (including the type mark) are collapsed — " +
            "click \"Show all parameters\" or open the type list to expand them.\n" +
            "2. Click Place.\n" +
            "3. Pick a planar face in the model.\n" +
            "4. Pick a reference edge. While picking: R — rotate, Space — mirror. " +
            "Magnetic snap pulls only when close to segment ends and face corners; otherwise the point moves along the edge in 5 mm steps.\n" +
            "5. After placement, the segment appears in the catalog.";
        public string HelpCatalogTitle => "Catalog";
        /// <summary>
        /// The multi-row Delete behaviour described here corresponds to the
        /// ConfirmDeleteMultipleTypesFromCatalog message. The filter sentence matches
        /// CatalogFilterLabel.
        /// </summary>
        public string HelpCatalogBody =>
            "The catalog lists segment marks (types): sizes, check and construction colors, RAL color, and instance counts. " +
            "Rows are grouped by the Schedule group field; segments excluded from the schedule appear separately. " +
            "In Per segment mode, a mark has a parent row and nested length/color variants. " +
            "The Length & color column shows the length/color mode for the mark. " +
            "Clicking a row fills the placement form for that type and selects the matching segments in the model; " +
            "selecting a segment in the model highlights the catalog row. " +
            "Clearing the model selection keeps the catalog row selected — the selected line next to the catalog filter shows the mark and segment count. " +
            "Right-click a row for Place, Edit type, Overlap and side offset, or Delete. " +
            "Shift- or Ctrl-click to select several rows at once — Delete then removes all selected types together; the other actions only work on a single row. " +
            "The filter box above the grid narrows the list by mark and description.";
        public string HelpParametersTitle => "Parameters, overlap, and side offset";
        /// <summary>
        /// The three tab names listed first match PlacementModeTitle, ModeTabParameters and
        /// ModeTabOverlap, but they are repeated as literals here.
        /// </summary>
        public string HelpParametersBody =>
            "Mode tabs at the top of the section: Placement, Edit type, Overlap and side offset.\n" +
            "Edit type — type parameters (mark, description, sizes, image, RAL, and more); Save applies changes. " +
            "In “Per segment” mode, length, color, and image apply to the selected segments or nested variant (the length+color group); on the parent row, length, color, and image apply only to new segments (see Length and color).\n" +
            "When the model selection (or catalog row) changes, the Edit type form switches to the newly selected segment’s type; unsaved edits are discarded.\n" +
            "Overlap and side offset edits overlap/gap and side offset for the selected segments only: overlap along length, side offset across width; the snap anchor does not move.\n" +
            "Return to placement with the Placement tab. " +
            "Edits target the selected line (shown next to the catalog filter — the highlighted catalog row and the matching model selection when present). The same fields can also be edited in Revit Properties.\n" +
            "Delete removes the mark and all its segments from the model (with confirmation).";
        public string HelpLengthColorTitle => "Length and color";
        /// <summary>
        /// The "How to use → Length and color" path in ConfirmSharedLengthOrColorEditHelpHint
        /// points at this page. It is built from the same words as HelpTitle and
        /// HelpLengthColorTitle, so renaming either title also requires editing that hint. The
        /// three dialog choices described here match the ConfirmSharedLengthOrColorEdit* button
        /// captions.
        /// </summary>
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
        public string HelpSchedulesTitle => "Schedules";
        /// <summary>
        /// The two button names and the export behaviour described here correspond to ButtonOpen,
        /// ButtonCreate, ButtonCreateAllMissing, ButtonExportExcel and ButtonExportAllExcel.
        /// </summary>
        public string HelpSchedulesBody =>
            "Groups come from the Schedule group field on segments. Select a group: Open — an existing schedule, Create — a missing one. " +
            "Create all missing builds schedules for every group that still needs one. " +
            "If you rename a schedule in the Project Browser or with other Revit tools, the plugin updates Schedule group on every type in that group and will not offer to create a duplicate.\n" +
            "Export to Excel saves the selected group's schedule as an .xlsx file that reproduces the Revit schedule's own look (fonts, colors, borders, merged cells, column widths) and embeds each type's image — always as one " +
            "continuous table, even if the schedule is split across sheet fragments when placed on a sheet. " +
            "Export all to Excel does the same for every created schedule, one worksheet per group in a single workbook.";
        public string HelpDisplayTitle => "Display";
        /// <summary>
        /// Bullets use the • character and \n line breaks. The four mode names match the
        /// DisplayMode* labels, and the filter list matches the DisplayFilter* labels.
        /// </summary>
        public string HelpDisplayBody =>
            "Select views (or sheets — the mode applies to all views on the sheet) and click Apply. Modes:\n" +
            "• Check — semi-transparent color from the Check color field;\n" +
            "• Construction — RAL/RGB fill, black edges;\n" +
            "• Drafting — white fill, black edges;\n" +
            "• Hidden — Lormetra plates are hidden on that view.\n" +
            "Filters: all / 3D / plans / sections / elevations / sheets. The setting is remembered per view.";
        public string HelpInModelTitle => "In the model and UI";
        /// <summary>
        /// Stated as one paragraph without \n. The shortcut text repeats what
        /// StatusSegmentShortcutsActive shows.
        /// </summary>
        public string HelpInModelBody =>
            "You can edit segment parameters in the hub and in the Properties palette / Revit schedules — they are the same fields; invalid values are reverted with a toast. " +
            "Delete a plate with Del in the model — no confirmation; undo with Ctrl+Z (a short toast appears). " +
            "You can move plates with Revit’s Move tool — the snap anchor moves with them. " +
            "Copying a plate (Revit Copy/Paste) creates a new segment of the same mark — it appears in the catalog and schedules. " +
            "On selected segments: R — rotate, Space — mirror (Revit’s Rotate is blocked for Lormetra plates); only while a Revit window is active (including the hub). The EN/RU toggle at the bottom of the sidebar switches the hub language. " +
            "“Restore lengths from model” in the catalog rewrites stored/Properties length from 3D for “Per segment” marks when they disagree.";

        public string TypeEditTitle => "Edit type";
        /// <summary>
        /// Forwards to the two-argument overload with EditScope.AllInstances, which reaches the
        /// discard arm. For example, 4 gives "Changes apply to all segments of this type
        /// (currently: 4)."
        /// </summary>
        public string TypeEditScopeHint(int count) => TypeEditScopeHint(EditScope.AllInstances, count);
        /// <summary>
        /// SingleInstance and DefaultOnly ignore count. LengthGroup and the discard arm add
        /// "(currently: n)" only when count is above zero, so 0 or a negative count gives the
        /// shorter sentence. The discard arm serves AllInstances and any other EditScope value.
        /// </summary>
        public string TypeEditScopeHint(EditScope kind, int count) => kind switch {
            EditScope.SingleInstance
                => "Length and color apply to the selected segment.",
            EditScope.LengthGroup
                => count > 0
                    ? $"Length and color apply to the selected segments (currently: {count})."
                    : "Length and color apply to the selected segments.",
            EditScope.DefaultOnly
                => "Length and color on the parent row apply only to new segments. To change existing ones, select a nested variant or a segment in the model.",
            _ => count > 0
                    ? $"Changes apply to all segments of this type (currently: {count})."
                    : "Changes apply to all segments of this type."
        };
        /// <summary>
        /// Holds the same wording as CatalogTypeEditHint, but as a separate literal; editing one
        /// does not change the other.
        /// </summary>
        public string ButtonEditTooltip => "Edit parameters. Common fields apply to the whole type; in “Per segment” mode, length, color, and image apply " +
            "to the selected segments / variant.";
        public string ButtonEditPlateTooltip => "Edit overlap/gap of the selected segment only.";
        /// <summary>
        /// The Segment Type wording matches ColumnMark and LabelTypePicker. It separates the
        /// plugin's parameter from Revit's built-in Mark.
        /// </summary>
        public string MarkFieldTooltip => "Revit parameter: Segment Type. Not the built-in Revit Mark.";
        public string DescriptionFieldTooltip => "Revit parameter: Description";
        public string ScheduleGroupFieldTooltip => "Revit parameter: Schedule group";
        public string LengthFieldTooltip => "Revit parameter: Length";
        public string WidthFieldTooltip => "Revit parameter: Width";
        public string ThicknessFieldTooltip => "Revit parameter: Thickness";
        public string UnfoldedWidthFieldTooltip => "Revit parameter: Unfolded width";
        public string ImageFieldTooltip => "Revit parameter: Segment Image";
        /// <summary>
        /// The three colour tooltips follow the roles given in HelpLengthColorBody: Check colour is
        /// automatic, while RAL and Construction RGB drive the Construction display.
        /// </summary>
        public string CheckColorFieldTooltip => "Display mode Check. Assigned automatically.";
        public string RalFieldTooltip => "In Revit: RAL color. Display mode Construction and schedules.";
        public string PaintRgbFieldTooltip => "Fill in Construction mode (incl. codes outside the RAL catalog).";
        public string LengthModeHint =>
            "“Shared for type” — length, color, and image are shared for the mark. " +
            "“Per segment” — for the selected segment or nested variant; the parent row applies only to new segments.";
        public string PropertiesHubBridgeHint =>
            "The same fields are available in Revit Properties — you can edit them there too.";
        public string ButtonHelpMoreInfo => "More in Help";
        /// <summary>
        /// Appended as the last paragraph of ConfirmSharedLengthOrColorEditMessage.
        /// </summary>
        public string ConfirmSharedLengthOrColorEditHelpHint =>
            "More: Lormetra hub → How to use → Length and color.";
        public string ButtonPlace => "Place";
        /// <summary>
        /// These aliases return other members, so a context-menu item always shows the same caption
        /// as the matching button or mode tab.
        /// </summary>
        public string ContextMenuPlaceAnother => ButtonPlace;
        public string ContextMenuEditParameters => ModeTabParameters;
        public string ContextMenuEditOverlap => ModeTabOverlap;
        public string ContextMenuDelete => "Delete";
        public string CatalogFilterLabel => "Filter by mark and description";
        public string ButtonSave => "Save";
        /// <summary>
        /// ButtonEdit and ButtonEditPlate reuse the mode-tab captions for the same reason.
        /// </summary>
        public string ButtonEdit => ModeTabParameters;
        public string ButtonEditPlate => ModeTabOverlap;
        public string ButtonDelete => "Delete";
        public string ButtonClose => "Close";
        public string ButtonHowToUse => "How to use";
        public string ButtonOpen => "Open";
        public string ButtonCreate => "Create";
        public string ButtonCreateAllMissing => "Create all missing";
        public string ButtonExportExcel => "Export to Excel";
        public string ButtonExportAllExcel => "Export all to Excel";
        public string ButtonApply => "Apply";
        public string ButtonSelectAll => "Select all";
        public string ButtonClearSelection => "Clear selection";

        /// <summary>
        /// Generic dialog captions, independent of the action-specific button texts above.
        /// </summary>
        public string DialogButtonOk => "OK";
        public string DialogButtonCancel => "Cancel";
        public string DialogButtonYes => "Yes";
        public string DialogButtonNo => "No";

        /// <summary>
        /// ColumnPlates and ColumnInstances both return "Segments" but are separate members, so
        /// each grid header can change on its own.
        /// </summary>
        public string ColumnGroup => "Group";
        public string ColumnTypes => "Types";
        public string ColumnPlates => "Segments";
        public string ColumnSchedule => "Schedule";
        public string ColumnViewName => "View name";
        public string ColumnKind => "Kind";
        public string ColumnName => "Name";
        public string ColumnMode => "Mode";
        public string ColumnMark => "Segment Type";
        public string ColumnDescription => "Description";
        public string ColumnLengthMode => "Length & color";

        /// <summary>
        /// Delegates with "mm", giving "Size, mm".
        /// </summary>
        public string ColumnSizeMillimeters => ColumnSize("mm");

        /// <summary>
        /// The unit symbol is inserted as passed. A null symbol interpolates as empty text, giving
        /// "Size, ".
        /// </summary>
        public string ColumnSize(string unitSymbol) => $"Size, {unitSymbol}";
        public string ColumnCheck => "Check color";
        public string ColumnConstruction => "Construction";
        public string ColumnRal => "RAL color";
        public string ColumnInstances => "Segments";

        /// <summary>
        /// Headings for the groups of fields in the type and plate editors.
        /// </summary>
        public string GroupGeneral => "General";
        public string GroupDimensionsAndColor => "Dimensions & color";
        public string GroupOverlap => "Overlap / gap";
        public string GroupSideOffset => "Side offset";

        /// <summary>
        /// Each *Millimeters property below calls its unit-taking method with "mm". For example,
        /// LabelOverlapMillimeters gives "Overlap / gap, mm".
        /// </summary>
        public string LabelOverlapMillimeters => LabelOverlap("mm");

        public string LabelOverlap(string unitSymbol) => $"Overlap / gap, {unitSymbol}";

        /// <summary>
        /// The "for next placement" variants label the values that apply to the next segment
        /// placed, as distinct from the edit-form labels for existing segments.
        /// </summary>
        public string LabelPlacementOverlapMillimeters => LabelPlacementOverlap("mm");

        public string LabelPlacementOverlap(string unitSymbol) => $"Overlap for next placement, {unitSymbol}";

        public string LabelSideOffsetMillimeters => LabelSideOffset("mm");

        public string LabelSideOffset(string unitSymbol) => $"Side offset, {unitSymbol}";

        public string LabelPlacementSideOffsetMillimeters => LabelPlacementSideOffset("mm");

        public string LabelPlacementSideOffset(string unitSymbol) => $"Side offset for next placement, {unitSymbol}";

        /// <summary>
        /// Both return the same text but stay separate members, so the overlap and side-offset
        /// fields can be reworded independently.
        /// </summary>
        public string LabelMixedOverlap => "(mixed)";
        public string LabelMixedSideOffset => "(mixed)";

        /// <summary>
        /// The display-filter labels correspond to the filter list at the end of HelpDisplayBody.
        /// </summary>
        public string LabelDisplayMode => "Mode";
        public string LabelDisplayTypeFilter => "Type";
        public string LabelDisplayNameFilter => "Name";
        public string DisplayFilterAll => "All";
        public string DisplayFilterThreeD => "3D";
        public string DisplayFilterPlans => "Plans";
        public string DisplayFilterSections => "Sections";
        public string DisplayFilterElevations => "Elevations";
        public string DisplayFilterSheets => "Sheets";
        public string LabelImage => "Segment Image";
        public string LabelTypePicker => "Type";
        public string LabelScheduleGroup => "Schedule group";

        /// <summary>
        /// Same pattern as above: "Length, mm", "Width, mm" and "Thickness, mm".
        /// </summary>
        public string LabelLengthMillimeters => LabelLength("mm");

        public string LabelLength(string unitSymbol) => $"Length, {unitSymbol}";

        public string LabelWidthMillimeters => LabelWidth("mm");

        public string LabelWidth(string unitSymbol) => $"Width, {unitSymbol}";

        public string LabelThicknessMillimeters => LabelThickness("mm");

        public string LabelThickness(string unitSymbol) => $"Thickness, {unitSymbol}";

        /// <summary>
        /// Unfolded width has no unit suffix, unlike Length, Width and Thickness.
        /// </summary>
        public string LabelUnfoldedWidth => "Unfolded width";
        public string LabelRal => "RAL color";
        public string LabelPaintRgb => "Construction RGB";
        public string LabelDimensions => "Dimensions";

        /// <summary>
        /// The inline curly-quoted copies of these two labels in the help and hint texts must be
        /// kept in step by hand.
        /// </summary>
        public string LengthModeSharedLabel => "Shared for type";
        public string LengthModeUniqueLabel => "Per segment";

        /// <summary>
        /// Shown before switching a mark to per-segment lengths and colours.
        /// </summary>
        public string ConfirmEnableUniqueLengthOrColor =>
            "After this, segments of this mark can have different lengths and RAL colors. " +
            "The catalog will show a parent mark row and nested length/color variants. Continue?";

        /// <summary>
        /// Builds three paragraphs separated by blank lines: the mark in single quotes with the
        /// count in parentheses, the question, then ConfirmSharedLengthOrColorEditHelpHint. For
        /// example, ("A1", 5) starts "Length and RAL color for mark 'A1' are currently the same for
        /// all segments (5)." The count is printed as given, including 0.
        /// </summary>
        public string ConfirmSharedLengthOrColorEditMessage(string mark, int count)
            => $"Length and RAL color for mark '{mark}' are currently the same for all segments ({count}).\n\n" +
               "What do you want to do?\n\n" +
               ConfirmSharedLengthOrColorEditHelpHint;

        /// <summary>
        /// Captions for the choices in the dialog that ConfirmSharedLengthOrColorEditMessage opens.
        /// </summary>
        public string ConfirmSharedLengthOrColorEditChangeType => "Change for entire type";
        public string ConfirmSharedLengthOrColorEditEnableUnique => "Switch to “Per segment” and apply to this segment";
        public string ConfirmSharedLengthOrColorEditDontAskAgain => "Don't ask again for this mark in this project";

        /// <summary>
        /// The "oldest segment" rule is stated only as text here.
        /// </summary>
        public string ConfirmUniqueToSharedLength =>
            "This type has segments with different lengths or colors. " +
            "When switching to “Shared for type”, length and paint will be taken from the oldest segment and all segments will be adjusted. Continue?";

        /// <summary>
        /// Uses the single ellipsis character (…) rather than three dots.
        /// </summary>
        public string ButtonBrowseImage => "Browse…";
        public string ButtonClearImage => "Clear";

        /// <summary>
        /// The ▾ and ▴ arrows are part of the caption text.
        /// </summary>
        public string ButtonShowAllParameters => "Show all parameters ▾";
        public string ButtonHideParameters => "Hide parameters ▴";

        public string ImageNonePlaceholder => "(none)";
        /// <summary>
        /// Uses FileDialog filter syntax: a description, a pipe, then semicolon-separated patterns.
        /// The extension list should stay in step with the formats named in
        /// ValidationImageInvalidFormat.
        /// </summary>
        public string ImageFileFilter => "Image files (*.bmp;*.jpg;*.jpeg;*.png;*.tif)|*.bmp;*.jpg;*.jpeg;*.png;*.tif";
        /// <summary>
        /// Same filter syntax, allowing only .xlsx.
        /// </summary>
        public string ExcelFileFilter => "Excel workbook (*.xlsx)|*.xlsx";
        /// <summary>
        /// Given without an extension; the .xlsx filter above supplies the file type.
        /// </summary>
        public string ExportAllSchedulesDefaultFileName => "Lormetra Segments schedules";

        /// <summary>
        /// These four labels are the values GetDisplayModeLabel returns. Mixed and None are
        /// separate labels that the switch does not reach.
        /// </summary>
        public string DisplayModeCheck => "Check";
        public string DisplayModeConstruction => "Construction";
        public string DisplayModeDrafting => "Drafting";
        public string DisplayModeHidden => "Hidden";
        public string DisplayModeMixed => "Mixed";
        /// <summary>
        /// An em dash, not a hyphen.
        /// </summary>
        public string DisplayModeNone => "—";

        /// <summary>
        /// Status texts for the schedule list's Schedule column.
        /// </summary>
        public string ScheduleStatusCreated => "Created";
        public string ScheduleStatusNotCreated => "Not created";

        /// <summary>
        /// Kind values for the display target list, matching ColumnKind.
        /// </summary>
        public string KindSheet => "Sheet";
        public string KindView => "View";

        public string DialogCatalog => "Catalog";
        public string DialogTypeEdit => "Edit type";
        public string DialogPlateEdit => "Overlap and side offset";
        public string DialogDisplay => "Display";

        /// <summary>
        /// Info prompts for actions started with nothing selected.
        /// </summary>
        public string InfoSelectTypeToEdit => "Select a type in the catalog or select one or more segments in the model.";
        public string InfoSelectPlateToEdit => "Select a segment in the model or a catalog row with segments.";
        public string InfoSelectTypeToDelete => "Select a type to delete.";
        public string InfoSelectDisplayModeAndTarget => "Select a mode and at least one view or sheet.";

        public string WarningTypeNotFoundInCatalog => "Type was not found in the model catalog.";
        /// <summary>
        /// Uses "segment(s)" rather than choosing a plural form from count.
        /// </summary>
        public string ConfirmDeleteTypeWithInstances(string mark, int count) => $"Delete type '{mark}' and all {count} segment(s) from the model?";
        public string ConfirmDeleteTypeFromCatalog(string mark) => $"Delete type '{mark}' from the catalog?";

        /// <summary>
        /// A positive totalInstanceCount selects the wording about removing placed segments from
        /// the model. Zero or a negative count selects the catalog-only wording. For example, (3,
        /// 7) gives "Delete 3 segment types and all 7 placed segment(s) from the model?", and (2,
        /// 0) gives "Delete 2 segment types from the catalog?".
        /// </summary>
        public string ConfirmDeleteMultipleTypesFromCatalog(int typeCount, int totalInstanceCount) =>
            totalInstanceCount > 0
                ? $"Delete {typeCount} segment types and all {totalInstanceCount} placed segment(s) from the model?"
                : $"Delete {typeCount} segment types from the catalog?";
        /// <summary>
        /// Forwards with EditScope.AllInstances, which lands in the discard arm of the overload
        /// below.
        /// </summary>
        public string ConfirmTypeEditAffectsElements(string mark, int count) =>
            ConfirmTypeEditAffectsElements(mark, EditScope.AllInstances, count);

        /// <summary>
        /// SingleInstance and DefaultOnly ignore count. LengthGroup and the discard arm always
        /// print it, even when it is 0. For example, ("A1", LengthGroup, 2) gives "Save changes to
        /// type 'A1'? The selected segments will be updated (2)."
        /// </summary>
        public string ConfirmTypeEditAffectsElements(string mark, EditScope kind, int count) => kind switch {
            EditScope.SingleInstance
                => $"Save changes to type '{mark}'? The selected segment will be updated.",
            EditScope.LengthGroup
                => $"Save changes to type '{mark}'? The selected segments will be updated ({count}).",
            EditScope.DefaultOnly
                => $"Save changes to type '{mark}'? Length and color apply only to new segments; existing plates will not change. To change existing ones, select a nested variant or a segment in the model.",
            _ => $"Save changes to type '{mark}'? All {count} segments of this type will be updated."
        };

        /// <summary>
        /// The "\n\n" leaves a blank line between the question and the explanation.
        /// </summary>
        public string ConfirmSharedLengthAdjustment(string mark) =>
            $"Adjust segment length to type '{mark}'?\n\n" +
            "The length will be set to the same length for all segments of this type.";

        public string ValidationPlacement => "Pick an existing type, or enter a segment type and positive length/width/thickness for a new type.";
        /// <summary>
        /// States the range as exclusive on both ends: with a length of 1000, the values described
        /// run from -1000 to 1000 but exclude both ends. This text only describes the rule; the
        /// check is made elsewhere.
        /// </summary>
        public string ValidationOverlap => "Value must be greater than negative length and less than segment length. Positive = overlap, negative = gap.";
        /// <summary>
        /// The same exclusive range, measured against width.
        /// </summary>
        public string ValidationSideOffset => "Value must be greater than negative width and less than segment width. Positive and negative shift opposite ways from the anchor.";
        public string ValidationTypeEdit => "Enter a segment type and positive length/width/thickness.";
        public string ValidationImageFileNotFound => "Image file was not found.";
        public string ValidationImageInvalidFormat => "Unsupported image format. Use bmp, jpg, png, or tif.";

        /// <summary>
        /// Toast lines shown when a parameter edit is reverted. Each one names the rule that was
        /// broken.
        /// </summary>
        public string ToastParameterRevertEmptyMark => "Segment Type cannot be empty.";
        public string ToastParameterRevertInvalidLength => "Length must be greater than 0.";
        public string ToastParameterRevertInvalidWidth => "Width must be greater than 0.";
        public string ToastParameterRevertInvalidThickness => "Thickness must be greater than 0.";
        public string ToastParameterRevertDuplicateMark => "A segment type with this name already exists.";
        public string ToastParameterRevertValueRestored => "Value restored.";
        public string ToastParameterRevertValuesRestored => "Values restored.";
        /// <summary>
        /// Prints the count, then a colon, with no trailing text.
        /// </summary>
        public string ToastParameterRevertCouldNotApply(int count) => $"Could not apply changes ({count}):";
        /// <summary>
        /// Any count of 1 or less, including 0 and negative values, gives the singular text without
        /// a number. For example, 2 gives "Deleted segments: 2 · Ctrl+Z to undo".
        /// </summary>
        public string ToastPlateDeleted(int count) => count <= 1 ? "Segment deleted · Ctrl+Z to undo" : $"Deleted segments: {count} · Ctrl+Z to undo";

        /// <summary>
        /// This is the only mark message that trims, so " A1 " is shown as 'A1'. The mark must not
        /// be null, because calling Trim on null throws.
        /// </summary>
        public string MarkAlreadyUsed(string mark) => $"Segment type '{mark.Trim()}' is already used by another catalog type.";
        public string StatusSegmentCreated(string mark) => $"Segment of type '{mark}' created. Place the next ones — magnetic snap will pull to the end.";
        /// <summary>
        /// The snap label is inserted verbatim inside parentheses.
        /// </summary>
        public string StatusSegmentCreatedWithSnap(string mark, string snapLabel) =>
            $"Segment of type '{mark}' created (snap: {snapLabel}). Place the next ones — magnetic snap will pull to the end.";
        /// <summary>
        /// Repeats the R and Space shortcuts from the help texts.
        /// </summary>
        public string StatusSegmentShortcutsActive => "Lormetra segments selected: R — rotate, Space — mirror (Revit Rotate is unavailable).";
        public string StatusPlacementCancelled => "Placement cancelled.";
        public string StatusPlacementError => "Placement error.";
        public string StatusTypeNotSelected => "Type not selected.";
        public string StatusEditingType(string mark) => $"Editing type '{mark}'.";
        public string StatusEditingPlate(string mark) => $"Editing segment '{mark}'.";
        public string StatusPlateOverlapSaved(string mark) => $"Overlap and side offset for '{mark}' saved.";
        public string StatusPickCancelled => "Model pick cancelled.";
        public string StatusPickError => "Pick error.";
        public string StatusTypeNotFoundInCatalog => "The segment type was not found in this model's catalog.";
        public string StatusTypeSaved(string mark) => $"Type '{mark}' saved.";
        public string StatusTypeDeleted(string mark) => $"Type '{mark}' deleted.";
        public string StatusSelectScheduleGroup => "Select a schedule group.";
        public string StatusSchedulesCreated(int count) => $"Schedules created: {count}.";
        public string StatusAllSchedulesExist => "All schedules already exist.";
        public string StatusScheduleNotCreated(string group) => $"Schedule for group '{group}' was not created.";
        public string StatusScheduleOpened(string name) => $"Schedule '{name}' opened.";
        public string StatusScheduleExported(string fileName) => $"Schedule exported to '{fileName}'.";
        public string StatusAllSchedulesExported(int count, string fileName) => $"{count} schedule(s) exported to '{fileName}'.";
        public string StatusNoSchedulesToExport => "No created schedules to export.";
        public string StatusNoViewsSelected => "No views or sheets selected.";
        public string StatusNoViewsToApply => "No views to apply the mode to.";
        /// <summary>
        /// Escaped double quotes wrap the mode name. For example, ("Check", 4) gives Mode "Check"
        /// applied to 4 view(s).
        /// </summary>
        public string StatusDisplayModeApplied(string mode, int count) => $"Mode \"{mode}\" applied to {count} view(s).";
        public string StatusDisplayApplyError => "Failed to apply display mode.";

        /// <summary>
        /// Each Failed* message puts a fixed prefix and a newline before the passed message, which
        /// is inserted unchanged.
        /// </summary>
        public string FailedCreateSegment(string message) => $"Failed to create segment:\n{message}";
        public string FailedEditSegmentType(string message) => $"Failed to edit segment type:\n{message}";
        public string FailedEditPlateOverlap(string message) => $"Failed to edit segment overlap and side offset:\n{message}";
        public string FailedCreateSchedules(string message) => $"Failed to create segment schedules:\n{message}";
        public string FailedBuildSchedule(string message) => $"Failed to build the segment schedule:\n{message}";
        public string FailedExportSchedule(string message) => $"Failed to export the schedule to Excel:\n{message}";
        public string FailedApplyDisplayMode(string message) => $"Failed to apply display mode:\n{message}";
        public string FailedOpenHub(string message) => $"Failed to open Lormetra.Segments:\n{message}";
        public string PickPlanarFace => "Select a planar face";
        /// <summary>
        /// The key names here must match the shortcut descriptions in the help and step texts.
        /// </summary>
        public string PickReferenceEdge => "Reference edge: click — place · Space — mirror · R — rotate · Esc — cancel";
        public string SelectedFaceNotPlanar => "The selected face is not planar.";
        public string SelectedObjectNotAnEdge => "The selected object is not an edge.";

        public string CatalogSectionExcluded => "Excluded from schedule";
        /// <summary>
        /// For example, "Walls" gives "Schedule: Walls". The group name is inserted as given.
        /// </summary>
        public string CatalogSectionSchedule(string groupName) => $"Schedule: {groupName}";
        /// <summary>
        /// The parenthesised names refer to the Include in schedule and Schedule group fields on
        /// segments.
        /// </summary>
        public string InstanceCountTooltipExcluded => "Not included in the schedule (Include in schedule)";
        public string InstanceCountTooltipScheduleGroup => "Included in this schedule group (Schedule group)";
        public string InstanceCountTooltipIncluded => "Included in the schedule (Include in schedule)";

        /// <summary>
        /// The angle brackets and the ellipsis are part of the placeholder text.
        /// </summary>
        public string NewTypePlaceholder => "<New type...>";
        /// <summary>
        /// Same text as InfoSelectTypeToDelete, held as a separate literal.
        /// </summary>
        public string SelectTypeToDelete => "Select a type to delete.";
        public string DeleteNotAvailable => "Delete is not available.";

        /// <summary>
        /// Maps the four named WorkflowStage values to the DisplayMode* properties. Any other value
        /// falls back to ToString, which gives the enum member's name, or its number for an
        /// undefined value.
        /// </summary>
        public string GetDisplayModeLabel(WorkflowStage mode) => mode switch {
            WorkflowStage.Check => DisplayModeCheck,
            WorkflowStage.Construction => DisplayModeConstruction,
            WorkflowStage.Drafting => DisplayModeDrafting,
            WorkflowStage.Hidden => DisplayModeHidden,
            _ => mode.ToString()
        };

        /// <summary>
        /// Each pair of CornerKind values shares one label, and HostFaceCorner has its own. Any
        /// unlisted value falls back to its enum name.
        /// </summary>
        public string GetSnapKindLabel(CornerKind kind) => kind switch {
            CornerKind.Start or CornerKind.End => "segment end",
            CornerKind.SideWidthStart or CornerKind.SideWidthEnd => "butt end",
            CornerKind.SideLengthStart or CornerKind.SideLengthEnd => "T-joint",
            CornerKind.HostFaceCorner => "panel corner",
            _ => kind.ToString()
        };

        /// <summary>
        /// Formats the two counts as given, for example (3, 12) gives "3 / 12". It does not check
        /// that visible is at most total.
        /// </summary>
        public string DisplayTargetsFilteredCount(int visible, int total) => $"{visible} / {total}";
    }
}
