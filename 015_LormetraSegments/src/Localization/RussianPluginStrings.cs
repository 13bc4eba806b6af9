/*
 * Supplies every Russian user-facing text the plugin requests through IPluginStrings: hub section
 * titles, empty-state steps, help pages, tooltips, button and column labels, confirmations,
 * toasts, status lines and error prefixes. Most members are constant expression-bodied properties.
 * The rest insert their arguments into fixed templates, or forward to another member so that
 * related labels share one wording; the millimetre variants, for example, call the
 * unit-parameterised builders with "мм". Enum values are turned into labels by switch expressions
 * that fall back to the enum name. The class holds no fields, so each result depends only on its
 * arguments.
 */
using System;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Localization;

/// <summary>
/// Русские строки хаба, окон Revit и сообщений плагина.
/// </summary>
public sealed class RussianPluginStrings : IPluginStrings
{
    /// <summary>
    /// Section titles for the hub sidebar. SectionCatalog is also the first part of
    /// CatalogModePath, so changing it also changes that breadcrumb.
    /// </summary>
    public string SectionCatalog => "Создание и каталог";
    public string SectionSchedule => "Спецификации";
    public string SectionDisplay => "Отображение";
    // Сообщения
    public string CatalogPlacementHint => "Укажите грань, затем ребро привязки.";
    public string CatalogLockedFieldsHint => "Параметры этого типа заблокированы. Чтобы изменить — вкладка «Правка типа».";
    public string CatalogEmptyTitle => "Как создать первый сегмент";
    public string CatalogEmptyStep1 => "1. Заполните параметры типа (или оставьте значения по умолчанию).";
    public string CatalogEmptyStep2 => "2. Нажмите «Разместить».";
    public string CatalogEmptyStep3 => "3. Укажите плоскую грань в модели.";
    /// <summary>
    /// The shortcut and 5 mm step wording here also appears in HelpCreateBody and
    /// PickReferenceEdge. These are separate literals, so editing one does not update the others.
    /// </summary>
    public string CatalogEmptyStep4 => "4. Укажите ребро привязки (R — поворот, Space — зеркало; магнит вблизи стыков, иначе шаг 5 мм).";
    public string CatalogEmptyStep5 => "5. После размещения сегмент появится в каталоге.";
    /// <summary>
    /// The quoted mode names must match LengthModeSharedLabel and LengthModeUniqueLabel by hand,
    /// because they are typed into the literal rather than built from those members.
    /// </summary>
    public string CatalogEmptyLengthModeNote => "При правке типа: «Общие у типа» — длина, цвет и изображение общие; «Свои у сегмента» — у выбранных сегментов / варианта. Остальные параметры всегда общие для типа.";
    public string CatalogTypeEditHint => "Правка параметров. Общие поля — у всего типа; в режиме «Свои у сегмента» длина, цвет и изображение — у выделенных сегментов / варианта.";
    public string CatalogPlateEditHint => "Правка нахлёста/зазора и бокового отступа. Якорь привязки не меняется: положительное и отрицательное — в разные стороны от якоря.";
    public string PlacementModeTitle => "Размещение";
    public string PlateEditTitle => "Нахлёст и боковой отступ";
    public string ModeTabParameters => "Правка типа";
    public string ModeTabOverlap => "Нахлёст и боковой отступ";
    /// <summary>
    /// The mark part is dropped when mark is null, empty or whitespace. For example, modeTitle
    /// "Правка типа" with mark "" gives "Создание и каталог · Правка типа", and with mark "A1" it
    /// gives "Создание и каталог · Правка типа · A1".
    /// </summary>
    public string CatalogModePath(string modeTitle, string mark) =>
        string.IsNullOrWhiteSpace(mark)
            ? $"{SectionCatalog} · {modeTitle}"
            : $"{SectionCatalog} · {modeTitle} · {mark}";
    /// <summary>
    /// Picks the noun form with FormatSegmentWord, so the word agrees with the number.
    /// </summary>
    public string CatalogActionGoal(string mark, int count)
    {
        // Example: mark "A1", count 3 gives "Выбрано: марка A1 · 3 сегмента". With count 11 the
        // word becomes "сегментов", and with count 21 it becomes "сегмент".
        return $"Выбрано: марка {mark} · {count} {FormatSegmentWord(count)}";
    }

    /// <summary>
    /// Counterpart of CatalogActionGoal for the case where no catalog row is chosen, so it takes no
    /// arguments.
    /// </summary>
    public string CatalogActionGoalEmpty => "Выберите строку в каталоге.";
    /// <summary>
    /// Schedule tab hint. The quoted field name «Группа спецификации» matches LabelScheduleGroup
    /// only by hand.
    /// </summary>
    public string ScheduleHint => "Спецификации создаются по значению поля «Группа спецификации» на сегментах. Выберите группу, чтобы открыть, создать или экспортировать соответствующую спецификацию в Excel. Если переименовать спецификацию стандартными средствами Revit, плагин подхватит новое имя для всех типов этой группы.";
    public string ScheduleEmptyTitle => "Как получить первую спецификацию";
    public string ScheduleEmptyStep1 => "1. Создайте и разместите сегменты во вкладке «Создание и каталог».";
    public string ScheduleEmptyStep2 => "2. Задайте поле «Группа спецификации» на сегментах (в Properties или при правке типа).";
    public string ScheduleEmptyStep3 => "3. Группы появятся в списке на этой вкладке.";
    public string ScheduleEmptyStep4 => "4. Выберите группу и нажмите «Открыть» или «Создать» (либо «Создать все отсутствующие»).";
    /// <summary>
    /// Display tab hint and empty-state steps. The four mode names listed in DisplayEmptyStep2
    /// repeat the DisplayMode* labels as literal text.
    /// </summary>
    public string DisplayHint => "Режим отображения сегментов применяется к выбранным видам. Для листа — ко всем видам на листе. Настройка запоминается на каждом виде.";
    public string DisplayEmptyTitle => "Как настроить отображение";
    public string DisplayEmptyStep1 => "1. Выберите один или несколько видов или листов в списке.";
    public string DisplayEmptyStep2 => "2. Выберите режим (Проверка, Строительный, Чертёжный или Скрытые).";
    public string DisplayEmptyStep3 => "3. Нажмите «Применить».";

