/*
 * Defines all user-facing text the plugin reads, grouped by where it appears: hub sections,
 * empty-state walkthroughs, help topics, field labels and tooltips, buttons, column headers,
 * confirmations, validation, toasts, statuses and error prefixes. Fixed text is a property. Text
 * that embeds a mark, count, group, file name, message or unit symbol is a method taking those
 * values. An instance is reached through ILocalizationService.Current, and every implementing
 * class must supply every member, so adding one here means editing each implementation. Text
 * already read stays in the language current at that moment, and LanguageChanged is the signal to
 * read it again.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Localization;

/// <summary>
/// Тексты UI (хаб, диалоги, статусы, сообщения пользователю).
/// </summary>
public interface IPluginStrings
{
    // ---- секции хаба ----
    string SectionCatalog { get; }
    /// <summary>
    /// Captions of the two other content sections. HubSection also has a Help value, which has no
    /// Section member here.
    /// </summary>
    string SectionSchedule { get; }
    string SectionDisplay { get; }

    // ---- подсказки хаба ----
    string CatalogPlacementHint { get; }
    string CatalogLockedFieldsHint { get; }

    // ---- empty state пустого каталога ----
    string CatalogEmptyTitle { get; }
    /// <summary>
    /// Each walkthrough step is its own property rather than a list. The catalog empty state
    /// therefore has exactly five steps, and changing that count means adding or removing members
    /// here and in every implementation.
    /// </summary>
    string CatalogEmptyStep1 { get; }
    string CatalogEmptyStep2 { get; }
    string CatalogEmptyStep3 { get; }
    string CatalogEmptyStep4 { get; }
    string CatalogEmptyStep5 { get; }
    string CatalogEmptyLengthModeNote { get; }

    // ---- подсказки окон типов/пластин ----
    string CatalogTypeEditHint { get; }
    string CatalogPlateEditHint { get; }

    // ---- заголовки окон типов/пластин ----
    string PlacementModeTitle { get; }
    string PlateEditTitle { get; }

    /// <summary>Вкладка «Параметры».</summary>
    string ModeTabParameters { get; }
    /// <summary>Вкладка «Нахлёст».</summary>
    string ModeTabOverlap { get; }

    /// <summary>Путь режима: «{Заголовок режима} · {Марка}».</summary>
    string CatalogModePath(string modeTitle, string mark);
    /// <summary>Цель действия: марка и количество.</summary>
    string CatalogActionGoal(string mark, int count);
    /// <summary>
    /// Fixed alternative to CatalogActionGoal, which needs both a mark and a count.
    /// </summary>
    string CatalogActionGoalEmpty { get; }

    // ---- подсказки и empty state расписаний / спецификации ----
    string ScheduleHint { get; }
    /// <summary>
    /// The schedule empty state has four step properties and the display empty state has three.
    /// Both follow the same one-property-per-step pattern as the catalog.
    /// </summary>
    string ScheduleEmptyTitle { get; }
    string ScheduleEmptyStep1 { get; }
    string ScheduleEmptyStep2 { get; }
    string ScheduleEmptyStep3 { get; }
    string ScheduleEmptyStep4 { get; }

    // ---- подсказка и empty state вида модели ----
    string DisplayHint { get; }
    string DisplayEmptyTitle { get; }
    string DisplayEmptyStep1 { get; }
    string DisplayEmptyStep2 { get; }
    string DisplayEmptyStep3 { get; }

    // ---- окно справки ----
    string HelpTitle { get; }
    /// <summary>
    /// After HelpTitle, each Title/Body pair matches a HelpTopicId value by name and in the same
    /// order, eight pairs in all from Intro to InModel. A new topic there needs a new pair here.
    /// </summary>
    string HelpIntroTitle { get; }
    string HelpIntroBody { get; }
    string HelpCreateTitle { get; }
    string HelpCreateBody { get; }
    string HelpCatalogTitle { get; }
    string HelpCatalogBody { get; }
    string HelpParametersTitle { get; }
    string HelpParametersBody { get; }
    string HelpLengthColorTitle { get; }
    string HelpLengthColorBody { get; }
    string HelpSchedulesTitle { get; }
    string HelpSchedulesBody { get; }
    string HelpDisplayTitle { get; }
    string HelpDisplayBody { get; }
    string HelpInModelTitle { get; }
    string HelpInModelBody { get; }

    // ---- подсказки элементов формы редактирования типа ----
    string TypeEditTitle { get; }
    /// <summary>
    /// Two overloads: one takes only the count, the other also takes a TypeEditNotificationKind.
    /// ConfirmTypeEditAffectsElements further down is paired the same way.
    /// </summary>
    string TypeEditScopeHint(int count);
    string TypeEditScopeHint(TypeEditNotificationKind kind, int count);
    /// <summary>
    /// Tooltips for the two edit buttons, then one tooltip per field of the type edit form, from
    /// mark through paint RGB.
    /// </summary>
    string ButtonEditTooltip { get; }
    string ButtonEditPlateTooltip { get; }
    string MarkFieldTooltip { get; }
    string DescriptionFieldTooltip { get; }
    string ScheduleGroupFieldTooltip { get; }
    string LengthFieldTooltip { get; }
    string WidthFieldTooltip { get; }
    string ThicknessFieldTooltip { get; }
    string UnfoldedWidthFieldTooltip { get; }
    string ImageFieldTooltip { get; }
    string CheckColorFieldTooltip { get; }
    string RalFieldTooltip { get; }
    string PaintRgbFieldTooltip { get; }
    string LengthModeHint { get; }
    string PropertiesHubBridgeHint { get; }
    string ButtonHelpMoreInfo { get; }
    string ConfirmSharedLengthOrColorEditHelpHint { get; }

    // ---- context menu в каталоге ----
    string ButtonPlace { get; }
    /// <summary>Разместить ещё один экземпляр выбранного типа.</summary>
    string ContextMenuPlaceAnother { get; }
    /// <summary>
    /// Context menu entries for editing parameters and overlap are separate texts, matching the
    /// ModeTabParameters and ModeTabOverlap tabs above.
    /// </summary>
    string ContextMenuEditParameters { get; }
    string ContextMenuEditOverlap { get; }
    string ContextMenuDelete { get; }
    /// <summary>Подпись «Фильтр:» в каталоге.</summary>
    string CatalogFilterLabel { get; }

    // ---- кнопки ----
    string ButtonSave { get; }
    string ButtonEdit { get; }
    string ButtonEditPlate { get; }
    string ButtonDelete { get; }
    string ButtonClose { get; }
    string ButtonHowToUse { get; }
    string ButtonOpen { get; }
    string ButtonCreate { get; }
    string ButtonCreateAllMissing { get; }
    string ButtonExportExcel { get; }
    string ButtonExportAllExcel { get; }
    string ButtonApply { get; }
    string ButtonSelectAll { get; }
    string ButtonClearSelection { get; }

    // ---- кнопки диалоговых попапов (Да/Нет/Ок/Отмена) ----
    string DialogButtonOk { get; }
    /// <summary>
    /// Popup button captions are kept apart from the Button* captions used elsewhere in the hub.
    /// </summary>
    string DialogButtonCancel { get; }
    string DialogButtonYes { get; }
    string DialogButtonNo { get; }

    // ---- заголовки колонок ----
    string ColumnGroup { get; }
    string ColumnTypes { get; }
    string ColumnPlates { get; }
    string ColumnSchedule { get; }
    string ColumnViewName { get; }
    string ColumnKind { get; }
    string ColumnName { get; }
    string ColumnMode { get; }
    string ColumnMark { get; }
    string ColumnDescription { get; }
    string ColumnLengthMode { get; }
    /// <summary>
    /// ColumnSizeMillimeters names millimetres outright, while ColumnSize takes the display unit's
    /// symbol. The same fixed-plus-parameterized pairing repeats for overlap, placement overlap,
    /// side offset, placement side offset, length, width and thickness labels.
    /// </summary>
    string ColumnSizeMillimeters { get; }
    /// <summary>Заголовок колонки габарита в текущей единице отображения.</summary>
    string ColumnSize(string unitSymbol);
    string ColumnCheck { get; }
    string ColumnConstruction { get; }
    string ColumnRal { get; }
    string ColumnInstances { get; }

    // ---- группы и лейблы полей ----
    string GroupGeneral { get; }
    string GroupDimensionsAndColor { get; }
    string GroupOverlap { get; }
    string GroupSideOffset { get; }
    string LabelOverlapMillimeters { get; }
    /// <summary>Лейбл поля «Нахлёст» в текущей единице отображения.</summary>
    string LabelOverlap(string unitSymbol);
    string LabelPlacementOverlapMillimeters { get; }
    /// <summary>Лейбл нахлёста размещения в текущей единице отображения.</summary>
    string LabelPlacementOverlap(string unitSymbol);
    string LabelSideOffsetMillimeters { get; }
    /// <summary>Лейбл поля «Смещение» в текущей единице отображения.</summary>
    string LabelSideOffset(string unitSymbol);
    string LabelPlacementSideOffsetMillimeters { get; }
    /// <summary>Лейбл смещения размещения в текущей единице отображения.</summary>
    string LabelPlacementSideOffset(string unitSymbol);
    /// <summary>Подпись Нахлёста, когда значения различаются.</summary>
    string LabelMixedOverlap { get; }
    /// <summary>Подпись Смещения, когда значения различаются.</summary>
    string LabelMixedSideOffset { get; }
    string LabelDisplayMode { get; }
    string LabelDisplayTypeFilter { get; }
    string LabelDisplayNameFilter { get; }
    // ---- элементы фильтра видов в окне отображения ----
    string DisplayFilterAll { get; }
    string DisplayFilterThreeD { get; }
    string DisplayFilterPlans { get; }
    string DisplayFilterSections { get; }
    string DisplayFilterElevations { get; }
    string DisplayFilterSheets { get; }
    string LabelImage { get; }
    string LabelTypePicker { get; }
    string LabelScheduleGroup { get; }
    string LabelLengthMillimeters { get; }
    /// <summary>Лейбл поля «Длина» в текущей единице отображения.</summary>
    string LabelLength(string unitSymbol);
    string LabelWidthMillimeters { get; }
    /// <summary>Лейбл поля «Ширина» в текущей единице отображения.</summary>
    string LabelWidth(string unitSymbol);
    string LabelThicknessMillimeters { get; }
    /// <summary>Лейбл поля «Толщина» в текущей единице отображения.</summary>
    string LabelThickness(string unitSymbol);
    string LabelUnfoldedWidth { get; }
    string LabelRal { get; }
    string LabelPaintRgb { get; }
    string LabelDimensions { get; }
    /// <summary>
    /// Captions of the two length modes, shared and unique.
    /// </summary>
    string LengthModeSharedLabel { get; }
    string LengthModeUniqueLabel { get; }
    /// <summary>
    /// Confirmation texts for switching between the modes, in the direction their names give.
    /// ConfirmUniqueToSharedLength covers the other direction.
    /// </summary>
    string ConfirmEnableUniqueLengthOrColor { get; }

    /// <summary>
    /// The message takes a mark and a count. The next three properties are fixed texts sharing its
    /// ConfirmSharedLengthOrColorEdit prefix, as does the help hint in the type edit group.
    /// </summary>
    string ConfirmSharedLengthOrColorEditMessage(string mark, int count);
    string ConfirmSharedLengthOrColorEditChangeType { get; }
    string ConfirmSharedLengthOrColorEditEnableUnique { get; }
    string ConfirmSharedLengthOrColorEditDontAskAgain { get; }
    string ConfirmUniqueToSharedLength { get; }
    string ButtonBrowseImage { get; }
    string ButtonClearImage { get; }
    string ButtonShowAllParameters { get; }
    string ButtonHideParameters { get; }

    // ---- плейсхолдеры, диалоговые фильтры ----
    string ImageNonePlaceholder { get; }
    /// <summary>Фильтр для диалога выбора изображения.</summary>
    string ImageFileFilter { get; }
    /// <summary>Фильтр для диалога выбора/экспорта Excel-файла.</summary>
    string ExcelFileFilter { get; }
    /// <summary>Имя файла по умолчанию для экспорта всех расписаний.</summary>
    string ExportAllSchedulesDefaultFileName { get; }

    // ---- подписи значений enum SegmentViewDisplayMode ----
    string DisplayModeCheck { get; }
    string DisplayModeConstruction { get; }
    string DisplayModeDrafting { get; }
    string DisplayModeHidden { get; }
    string DisplayModeMixed { get; }
    string DisplayModeNone { get; }

    // ---- подписи статуса расписаний / вида ----
    string ScheduleStatusCreated { get; }
    string ScheduleStatusNotCreated { get; }
    string KindSheet { get; }
    string KindView { get; }

    // ---- диалоги ----
    string DialogCatalog { get; }
    string DialogTypeEdit { get; }
    string DialogPlateEdit { get; }
    string DialogDisplay { get; }

    // ---- информационные сообщения ----
    string InfoSelectTypeToEdit { get; }
    string InfoSelectPlateToEdit { get; }
    string InfoSelectTypeToDelete { get; }
    string InfoSelectDisplayModeAndTarget { get; }
    string WarningTypeNotFoundInCatalog { get; }

    // ---- подтверждения ----
    string ConfirmDeleteTypeWithInstances(string mark, int count);
    string ConfirmDeleteTypeFromCatalog(string mark);
    string ConfirmDeleteMultipleTypesFromCatalog(int typeCount, int totalInstanceCount);
    string ConfirmTypeEditAffectsElements(string mark, int count);
    string ConfirmTypeEditAffectsElements(string mark, TypeEditNotificationKind kind, int count);
    string ConfirmSharedLengthAdjustment(string mark);

    // ---- валидация ввода ----
    string ValidationPlacement { get; }
    string ValidationOverlap { get; }
    string ValidationSideOffset { get; }
    string ValidationTypeEdit { get; }
    string ValidationImageFileNotFound { get; }
    string ValidationImageInvalidFormat { get; }

    // ---- тосты восстановления параметров ----
    string ToastParameterRevertEmptyMark { get; }
    string ToastParameterRevertInvalidLength { get; }
    string ToastParameterRevertInvalidWidth { get; }
    string ToastParameterRevertInvalidThickness { get; }
    string ToastParameterRevertDuplicateMark { get; }
    /// <summary>Тост: одно значение восстановлено.</summary>
    string ToastParameterRevertValueRestored { get; }
    /// <summary>Тост: несколько значений восстановлено.</summary>
    string ToastParameterRevertValuesRestored { get; }
    string ToastParameterRevertCouldNotApply(int count);
    /// <summary>Тост «Удалено N пластин».</summary>
    string ToastPlateDeleted(int count);

    // ---- статусы ----
    string MarkAlreadyUsed(string mark);
    string StatusSegmentCreated(string mark);
    /// <summary>
    /// Variant of StatusSegmentCreated that also embeds a snap label. GetSnapKindLabel can supply
    /// that label for a SnapAnchorKind.
    /// </summary>
    string StatusSegmentCreatedWithSnap(string mark, string snapLabel);
    string StatusSegmentShortcutsActive { get; }
    string StatusPlacementCancelled { get; }
    string StatusPlacementError { get; }
    string StatusTypeNotSelected { get; }
    string StatusEditingType(string mark);
    string StatusEditingPlate(string mark);
    string StatusPlateOverlapSaved(string mark);
    string StatusPickCancelled { get; }
    string StatusPickError { get; }
    string StatusTypeNotFoundInCatalog { get; }
    string StatusTypeSaved(string mark);
    string StatusTypeDeleted(string mark);
    string StatusSelectScheduleGroup { get; }
    string StatusSchedulesCreated(int count);
    string StatusAllSchedulesExist { get; }
    string StatusScheduleNotCreated(string group);
    string StatusScheduleOpened(string name);
    string StatusScheduleExported(string fileName);
    /// <summary>
    /// Takes both a count and a file name, unlike StatusScheduleExported, which takes only the file
    /// name.
    /// </summary>
    string StatusAllSchedulesExported(int count, string fileName);
    string StatusNoSchedulesToExport { get; }
    string StatusNoViewsSelected { get; }
    string StatusNoViewsToApply { get; }
    string StatusDisplayModeApplied(string mode, int count);
    string StatusDisplayApplyError { get; }

    // ---- обобщённые префиксы ошибок ----
    string FailedCreateSegment(string message);
    string FailedEditSegmentType(string message);
    string FailedEditPlateOverlap(string message);
    string FailedCreateSchedules(string message);
    string FailedBuildSchedule(string message);
    string FailedExportSchedule(string message);
    string FailedApplyDisplayMode(string message);
    string FailedOpenHub(string message);

    // ---- выбор грани и ребра ----
    string PickPlanarFace { get; }
    string PickReferenceEdge { get; }
    string SelectedFaceNotPlanar { get; }
    string SelectedObjectNotAnEdge { get; }

    // ---- разделы каталога и подсказки счётчика ----
    string CatalogSectionExcluded { get; }
    /// <summary>
    /// One section header is fixed for excluded types and the other takes the schedule group name.
    /// The three instance-count tooltips are split the same way: excluded, schedule group and
    /// included.
    /// </summary>
    string CatalogSectionSchedule(string groupName);
    string InstanceCountTooltipExcluded { get; }
    string InstanceCountTooltipScheduleGroup { get; }
    string InstanceCountTooltipIncluded { get; }

    string NewTypePlaceholder { get; }
    string SelectTypeToDelete { get; }
    string DeleteNotAvailable { get; }

    /// <summary>
    /// Takes the enum value directly, as an alternative to choosing among the DisplayMode*
    /// properties.
    /// </summary>
    string GetDisplayModeLabel(SegmentViewDisplayMode mode);

    // ---- привязки (snap) ----
    /// <summary>Подпись вида привязки.</summary>
    string GetSnapKindLabel(SnapAnchorKind kind);

    // ---- подпись фильтра в окне отображения ----
    /// <summary>«Видов: N из M» — счётчик над отфильтрованным списком видов.</summary>
    string DisplayTargetsFilteredCount(int visible, int total);
}