    // Справка (хаб)
    public string HelpTitle => "Как пользоваться";
    /// <summary>
    /// Each help page is a Title/Body pair. The bodies separate steps and paragraphs with \n, so
    /// whatever displays them has to show multiple lines to keep that layout.
    /// </summary>
    public string HelpIntroTitle => "Открытие плагина";
    public string HelpIntroBody => "На ленте Revit откройте вкладку Lormetra и нажмите Segments. Откроется окно хаба с разделами «Создание и каталог», «Спецификации», «Отображение» и «Как пользоваться». Размер, положение и последний раздел запоминаются.";
    public string HelpCreateTitle => "Создание сегмента";
    /// <summary>
    /// Five numbered steps separated by \n. They repeat CatalogEmptyStep1–5 with extra detail, but
    /// the text is kept separately.
    /// </summary>
    public string HelpCreateBody => "1. Заполните параметры типа (или оставьте значения по умолчанию) либо выберите существующий тип в каталоге. В форме размещения всегда видны тип и длина; остальные поля (в том числе марка типа) скрыты — нажмите «Показать все параметры» или откройте список типов, чтобы их развернуть.\n2. Нажмите «Разместить».\n3. Укажите плоскую грань в модели.\n4. Укажите ребро привязки. Во время выбора: R — поворот, Space — зеркало. Магнит притягивает только вблизи концов сегментов и углов грани; иначе точка идёт вдоль ребра с шагом 5 мм.\n5. После размещения сегмент появляется в каталоге.";
    public string HelpCatalogTitle => "Каталог";
    /// <summary>
    /// Long help body for the catalog page. It names the context-menu actions by their shown texts,
    /// which here match ButtonPlace, ModeTabParameters, ModeTabOverlap and ContextMenuDelete.
    /// </summary>
    public string HelpCatalogBody => "В каталоге показаны марки (типы) сегментов: размеры, цвета проверки и строительного режима, цвет по RAL, число экземпляров. Строки группируются по полю «Группа спецификации»; сегменты вне спецификации — отдельно. В режиме «Свои у сегмента» у марки есть родительская строка и вложенные варианты длины/цвета. Колонка «Длина и цвет» показывает режим длины и цвета марки. Клик по строке подставляет тип в форму размещения и выделяет соответствующие сегменты в модели; выделение сегмента в модели подсвечивает строку каталога. Если снять выделение в модели, строка в каталоге остаётся — в строке фильтра каталога показана выбранная строка (марка и число сегментов). Правый клик по строке: «Разместить», «Правка типа», «Нахлёст и боковой отступ» или «Удалить». Shift или Ctrl + клик позволяют выделить сразу несколько строк — «Удалить» тогда удаляет все выбранные типы за один раз; остальные действия работают только с одной строкой. Поле фильтра над таблицей сужает список по марке и описанию.";
    public string HelpParametersTitle => "Параметры, нахлёст и боковой отступ";
    /// <summary>
    /// Paragraphs are separated by \n, and each tab name is quoted literally in the body.
    /// </summary>
    public string HelpParametersBody => "Вверху секции вкладки режимов: «Размещение», «Правка типа», «Нахлёст и боковой отступ».\n«Правка типа» — параметры типа (марка, описание, размеры, изображение, RAL и др.); «Сохранить» применяет изменения. В режиме «Свои у сегмента» длина, цвет и изображение применяются к выбранным сегментам или вложенному варианту (группе с общей длиной и цветом); на родительской строке длина, цвет и изображение — только для новых сегментов (см. «Длина и цвет»).\nПри смене выделения в модели (или строки каталога) форма правки типа переключается на тип нового сегмента; несохранённые правки сбрасываются.\n«Нахлёст и боковой отступ» меняет нахлёст/зазор и боковой отступ только у выбранных сегментов: нахлёст — вдоль длины, боковой отступ — поперёк (по ширине); якорь привязки не смещается.\nВернуться к размещению — вкладка «Размещение». Правки относятся к выбранной строке (она показана в строке фильтра каталога — подсвеченная строка каталога и выделение в модели, если оно есть). Те же поля можно править в Properties Revit.\n«Удалить» убирает марку и все её сегменты из модели (с подтверждением).";
    public string HelpLengthColorTitle => "Длина и цвет";
    /// <summary>
    /// Help page for length and colour, with numbered steps embedded between \n-separated
    /// paragraphs. It is the page that ConfirmSharedLengthOrColorEditHelpHint points readers to.
    /// </summary>
    public string HelpLengthColorBody => "«Общие у типа» — длина, цвет по RAL и изображение общие для всех сегментов марки; правка меняет весь тип.\n«Свои у сегмента» — длина, RAL и изображение могут отличаться у групп сегментов с одинаковой длиной и цветом; остальные параметры по-прежнему общие для типа. В каталоге у такой марки есть родительская строка и вложенные варианты длины/цвета.\nКак изменить фактическую длину, цвет или изображение существующего сегмента в режиме «Свои у сегмента»:\n1. Выберите вложенный вариант в каталоге или пластину в модели.\n2. Откройте «Правка типа».\n3. Измените «Длина», RAL / RGB и/или изображение и нажмите «Сохранить».\nИзображение применяется ко всей группе с той же длиной и цветом, а не ко всей марке.\nРодительская строка марки задаёт длину, цвет и изображение только для новых размещений; существующие пластины и 3D от неё не меняются.\nАльтернатива: в Properties или ведомости Revit измените только поле Length (или RAL / Image) у пластины.\nRAL и RGB (строительный) задают цвет режима «Строительный»; «Цвет проверки» — автоцвет марки для режима «Проверка».\nПереключение режимов запрашивает подтверждение. При правке длины или цвета в Properties у марки «Общие у типа» с несколькими пластинами можно изменить весь тип или включить «Свои у сегмента» для текущего сегмента (в хабе «Сохранить» для «Общие у типа» всегда меняет весь тип). В диалоге можно отметить «больше не спрашивать» — для сохранённого проекта выбор запоминается между сеансами.\nЕсли у марки «Свои у сегмента» длины в хабе/Properties совпали, а в 3D разные — при открытии модели плагин может восстановить длины из геометрии; вручную — кнопка «Восстановить длины из модели» в каталоге.";
    public string HelpSchedulesTitle => "Спецификации";
    /// <summary>
    /// The schedule help names both export actions. Their button captions are ButtonExportExcel and
    /// ButtonExportAllExcel.
    /// </summary>
    public string HelpSchedulesBody => "Группы берутся из поля «Группа спецификации» на сегментах. Выберите группу: «Открыть» — существующую спецификацию, «Создать» — недостающую. «Создать все недостающие» создаёт спецификации для всех групп без спецификации. Если переименовать спецификацию в Project Browser или другими средствами Revit, плагин обновит «Группу спецификации» у всех типов этой группы и не предложит создать дубликат.\n«Экспорт в Excel» сохраняет спецификацию выбранной группы в файл .xlsx с оформлением, максимально близким к виду в Revit (шрифты, цвета, границы, объединённые ячейки, ширина столбцов) и с изображениями типов в ячейках — всегда как одна цельная таблица, даже если на листе спецификация разбита на несколько частей. «Экспортировать все в Excel» делает то же самое для всех созданных спецификаций — каждая группа на своём листе одной книги.";
    public string HelpDisplayTitle => "Отображение";
    /// <summary>
    /// Mode list written as "•" bullets on separate \n lines, followed by the filter names that
    /// match the DisplayFilter* labels.
    /// </summary>
    public string HelpDisplayBody => "Выберите виды (или листы — режим применится ко всем видам на листе) и нажмите «Применить». Режимы:\n• Проверка — полупрозрачный цвет из поля «Цвет проверки»;\n• Строительный — заливка по RAL/RGB, чёрные рёбра;\n• Чертёжный — белая заливка, чёрные рёбра;\n• Скрытые — пластины Lormetra скрыты на виде.\nФильтры: все / 3D / планы / разрезы / фасады / листы. Настройка запоминается на каждом виде.";
    public string HelpInModelTitle => "В модели и интерфейс";
    /// <summary>
    /// General help covering Properties editing, deletion and undo, Move and Copy, the R and Space
    /// shortcuts, the language switch and length restoration.
    /// </summary>
    public string HelpInModelBody => "Параметры сегментов можно править и в хабе, и в окне Properties / спецификациях Revit — это одни и те же поля; недопустимые значения откатываются с уведомлением. Удаление пластины — Del в модели, без подтверждения; отмена Ctrl+Z (появляется краткое уведомление). Пластины можно перемещать штатным Move Revit — якорь привязки смещается вместе с ними. Копирование пластины (Copy/Paste Revit) создаёт новый сегмент той же марки — он появляется в каталоге и ведомости. На выбранных сегментах R — поворот, Space — зеркало (стандартный Rotate Revit для пластин Lormetra блокируется); только пока активно окно Revit (включая хаб). Переключатель EN/RU внизу сайдбара меняет язык интерфейса хаба. Кнопка «Восстановить длины из модели» в каталоге перезаписывает длину в данных/Properties по 3D для режима «Свои у сегмента», если они разошлись.";

    // Правка типа
    public string TypeEditTitle => "Правка типа";
    /// <summary>
    /// One-argument overload that forwards with TypeEditNotificationKind.AllInstances, so it always
    /// yields the "all segments of this type" sentence. With count 0 or less, that sentence has no
    /// parenthesis.
    /// </summary>
    public string TypeEditScopeHint(int count) =>
        TypeEditScopeHint(TypeEditNotificationKind.AllInstances, count);

    /// <summary>
    /// The default arm covers TypeEditNotificationKind.AllInstances and any other value. For the two
    /// count-bearing texts, the number is shown only when count &gt; 0; otherwise the sentence has
    /// no parenthesis.
    /// </summary>
    public string TypeEditScopeHint(TypeEditNotificationKind kind, int count) =>
        kind switch
        {
            TypeEditNotificationKind.SingleInstance => "Длина и цвет применятся к выбранному сегменту.",
            TypeEditNotificationKind.LengthGroup => count > 0
                ? $"Длина и цвет применятся к выбранным сегментам (сейчас: {count})."
                : "Длина и цвет применятся к выбранным сегментам.",
            TypeEditNotificationKind.DefaultOnly => "Длина и цвет на родительской строке — только для новых сегментов. Чтобы изменить существующие, выберите вложенный вариант или сегмент в модели.",
            _ => count > 0
                ? $"Изменения применятся ко всем сегментам этого типа (сейчас: {count})."
                : "Изменения применятся ко всем сегментам этого типа.",
        };
    /// <summary>
    /// Same text as CatalogTypeEditHint, but kept as its own literal so the tooltip and the hint
    /// can change independently.
    /// </summary>
    public string ButtonEditTooltip => "Правка параметров. Общие поля — у всего типа; в режиме «Свои у сегмента» длина, цвет и изображение — у выделенных сегментов / варианта.";
    public string ButtonEditPlateTooltip => "Правка нахлёста/зазора только выбранного сегмента.";
    /// <summary>
    /// Each field tooltip names the Revit parameter that holds the same value in Properties. The
    /// Mark tooltip warns against confusing it with Revit's built-in Mark parameter.
    /// </summary>
    public string MarkFieldTooltip => "В Revit: Segment Type. Не путать со встроенным параметром Mark.";
    public string DescriptionFieldTooltip => "В Revit: Description";
    public string ScheduleGroupFieldTooltip => "В Revit: Schedule group";
    public string LengthFieldTooltip => "В Revit: Length";
    public string WidthFieldTooltip => "В Revit: Width";
    public string ThicknessFieldTooltip => "В Revit: Thickness";
    public string UnfoldedWidthFieldTooltip => "В Revit: Unfolded width";
    public string ImageFieldTooltip => "В Revit: Segment Image";
    /// <summary>
    /// Colour tooltips. The check colour is described as assigned automatically, while RAL and RGB
    /// feed the construction mode.
    /// </summary>
    public string CheckColorFieldTooltip => "Режим «Проверка» на видах. Назначается автоматически.";
    public string RalFieldTooltip => "В Revit: RAL color. Режим «Строительный» и спецификация.";
    public string PaintRgbFieldTooltip => "Заливка в режиме «Строительный» (в т.ч. код вне каталога RAL).";
    /// <summary>
    /// Keeps the three-way rule (shared type, selected segment or variant, parent row for new
    /// segments only) that TypeEditScopeHint spells out per case.
    /// </summary>
    public string LengthModeHint => "«Общие у типа» — длина, цвет и изображение общие для марки. «Свои у сегмента» — у выбранного сегмента или вложенного варианта; родительская строка — только для новых сегментов.";
    public string PropertiesHubBridgeHint => "Те же поля есть в Properties Revit — можно править и там.";
    public string ButtonHelpMoreInfo => "Подробнее в справке";
    /// <summary>
    /// Appended as the final paragraph of ConfirmSharedLengthOrColorEditMessage.
    /// </summary>
    public string ConfirmSharedLengthOrColorEditHelpHint =>
        "Подробнее: в хабе Lormetra → Как пользоваться → Длина и цвет.";

    /// <summary>
    /// ContextMenuPlaceAnother returns ButtonPlace, so the menu entry and the button always read
    /// the same.
    /// </summary>
    public string ButtonPlace => "Разместить";
    public string ContextMenuPlaceAnother => ButtonPlace;
    /// <summary>
    /// The edit menu entries and the ButtonEdit and ButtonEditPlate captions are taken from the two
    /// mode-tab titles, so a menu item, a button and its tab share one wording.
    /// </summary>
    public string ContextMenuEditParameters => ModeTabParameters;
    public string ContextMenuEditOverlap => ModeTabOverlap;
    /// <summary>
    /// ContextMenuDelete and ButtonDelete have equal text but are separate literals.
    /// </summary>
    public string ContextMenuDelete => "Удалить";
    public string CatalogFilterLabel => "Фильтр по марке и описанию";
    public string ButtonSave => "Сохранить";
    public string ButtonEdit => ModeTabParameters;
    public string ButtonEditPlate => ModeTabOverlap;
    public string ButtonDelete => "Удалить";
    public string ButtonClose => "Закрыть";
    public string ButtonHowToUse => "Как пользоваться";
    public string ButtonOpen => "Открыть";
    public string ButtonCreate => "Создать";
    public string ButtonCreateAllMissing => "Создать все отсутствующие";
    public string ButtonExportExcel => "Экспорт в Excel";
    public string ButtonExportAllExcel => "Экспортировать все в Excel";
    public string ButtonApply => "Применить";
    public string ButtonSelectAll => "Выбрать все";
    public string ButtonClearSelection => "Снять выбор";
    /// <summary>
    /// Generic dialog button captions in Russian.
    /// </summary>
    public string DialogButtonOk => "ОК";
    public string DialogButtonCancel => "Отмена";
    public string DialogButtonYes => "Да";
    public string DialogButtonNo => "Нет";

    // Шапки колонок/секций, фильтры
    public string ColumnGroup => "Группа";
    /// <summary>
    /// Column headers. ColumnPlates and ColumnInstances have the same text "Сегменты", but they are
    /// separate members.
    /// </summary>
    public string ColumnTypes => "Типов";
    public string ColumnPlates => "Сегменты";
    public string ColumnSchedule => "Спецификация";
    public string ColumnViewName => "Имя вида";
    public string ColumnKind => "Тип";
    public string ColumnName => "Имя";
    public string ColumnMode => "Режим";
    public string ColumnMark => "Марка типа";
    public string ColumnDescription => "Описание";
    public string ColumnLengthMode => "Длина и цвет";
    /// <summary>
    /// The millimetre variant calls the parameterised builder, so ColumnSize("мм") gives "Размер,
    /// мм". Any other unit symbol goes through ColumnSize directly.
    /// </summary>
    public string ColumnSizeMillimeters => ColumnSize("мм");
    public string ColumnSize(string unitSymbol) => $"Размер, {unitSymbol}";
    public string ColumnCheck => "Цвет проверки";
    public string ColumnConstruction => "Конструкция";
    public string ColumnRal => "Цвет по RAL";
    public string ColumnInstances => "Сегменты";
    /// <summary>
    /// Group captions for the type-edit form sections.
    /// </summary>
    public string GroupGeneral => "Общие";
    public string GroupDimensionsAndColor => "Размеры и цвет";
    public string GroupOverlap => "Нахлёст / зазор";
    public string GroupSideOffset => "Боковой отступ";
    /// <summary>
    /// Same pattern for each labelled dimension: the "...Millimeters" property calls its builder
    /// with "мм". For example, LabelOverlap("мм") gives "Нахлёст / зазор, мм".
    /// </summary>
    public string LabelOverlapMillimeters => LabelOverlap("мм");
    public string LabelOverlap(string unitSymbol) => $"Нахлёст / зазор, {unitSymbol}";
    public string LabelPlacementOverlapMillimeters => LabelPlacementOverlap("мм");
    public string LabelPlacementOverlap(string unitSymbol) => $"Нахлёст для размещения, {unitSymbol}";
    public string LabelSideOffsetMillimeters => LabelSideOffset("мм");
    public string LabelSideOffset(string unitSymbol) => $"Боковой отступ, {unitSymbol}";
    public string LabelPlacementSideOffsetMillimeters => LabelPlacementSideOffset("мм");
    public string LabelPlacementSideOffset(string unitSymbol) => $"Боковой отступ для размещения, {unitSymbol}";
    /// <summary>
    /// Both "mixed" captions have the same text, but each field keeps its own member so the two can
    /// diverge.
    /// </summary>
    public string LabelMixedOverlap => "(разные)";
    public string LabelMixedSideOffset => "(разные)";
    public string LabelDisplayMode => "Режим";
    public string LabelDisplayTypeFilter => "Тип";
    public string LabelDisplayNameFilter => "Имя";
    /// <summary>
    /// Filter captions that match the categories listed in HelpDisplayBody.
    /// </summary>
    public string DisplayFilterAll => "Все";
    public string DisplayFilterThreeD => "3D";
    public string DisplayFilterPlans => "Планы";
    public string DisplayFilterSections => "Разрезы";
    public string DisplayFilterElevations => "Фасады";
    public string DisplayFilterSheets => "Листы";
    public string LabelImage => "Изображение";
    public string LabelTypePicker => "Тип";
    public string LabelScheduleGroup => "Группа спецификации";
    /// <summary>
    /// Dimension labels built with the same unit pattern. For example, LabelWidth("мм") gives
    /// "Ширина, мм".
    /// </summary>
    public string LabelLengthMillimeters => LabelLength("мм");
    public string LabelLength(string unitSymbol) => $"Длина, {unitSymbol}";
    public string LabelWidthMillimeters => LabelWidth("мм");
    public string LabelWidth(string unitSymbol) => $"Ширина, {unitSymbol}";
    public string LabelThicknessMillimeters => LabelThickness("мм");
    public string LabelThickness(string unitSymbol) => $"Толщина, {unitSymbol}";
    public string LabelUnfoldedWidth => "Ширина развёртки";
    public string LabelRal => "Цвет по RAL";
    public string LabelPaintRgb => "RGB (строительный)";
    public string LabelDimensions => "Размеры";
    /// <summary>
    /// Mode names quoted inside many hints, help bodies and confirmations. Those quotations are
    /// literal copies, so renaming a label here does not update them.
    /// </summary>
    public string LengthModeSharedLabel => "Общие у типа";
    public string LengthModeUniqueLabel => "Свои у сегмента";
    /// <summary>
    /// Confirmation for switching a mark to per-segment length and colour.
    /// </summary>
    public string ConfirmEnableUniqueLengthOrColor => "После этого у сегментов этой марки могут быть разные длины и цвета по RAL. В каталоге появятся родительская строка марки и вложенные варианты длины/цвета. Продолжить?";

    /// <summary>
    /// Joins three parts separated by blank lines: the mark and instance count, the question, and
    /// the help pointer. For example, mark "A1" with count 4 produces "...у марки «A1» сейчас общие
    /// для всех сегментов (4)." followed by "Что сделать?" and then the hint.
    /// </summary>
    public string ConfirmSharedLengthOrColorEditMessage(string mark, int count) =>
        $"Длина и цвет по RAL у марки «{mark}» сейчас общие для всех сегментов ({count}).\n\n" +
        "Что сделать?\n\n" +
        ConfirmSharedLengthOrColorEditHelpHint;

    /// <summary>
    /// The two choices and the "don't ask again" option offered in that same dialog.
    /// </summary>
    public string ConfirmSharedLengthOrColorEditChangeType => "Изменить у всего типа";
    public string ConfirmSharedLengthOrColorEditEnableUnique => "Включить «Свои у сегмента» и применить к этому сегменту";
    public string ConfirmSharedLengthOrColorEditDontAskAgain => "Больше не спрашивать для этой марки в этом проекте";

    /// <summary>
    /// Confirmation for going back to shared mode. It states that the first created segment
    /// supplies the length and colour.
    /// </summary>
    public string ConfirmUniqueToSharedLength =>
        "У этого типа есть сегменты с разной длиной или цветом. При переходе на «Общие у типа» длина и цвет будут взяты с первого созданного сегмента, все сегменты будут подогнаны. Продолжить?";
    public string ButtonBrowseImage => "Обзор…";
    public string ButtonClearImage => "Очистить";
    /// <summary>
    /// Toggle captions for the parameter panel; the ▾ and ▴ arrows show which way it will fold.
    /// </summary>
    public string ButtonShowAllParameters => "Показать все параметры ▾";
    public string ButtonHideParameters => "Скрыть параметры ▴";
    public string ImageNonePlaceholder => "(нет)";
    /// <summary>
    /// Uses the file-dialog filter format "description|patterns", with patterns separated by
    /// semicolons. The extensions listed agree with ValidationImageInvalidFormat, plus jpeg.
    /// </summary>
    public string ImageFileFilter => "Файлы изображений (*.bmp;*.jpg;*.jpeg;*.png;*.tif)|*.bmp;*.jpg;*.jpeg;*.png;*.tif";
    /// <summary>
    /// Excel filter. Its "*.xlsx" pattern matches the .xlsx files described in HelpSchedulesBody.
    /// </summary>
    public string ExcelFileFilter => "Книга Excel (*.xlsx)|*.xlsx";
    /// <summary>
    /// Default name for the combined workbook. It has no extension; the filter above lists .xlsx.
    /// </summary>
    public string ExportAllSchedulesDefaultFileName => "Lormetra Segments — спецификации";

    // Режимы отображения
    public string DisplayModeCheck => "Проверка";
    public string DisplayModeConstruction => "Строительный";
    public string DisplayModeDrafting => "Чертёжный";
    public string DisplayModeHidden => "Скрытые";
    public string DisplayModeMixed => "Разные";
    public string DisplayModeNone => "—";
    /// <summary>
    /// Status cell texts for the schedule list and kind texts for the display target list.
    /// </summary>
    public string ScheduleStatusCreated => "Создана";
    public string ScheduleStatusNotCreated => "Не создана";
    public string KindSheet => "Лист";
    public string KindView => "Вид";

    // Диалоги плагина
    public string DialogCatalog => "Каталог";
    public string DialogTypeEdit => "Правка типа";
    public string DialogPlateEdit => "Нахлёст и боковой отступ";
    public string DialogDisplay => "Отображение";
    /// <summary>
    /// Prompts that say what must be selected before an action can run.
    /// </summary>
    public string InfoSelectTypeToEdit => "Выберите тип в каталоге или выделите один или несколько сегментов в модели.";
    public string InfoSelectPlateToEdit => "Выделите сегмент в модели или выберите строку каталога с сегментами.";
    public string InfoSelectTypeToDelete => "Выберите тип для удаления.";
    public string InfoSelectDisplayModeAndTarget => "Выберите режим и хотя бы один вид или лист.";
    public string WarningTypeNotFoundInCatalog => "Тип не найден в каталоге модели.";
    /// <summary>
    /// Uses the neutral form "сегмент(ов)" instead of FormatSegmentWord, so the noun does not agree
    /// with count.
    /// </summary>
    public string ConfirmDeleteTypeWithInstances(string mark, int count) =>
        $"Удалить тип '{mark}' и все {count} сегмент(ов) из модели?";
    public string ConfirmDeleteTypeFromCatalog(string mark) =>
        $"Удалить тип '{mark}' из каталога?";
    /// <summary>
    /// With totalInstanceCount above 0, the text says placed segments are removed from the model.
    /// With 0 or less, it mentions only the catalog. For example, (3, 0) gives "Удалить 3 типов
    /// сегментов из каталога?".
    /// </summary>
    public string ConfirmDeleteMultipleTypesFromCatalog(int typeCount, int totalInstanceCount) =>
        totalInstanceCount > 0
            ? $"Удалить {typeCount} типов сегментов и все {totalInstanceCount} размещённых сегмент(ов) из модели?"
            : $"Удалить {typeCount} типов сегментов из каталога?";
    /// <summary>
    /// Forwards with AllInstances, which produces the "all segments of this type (count)" question.
    /// </summary>
    public string ConfirmTypeEditAffectsElements(string mark, int count) =>
        ConfirmTypeEditAffectsElements(mark, TypeEditNotificationKind.AllInstances, count);

    /// <summary>
    /// Same kinds as TypeEditScopeHint, but always shows count for LengthGroup and the default arm,
    /// including when it is 0. DefaultOnly and SingleInstance ignore count.
    /// </summary>
    public string ConfirmTypeEditAffectsElements(string mark, TypeEditNotificationKind kind, int count) =>
        kind switch
        {
            TypeEditNotificationKind.SingleInstance => $"Сохранить изменения типа '{mark}'? Будет обновлён выбранный сегмент.",
            TypeEditNotificationKind.LengthGroup => $"Сохранить изменения типа '{mark}'? Будут обновлены выбранные сегменты ({count}).",
            TypeEditNotificationKind.DefaultOnly => $"Сохранить изменения типа '{mark}'? Длина и цвет применятся только к новым сегментам; существующие пластины не изменятся. Чтобы изменить существующие, выберите вложенный вариант или сегмент в модели.",
            _ => $"Сохранить изменения типа '{mark}'? Будут обновлены все сегменты этого типа ({count}).",
        };
    /// <summary>
    /// Asks whether to fit one segment to the type's shared length. The two sentences are separated
    /// by a blank line.
    /// </summary>
    public string ConfirmSharedLengthAdjustment(string mark) =>
        "Подстроить длину сегмента под тип '" + mark + "'?\n\n" +
        "Длина будет установлена в единую длину этого типа.";
    /// <summary>
    /// Validation messages. The range texts say values must be positive or lie strictly between
    /// minus and plus the segment length or width.
    /// </summary>
    public string ValidationPlacement => "Выберите существующий тип или введите тип сегмента и положительные длину/ширину/толщину для нового типа.";
    /// <summary>
    /// Stated range: overlap in (−length, length), where the sign picks overlap or gap. For
    /// example, with a length of 1000, −1000 and 1000 are both outside the range.
    /// </summary>
    public string ValidationOverlap => "Значение должно быть больше −длины и меньше длины сегмента. Положительное — нахлёст, отрицательное — зазор.";
    public string ValidationSideOffset => "Значение должно быть больше −ширины и меньше ширины сегмента. Положительное и отрицательное — в разные стороны от якоря.";
    public string ValidationTypeEdit => "Введите тип сегмента и положительные длину/ширину/толщину.";
    public string ValidationImageFileNotFound => "Файл изображения не найден.";
    public string ValidationImageInvalidFormat => "Неподдерживаемый формат. Используйте bmp, jpg, png или tif.";
    /// <summary>
    /// Toast texts shown when a Properties edit is rolled back, one per reason, followed by the
    /// singular or plural "restored" line.
    /// </summary>
    public string ToastParameterRevertEmptyMark => "Тип сегмента не может быть пустым.";
    public string ToastParameterRevertInvalidLength => "Длина должна быть больше 0.";
    public string ToastParameterRevertInvalidWidth => "Ширина должна быть больше 0.";
    public string ToastParameterRevertInvalidThickness => "Толщина должна быть больше 0.";
    public string ToastParameterRevertDuplicateMark => "Тип сегмента с таким именем уже существует.";
    public string ToastParameterRevertValueRestored => "Значение восстановлено.";
    public string ToastParameterRevertValuesRestored => "Значения восстановлены.";
    /// <summary>
    /// Header that comes before a list of failures. Its colon suggests the items follow on later
    /// lines.
    /// </summary>
    public string ToastParameterRevertCouldNotApply(int count) => $"Не удалось применить изменения ({count}):";
    /// <summary>
    /// Any count of 1 or less, including 0 and negatives, gives the singular sentence. For example,
    /// 5 gives "Удалено сегментов: 5 · Ctrl+Z отменит".
    /// </summary>
    public string ToastPlateDeleted(int count) => count <= 1 ? "Сегмент удалён · Ctrl+Z отменит" : $"Удалено сегментов: {count} · Ctrl+Z отменит";
    /// <summary>
    /// Calls Trim on mark, so mark must not be null, and surrounding spaces are dropped. For
    /// example, "  A1 " is shown as 'A1'.
    /// </summary>
    public string MarkAlreadyUsed(string mark) => "Тип сегмента '" + mark.Trim() + "' уже используется другим типом в каталоге.";

    /// <summary>
    /// Plain creation status. The variant below inserts snapLabel in parentheses exactly as given.
    /// </summary>
    public string StatusSegmentCreated(string mark) =>
        "Сегмент типа '" + mark + "' создан. Можно стыковать следующие — магнит притянет к концу.";

    public string StatusSegmentCreatedWithSnap(string mark, string snapLabel) =>
        $"Сегмент типа '{mark}' создан (магнит: {snapLabel}). Можно стыковать следующие — магнит притянет к концу.";

    /// <summary>
    /// Status shown while Lormetra segments are selected. It repeats the R and Space shortcut
    /// wording.
    /// </summary>
    public string StatusSegmentShortcutsActive =>
        "Выделены сегменты Lormetra: R — поворот, Space — зеркало (штатный Rotate Revit недоступен).";
    /// <summary>
    /// Short status lines; the editing and saving ones quote the mark in single quotes.
    /// </summary>
    public string StatusPlacementCancelled => "Размещение отменено.";
    public string StatusPlacementError => "Ошибка размещения.";
    public string StatusTypeNotSelected => "Тип не выбран.";
    public string StatusEditingType(string mark) => "Редактирование типа '" + mark + "'.";
    public string StatusEditingPlate(string mark) => "Правка сегмента '" + mark + "'.";
    public string StatusPlateOverlapSaved(string mark) => "Нахлёст и боковой отступ сегмента '" + mark + "' сохранены.";
    public string StatusPickCancelled => "Выбор в модели отменён.";
    public string StatusPickError => "Ошибка выбора.";
    public string StatusTypeNotFoundInCatalog => "Тип сегмента не найден в каталоге этой модели.";
    public string StatusTypeSaved(string mark) => "Тип '" + mark + "' сохранён.";
    public string StatusTypeDeleted(string mark) => "Тип '" + mark + "' удалён.";
    public string StatusSelectScheduleGroup => "Выберите группу спецификации.";
    /// <summary>
    /// Schedule statuses. The counts appear next to an undeclined noun, so no plural form is
    /// chosen.
    /// </summary>
    public string StatusSchedulesCreated(int count) => $"Создано спецификаций: {count}.";
    public string StatusAllSchedulesExist => "Все спецификации уже созданы.";
    public string StatusScheduleNotCreated(string group) => $"Спецификация для группы '{group}' не создана.";
    public string StatusScheduleOpened(string name) => "Спецификация '" + name + "' открыта.";
    public string StatusScheduleExported(string fileName) => "Спецификация экспортирована в файл '" + fileName + "'.";
    public string StatusAllSchedulesExported(int count, string fileName) => $"{count} спецификаций экспортировано в файл '{fileName}'.";
    public string StatusNoSchedulesToExport => "Нет созданных спецификаций для экспорта.";
    public string StatusNoViewsSelected => "Не выбраны виды или листы.";
    public string StatusNoViewsToApply => "Нет видов для применения режима.";
    /// <summary>
    /// Uses the neutral form "виду(ам)" instead of choosing a plural, whatever count is.
    /// </summary>
    public string StatusDisplayModeApplied(string mode, int count) => $"Режим «{mode}» применён к {count} виду(ам).";
    public string StatusDisplayApplyError => "Ошибка применения режима.";
    /// <summary>
    /// Each Failed* text puts a fixed prefix, then a newline, then the caller's message unchanged.
    /// </summary>
    public string FailedCreateSegment(string message) => "Не удалось создать сегмент:\n" + message;
    public string FailedEditSegmentType(string message) => "Не удалось изменить тип сегмента:\n" + message;
    public string FailedEditPlateOverlap(string message) => "Не удалось изменить нахлёст и боковой отступ сегмента:\n" + message;
    public string FailedCreateSchedules(string message) => "Не удалось создать спецификации:\n" + message;
    public string FailedBuildSchedule(string message) => "Не удалось построить спецификацию:\n" + message;
    public string FailedExportSchedule(string message) => "Не удалось экспортировать спецификацию в Excel:\n" + message;
    public string FailedApplyDisplayMode(string message) => "Не удалось применить режим отображения:\n" + message;
    public string FailedOpenHub(string message) => "Не удалось открыть Lormetra.Segments:\n" + message;
    /// <summary>
    /// Prompts and errors shown while the user picks a face and then an edge in the model.
    /// </summary>
    public string PickPlanarFace => "Выберите плоскую грань";
    public string PickReferenceEdge => "Опорное ребро: клик — поставить · Space — зеркало · R — поворот · Esc — отмена";
    public string SelectedFaceNotPlanar => "Выбранная грань не плоская.";
    public string SelectedObjectNotAnEdge => "Выбранный объект не является ребром.";

    /// <summary>
    /// Catalog section headings. CatalogSectionSchedule adds groupName after a fixed prefix.
    /// </summary>
    public string CatalogSectionExcluded => "Не учитываются в спецификации";
    public string CatalogSectionSchedule(string groupName) => "Спецификация: " + groupName;
    /// <summary>
    /// Tooltips on instance counts. Each names in parentheses the Revit parameter that decides how
    /// the segment is counted.
    /// </summary>
    public string InstanceCountTooltipExcluded => "Не учитывается в спецификации (Include in schedule)";
    public string InstanceCountTooltipScheduleGroup => "Учитывается в этой группе спецификации (Schedule group)";
    public string InstanceCountTooltipIncluded => "Учитывается в спецификации (Include in schedule)";
    /// <summary>
    /// Placeholder entry for creating a new type in the type list.
    /// </summary>
    public string NewTypePlaceholder => "<Новый тип...>";
    /// <summary>
    /// Same text as InfoSelectTypeToDelete, kept as a separate member.
    /// </summary>
    public string SelectTypeToDelete => "Выберите тип для удаления.";
    public string DeleteNotAvailable => "Удаление недоступно.";

    /// <summary>
    /// Maps the four known modes to their labels. Any other value falls back to ToString(), so a
    /// new enum member shows its identifier until it is added here.
    /// </summary>
    public string GetDisplayModeLabel(SegmentViewDisplayMode mode)
    {
        return mode switch
        {
            SegmentViewDisplayMode.Check => DisplayModeCheck,
            SegmentViewDisplayMode.Construction => DisplayModeConstruction,
            SegmentViewDisplayMode.Drafting => DisplayModeDrafting,
            SegmentViewDisplayMode.Hidden => DisplayModeHidden,
            _ => mode.ToString()
        };
    }

    /// <summary>
    /// Each pair of start/end anchor kinds maps to one shared label. Kinds not listed fall back to
    /// the enum name through ToString().
    /// </summary>
    public string GetSnapKindLabel(SnapAnchorKind kind)
    {
        return kind switch
        {
            SnapAnchorKind.Start or SnapAnchorKind.End => "конец сегмента",
            SnapAnchorKind.SideWidthStart or SnapAnchorKind.SideWidthEnd => "торец",
            SnapAnchorKind.SideLengthStart or SnapAnchorKind.SideLengthEnd => "T-стык",
            SnapAnchorKind.HostFaceCorner => "угол панели",
            _ => kind.ToString()
        };
    }

    /// <summary>
    /// Plain "visible / total" counter. For example, (3, 10) gives "3 / 10".
    /// </summary>
    public string DisplayTargetsFilteredCount(int visible, int total) => $"{visible} / {total}";

    /// <summary>
    /// Склонение русского слова «сегмент» от числительного.
    /// </summary>
    private static string FormatSegmentWord(int count)
    {
        // Числительные, оканчивающиеся на 2, 3 или 4 (за исключением 12, 13, 14) — «сегмента».
        var abs = System.Math.Abs(count);
        // Only the last two digits and the last digit matter. For example, 112 gives last2 = 12
        // and last1 = 2. Math.Abs throws OverflowException for int.MinValue.
        var last2 = abs % 100;
        var last1 = abs % 10;
        // Checked before the last digit, so 11–14 (and 111–114 and so on) get "сегментов" even
        // though their last digit is 1–4. For example, 12 gives "сегментов", while 22 gives
        // "сегмента".
        if (last2 >= 11 && last2 <= 14) return "сегментов";
        // After that check: a last digit of 1 gives "сегмент" (21 gives "21 сегмент"), 2–4 gives
        // "сегмента", and 0 or 5–9 gives "сегментов" (0 and 25 both give "сегментов").
        return last1 switch
        {
            1 => "сегмент",
            2 or 3 or 4 => "сегмента",
            _ => "сегментов"
        };
    }
}
