/*
 * Supplies the Russian wording for the segment hub through the IPluginStrings contract: section
 * titles, empty-state steps, help pages, button, column and field captions, tooltips, validation
 * and toast texts, status lines and failure messages. Most members return fixed literals, and
 * several reuse another member (tab captions, ButtonPlace, InfoSelectTypeToDelete), so changing
 * the source member changes its aliases too. Parameterised members build sentences by
 * concatenating marks, counts, unit symbols or caller messages, with FormatSegmentWord choosing
 * the Russian plural form. Switch-based members turn EditScope, WorkflowStage and CornerKind
 * values into text, falling back to a default wording or the enum name. The class holds no fields,
 * so its members can be called in any order and from any instance.
 */
using App.Segments;
using Model;

namespace Lormetra.Segments.Localization
{
    /// <summary>
    /// Sealed and stateless: nothing here reads or stores data between calls, so each member's
    /// output depends only on its arguments.
    /// </summary>
    public sealed class RussianPluginStrings : IPluginStrings
    {
        /// <summary>
        /// Also used as the first breadcrumb part in CatalogModePath, so editing this caption
        /// changes that path as well.
        /// </summary>
        public string SectionCatalog => "Создание и каталог";

        public string SectionSchedule => "Спецификации";

        public string SectionDisplay => "Отображение";

        /// <summary>
        /// Short placement hint. It names the two picks in the same order as steps 3 and 4 of the
        /// empty-state list below: face first, then edge.
        /// </summary>
        public string CatalogPlacementHint =>
            "Укажите грань, затем ребро привязки.";

        /// <summary>
        /// Built from two literals joined with "+". The second sentence sends the user to the tab
        /// captioned by ModeTabParameters, so keep the quoted name in step if that caption changes.
        /// </summary>
        public string CatalogLockedFieldsHint =>
            "Параметры этого типа заблокированы. "
            + "Чтобы изменить — вкладка «Правка типа».";

        /// <summary>
        /// Heading for the five CatalogEmptyStep texts. The step numbers are part of each string,
        /// so inserting or reordering a step means renumbering the text by hand.
        /// </summary>
        public string CatalogEmptyTitle => "Как создать первый сегмент";

        public string CatalogEmptyStep1 =>
            "1. Заполните параметры типа (или оставьте значения по умолчанию).";

        public string CatalogEmptyStep2 => "2. Нажмите «Разместить».";

        public string CatalogEmptyStep3 => "3. Укажите плоскую грань в модели.";

        /// <summary>
        /// The R, Space and 5 mm values appear as literals here, in HelpCreateBody and in
        /// PickReferenceEdge. Each copy is separate, so a change to the shortcuts or step size has
        /// to be made in all three.
        /// </summary>
        public string CatalogEmptyStep4 =>
            "4. Укажите ребро привязки "
            + "(R — поворот, Space — зеркало; магнит вблизи стыков, иначе шаг 5 мм).";

        public string CatalogEmptyStep5 =>
            "5. После размещения сегмент появится в каталоге.";

        /// <summary>
        /// The quoted mode names must match LengthModeSharedLabel and LengthModeUniqueLabel,
        /// because the user sees those labels elsewhere in the hub.
        /// </summary>
        public string CatalogEmptyLengthModeNote =>
            "При правке типа: «Общие у типа» — длина, цвет и изображение общие; "
            + "«Свои у сегмента» — у выбранных сегментов / варианта. "
            + "Остальные параметры всегда общие для типа.";

        /// <summary>
        /// Same text as ButtonEditTooltip, but written as a separate literal rather than an alias,
        /// so an edit to one does not reach the other.
        /// </summary>
        public string CatalogTypeEditHint =>
            "Правка параметров. Общие поля — у всего типа; "
            + "в режиме «Свои у сегмента» длина, цвет и изображение — у выделенных сегментов / варианта.";

        /// <summary>
        /// Says that positive and negative values move in opposite directions from an anchor that
        /// stays fixed. ValidationSideOffset repeats the same wording.
        /// </summary>
        public string CatalogPlateEditHint =>
            "Правка нахлёста/зазора и бокового отступа. "
            + "Якорь привязки не меняется: положительное и отрицательное — в разные стороны от якоря.";

        public string PlacementModeTitle => "Размещение";

        public string PlateEditTitle => "Нахлёст и боковой отступ";

        /// <summary>
        /// Source caption for ContextMenuEditParameters, ButtonEdit and DialogTypeEdit. All three
        /// return this property, so renaming the tab renames them too.
        /// </summary>
        public string ModeTabParameters => "Правка типа";

        /// <summary>
        /// Source caption for ContextMenuEditOverlap, ButtonEditPlate and DialogPlateEdit. It
        /// matches PlateEditTitle only because both literals happen to be the same; they are not
        /// linked.
        /// </summary>
        public string ModeTabOverlap => "Нахлёст и боковой отступ";

        /// <summary>
        /// Builds a breadcrumb joined with " · ". A null, empty or whitespace-only mark drops the
        /// third part. Example: modeTitle "Правка типа" with mark "A1" gives "Создание и каталог ·
        /// Правка типа · A1", and with mark "  " gives "Создание и каталог · Правка типа".
        /// modeTitle is inserted as given.
        /// </summary>
        public string CatalogModePath(string modeTitle, string mark) =>
            string.IsNullOrWhiteSpace(mark)
                ? SectionCatalog + " · " + modeTitle
                : SectionCatalog + " · " + modeTitle + " · " + mark;

        /// <summary>
        /// Joins the mark and the count with the noun form chosen by FormatSegmentWord. Example:
        /// mark "A1", count 3 gives "Выбрано: марка A1 · 3 сегмента". A null mark concatenates as
        /// empty text, which is standard C# string concatenation.
        /// </summary>
        public string CatalogActionGoal(string mark, int count) =>
            "Выбрано: марка " + mark + " · " + count + " " + FormatSegmentWord(count);

        /// <summary>
        /// Fixed prompt asking the user to choose a catalog row. It takes no mark or count.
        /// </summary>
        public string CatalogActionGoalEmpty => "Выберите строку в каталоге.";

        /// <summary>
        /// Форма слова зависит от <paramref name="count"/> (1 сегмент, 2 сегмента, 5 сегментов).
        /// </summary>
        private static string FormatSegmentWord(int count)
        {
            // Abs lets negative counts take the same form as positive ones. Keeping only the last
            // two digits is enough for Russian agreement, for example 1121 becomes 21.
            int n = System.Math.Abs(count) % 100;
            // The last digit decides the form, except for the 11–19 range handled next.
            int n1 = n % 10;
            // The teens always take the genitive plural whatever their last digit: 11, 14 and 112
            // (n = 12) all give "сегментов".
            if (n > 10 && n < 20)
                return "сегментов";
            // Outside the teens, a last digit of 1 takes the singular: 1, 21 and 101 give
            // "сегмент".
            if (n1 == 1)
                return "сегмент";
            // Last digits 2 to 4 take the genitive singular: 2, 23 and 104 give "сегмента".
            if (n1 >= 2 && n1 <= 4)
                return "сегмента";
            // The rest, last digits 0 and 5 to 9, take the genitive plural: 0, 10, 100 and 57 give
            // "сегментов". This includes 10, because n = 10 fails the n > 10 check and n1 is 0.
            return "сегментов";
        }

        /// <summary>
        /// The quoted field name must match LabelScheduleGroup. The third sentence describes how
        /// renaming a schedule in Revit is handled, in the same terms as HelpSchedulesBody.
        /// </summary>
        public string ScheduleHint =>
            "Спецификации создаются по значению поля «Группа спецификации» на сегментах. "
            + "Выберите группу, чтобы открыть, создать или экспортировать соответствующую спецификацию в Excel. "
            + "Если переименовать спецификацию стандартными средствами Revit, плагин подхватит новое имя для всех типов этой группы.";

        public string ScheduleEmptyTitle => "Как получить первую спецификацию";

        /// <summary>
        /// The four schedule steps are numbered inside the literals, like the catalog steps. Step 1
        /// quotes the SectionCatalog caption.
        /// </summary>
        public string ScheduleEmptyStep1 =>
            "1. Создайте и разместите сегменты во вкладке «Создание и каталог».";

        public string ScheduleEmptyStep2 =>
            "2. Задайте поле «Группа спецификации» на сегментах (в Properties или при правке типа).";

        public string ScheduleEmptyStep3 =>
            "3. Группы появятся в списке на этой вкладке.";

        /// <summary>
        /// Quotes the ButtonOpen and ButtonCreate captions and the ButtonCreateAllMissing caption,
        /// so these should follow any change to the button texts.
        /// </summary>
        public string ScheduleEmptyStep4 =>
            "4. Выберите группу и нажмите «Открыть» или «Создать» "
            + "(либо «Создать все отсутствующие»).";

        /// <summary>
        /// Three sentences joined with "+". The rule that a sheet applies to all views on it is
        /// repeated in HelpDisplayBody.
        /// </summary>
        public string DisplayHint =>
            "Режим отображения сегментов применяется к выбранным видам. "
            + "Для листа — ко всем видам на листе. "
            + "Настройка запоминается на каждом виде.";

        public string DisplayEmptyTitle => "Как настроить отображение";

        public string DisplayEmptyStep1 =>
            "1. Выберите один или несколько видов или листов в списке.";

        /// <summary>
        /// The four mode names in parentheses match DisplayModeCheck, DisplayModeConstruction,
        /// DisplayModeDrafting and DisplayModeHidden.
        /// </summary>
        public string DisplayEmptyStep2 =>
            "2. Выберите режим (Проверка, Строительный, Чертёжный или Скрытые).";

        public string DisplayEmptyStep3 => "3. Нажмите «Применить».";

        public string HelpTitle => "Как пользоваться";

        public string HelpIntroTitle => "Открытие плагина";

        /// <summary>
        /// Names the hub sections with the same captions as SectionCatalog, SectionSchedule,
        /// SectionDisplay and HelpTitle. Renaming a section means editing this paragraph too.
        /// </summary>
        public string HelpIntroBody =>
            "На ленте Revit откройте вкладку Lormetra и нажмите Segments. "
            + "Откроется окно хаба с разделами «Создание и каталог», «Спецификации», «Отображение» и «Как пользоваться». "
            + "Размер, положение и последний раздел запоминаются.";

        public string HelpCreateTitle => "Создание сегмента";

        /// <summary>
        /// The "\n" characters split the help into numbered lines, so the text displays as a
        /// multi-line list. Steps 1 to 5 mirror the CatalogEmptyStep texts, with extra detail on
        /// hidden fields and snapping.
        /// </summary>
        public string HelpCreateBody =>
            "1. Заполните параметры типа (или оставьте значения по умолчанию) либо выберите существующий тип в каталоге. "
            + "В форме размещения всегда видны тип и длина; остальные поля (в том числе марка типа) скрыты — "
            + "нажмите «Показать все параметры» или откройте список типов, чтобы их развернуть.\n"
            + "2. Нажмите «Разместить».\n"
            + "3. Укажите плоскую грань в модели.\n"
            + "4. Укажите ребро привязки. Во время выбора: R — поворот, Space — зеркало. "
            + "Магнит притягивает только вблизи концов сегментов и углов грани; иначе точка идёт вдоль ребра с шагом 5 мм.\n"
            + "5. После размещения сегмент появляется в каталоге.";

        public string HelpCatalogTitle => "Каталог";

        /// <summary>
        /// The paragraph on multi-row selection matches ConfirmDeleteMultipleTypesFromCatalog:
        /// deleting several rows is one action, while the other context-menu commands work on one
        /// row only.
        /// </summary>
        public string HelpCatalogBody =>
            "В каталоге показаны марки (типы) сегментов: размеры, цвета проверки и строительного режима, цвет по RAL, "
            + "число экземпляров. Строки группируются по полю «Группа спецификации»; сегменты вне спецификации — отдельно. "
            + "В режиме «Свои у сегмента» у марки есть родительская строка и вложенные варианты длины/цвета. "
            + "Колонка «Длина и цвет» показывает режим длины и цвета марки. "
            + "Клик по строке подставляет тип в форму размещения и выделяет соответствующие сегменты в модели; "
            + "выделение сегмента в модели подсвечивает строку каталога. "
            + "Если снять выделение в модели, строка в каталоге остаётся — "
            + "в строке фильтра каталога показана выбранная строка (марка и число сегментов). "
            + "Правый клик по строке: «Разместить», «Правка типа», «Нахлёст и боковой отступ» или «Удалить». "
            + "Shift или Ctrl + клик позволяют выделить сразу несколько строк — «Удалить» тогда удаляет "
            + "все выбранные типы за один раз; остальные действия работают только с одной строкой. "
            + "Поле фильтра над таблицей сужает список по марке и описанию.";

        public string HelpParametersTitle => "Параметры, нахлёст и боковой отступ";

        /// <summary>
        /// Quotes the three mode tab names. The tab order in the first sentence is Placement, then
        /// ModeTabParameters, then ModeTabOverlap.
        /// </summary>
        public string HelpParametersBody =>
            "Вверху секции вкладки режимов: «Размещение», «Правка типа», «Нахлёст и боковой отступ».\n"
            + "«Правка типа» — параметры типа (марка, описание, размеры, изображение, RAL и др.); «Сохранить» применяет изменения. "
            + "В режиме «Свои у сегмента» длина, цвет и изображение применяются к выбранным сегментам или вложенному варианту "
            + "(группе с общей длиной и цветом); на родительской строке длина, цвет и изображение — "
            + "только для новых сегментов (см. «Длина и цвет»).\n"
            + "При смене выделения в модели (или строки каталога) форма правки типа переключается на тип нового сегмента; "
            + "несохранённые правки сбрасываются.\n"
            + "«Нахлёст и боковой отступ» меняет нахлёст/зазор и боковой отступ только у выбранных сегментов: "
            + "нахлёст — вдоль длины, боковой отступ — поперёк (по ширине); якорь привязки не смещается.\n"
            + "Вернуться к размещению — вкладка «Размещение». Правки относятся к выбранной строке "
            + "(она показана в строке фильтра каталога — подсвеченная строка каталога и выделение в модели, если оно есть). "
            + "Те же поля можно править в Properties Revit.\n"
            + "«Удалить» убирает марку и все её сегменты из модели (с подтверждением).";

        public string HelpLengthColorTitle => "Длина и цвет";

        /// <summary>
        /// The longest help text. It explains both length modes, a three-step procedure separated
        /// by "\n", the confirmation dialog worded by the ConfirmSharedLengthOrColorEdit* members,
        /// and the length recovery button.
        /// </summary>
        public string HelpLengthColorBody =>
            "«Общие у типа» — длина, цвет по RAL и изображение общие для всех сегментов марки; правка меняет весь тип.\n"
            + "«Свои у сегмента» — длина, RAL и изображение могут отличаться у групп сегментов с одинаковой длиной и цветом; "
            + "остальные параметры по-прежнему общие для типа. В каталоге у такой марки есть родительская строка и вложенные варианты длины/цвета.\n"
            + "Как изменить фактическую длину, цвет или изображение существующего сегмента в режиме «Свои у сегмента»:\n"
            + "1. Выберите вложенный вариант в каталоге или пластину в модели.\n"
            + "2. Откройте «Правка типа».\n"
            + "3. Измените «Длина», RAL / RGB и/или изображение и нажмите «Сохранить».\n"
            + "Изображение применяется ко всей группе с той же длиной и цветом, а не ко всей марке.\n"
            + "Родительская строка марки задаёт длину, цвет и изображение только для новых размещений; "
            + "существующие пластины и 3D от неё не меняются.\n"
            + "Альтернатива: в Properties или ведомости Revit измените только поле Length (или RAL / Image) у пластины.\n"
            + "RAL и RGB (строительный) задают цвет режима «Строительный»; «Цвет проверки» — автоцвет марки для режима «Проверка».\n"
            + "Переключение режимов запрашивает подтверждение. "
            + "При правке длины или цвета в Properties у марки «Общие у типа» с несколькими пластинами "
            + "можно изменить весь тип или включить «Свои у сегмента» для текущего сегмента "
            + "(в хабе «Сохранить» для «Общие у типа» всегда меняет весь тип). "
            + "В диалоге можно отметить «больше не спрашивать» — для сохранённого проекта выбор запоминается между сеансами.\n"
            + "Если у марки «Свои у сегмента» длины в хабе/Properties совпали, а в 3D разные — при открытии модели "
            + "плагин может восстановить длины из геометрии; вручную — кнопка «Восстановить длины из модели» в каталоге.";

        public string HelpSchedulesTitle => "Спецификации";

        /// <summary>
        /// The second paragraph, after "\n", describes the .xlsx export behind ButtonExportExcel
        /// and ButtonExportAllExcel.
        /// </summary>
        public string HelpSchedulesBody =>
            "Группы берутся из поля «Группа спецификации» на сегментах. Выберите группу: "
            + "«Открыть» — существующую спецификацию, «Создать» — недостающую. "
            + "«Создать все недостающие» создаёт спецификации для всех групп без спецификации. "
            + "Если переименовать спецификацию в Project Browser или другими средствами Revit, "
            + "плагин обновит «Группу спецификации» у всех типов этой группы и не предложит создать дубликат.\n"
            + "«Экспорт в Excel» сохраняет спецификацию выбранной группы в файл .xlsx с оформлением, максимально близким к "
            + "виду в Revit (шрифты, цвета, границы, объединённые ячейки, ширина столбцов) и с изображениями типов в ячейках — "
            + "всегда как одна цельная таблица, даже если на листе спецификация разбита на несколько частей. "
            + "«Экспортировать все в Excel» делает то же самое для всех созданных спецификаций — каждая группа на своём "
            + "листе одной книги.";

        public string HelpDisplayTitle => "Отображение";

        /// <summary>
        /// Uses "•" bullets, one per WorkflowStage label. The filter names in the last line match
        /// the DisplayFilter* captions.
        /// </summary>
        public string HelpDisplayBody =>
            "Выберите виды (или листы — режим применится ко всем видам на листе) и нажмите «Применить». Режимы:\n"
            + "• Проверка — полупрозрачный цвет из поля «Цвет проверки»;\n"
            + "• Строительный — заливка по RAL/RGB, чёрные рёбра;\n"
            + "• Чертёжный — белая заливка, чёрные рёбра;\n"
            + "• Скрытые — пластины Lormetra скрыты на виде.\n"
            + "Фильтры: все / 3D / планы / разрезы / фасады / листы. Настройка запоминается на каждом виде.";

        public string HelpInModelTitle => "В модели и интерфейс";

        /// <summary>
        /// Describes keyboard and editing behaviour in the model, including the same R and Space
        /// shortcuts as StatusSegmentShortcutsActive.
        /// </summary>
        public string HelpInModelBody =>
            "Параметры сегментов можно править и в хабе, и в окне Properties / спецификациях Revit — это одни и те же поля; "
            + "недопустимые значения откатываются с уведомлением. "
            + "Удаление пластины — Del в модели, без подтверждения; отмена Ctrl+Z (появляется краткое уведомление). "
            + "Пластины можно перемещать штатным Move Revit — якорь привязки смещается вместе с ними. "
            + "Копирование пластины (Copy/Paste Revit) создаёт новый сегмент той же марки — он появляется в каталоге и ведомости. "
            + "На выбранных сегментах R — поворот, Space — зеркало (стандартный Rotate Revit для пластин Lormetra блокируется); "
            + "только пока активно окно Revit (включая хаб). "
            + "Переключатель EN/RU внизу сайдбара меняет язык интерфейса хаба. "
            + "Кнопка «Восстановить длины из модели» в каталоге перезаписывает длину в данных/Properties по 3D "
            + "для режима «Свои у сегмента», если они разошлись.";

        public string TypeEditTitle => "Правка типа";

        /// <summary>
        /// Delegates with EditScope.AllInstances. That value has no case of its own in the switch
        /// below, so this overload always returns the default wording.
        /// </summary>
        public string TypeEditScopeHint(int count) =>
            TypeEditScopeHint(EditScope.AllInstances, count);

        /// <summary>
        /// Chooses the sentence by edit scope. Only LengthGroup and the default branch use count.
        /// </summary>
        public string TypeEditScopeHint(EditScope kind, int count)
        {
            switch (kind)
            {
                case EditScope.SingleInstance:
                    return "Длина и цвет применятся к выбранному сегменту.";
                case EditScope.LengthGroup:
                    // A count above zero is shown in parentheses, for example 4 gives "(сейчас:
                    // 4)". Zero or a negative count leaves the number out.
                    return count > 0
                        ? "Длина и цвет применятся к выбранным сегментам (сейчас: " + count + ")."
                        : "Длина и цвет применятся к выбранным сегментам.";
                // DefaultOnly ignores count entirely, because the change applies only to segments
                // placed later.
                case EditScope.DefaultOnly:
                    return "Длина и цвет на родительской строке — только для новых сегментов. "
                        + "Чтобы изменить существующие, выберите вложенный вариант или сегмент в модели.";
                // Covers AllInstances and any other scope value, and applies the same count rule
                // as LengthGroup.
                default:
                    return count > 0
                        ? "Изменения применятся ко всем сегментам этого типа (сейчас: " + count + ")."
                        : "Изменения применятся ко всем сегментам этого типа.";
            }
        }

        /// <summary>
        /// Same literal as CatalogTypeEditHint but kept separately.
        /// </summary>
        public string ButtonEditTooltip =>
            "Правка параметров. Общие поля — у всего типа; "
            + "в режиме «Свои у сегмента» длина, цвет и изображение — у выделенных сегментов / варианта.";

        public string ButtonEditPlateTooltip => "Правка нахлёста/зазора только выбранного сегмента.";

        /// <summary>
        /// The text after "В Revit:" quotes the parameter names in English as the user sees them in
        /// Revit Properties. Changing them here does not rename any parameter.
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
        /// Says the check colour is assigned automatically. HelpLengthColorBody calls it the mark's
        /// automatic colour for the check mode.
        /// </summary>
        public string CheckColorFieldTooltip => "Режим «Проверка» на видах. Назначается автоматически.";

        public string RalFieldTooltip => "В Revit: RAL color. Режим «Строительный» и спецификация.";

        public string PaintRgbFieldTooltip => "Заливка в режиме «Строительный» (в т.ч. код вне каталога RAL).";

        /// <summary>
        /// A condensed form of HelpLengthColorBody, reusing the two quoted mode labels.
        /// </summary>
        public string LengthModeHint =>
            "«Общие у типа» — длина, цвет и изображение общие для марки. "
            + "«Свои у сегмента» — у выбранного сегмента или вложенного варианта; родительская строка — только для новых сегментов.";

        public string PropertiesHubBridgeHint =>
            "Те же поля есть в Properties Revit — можно править и там.";

        public string ButtonHelpMoreInfo => "Подробнее в справке";

        /// <summary>
        /// Appended to the end of ConfirmSharedLengthOrColorEditMessage. The path it gives should
        /// follow HelpTitle and HelpLengthColorTitle.
        /// </summary>
        public string ConfirmSharedLengthOrColorEditHelpHint =>
            "Подробнее: в хабе Lormetra → Как пользоваться → Длина и цвет.";

        /// <summary>
        /// ContextMenuPlaceAnother returns this property, so both captions always stay the same.
        /// </summary>
        public string ButtonPlace => "Разместить";

        public string ContextMenuPlaceAnother => ButtonPlace;

        public string ContextMenuEditParameters => ModeTabParameters;

        public string ContextMenuEditOverlap => ModeTabOverlap;

        public string ContextMenuDelete => "Удалить";

        public string CatalogFilterLabel => "Фильтр по марке и описанию";

        public string ButtonSave => "Сохранить";

        /// <summary>
        /// ButtonEdit and ButtonEditPlate are aliases of the mode tab captions, not literals of
        /// their own.
        /// </summary>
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
        /// Dialog captions in Russian: "ОК" is written here in Cyrillic letters.
        /// </summary>
        public string DialogButtonOk => "ОК";

        public string DialogButtonCancel => "Отмена";

        public string DialogButtonYes => "Да";

        public string DialogButtonNo => "Нет";

        /// <summary>
        /// Column headers. ColumnPlates and ColumnInstances both return "Сегменты" but are separate
        /// literals.
        /// </summary>
        public string ColumnGroup => "Группа";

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
        /// Each fixed-millimetre property calls its unit-taking method with "мм", so the "name,
        /// unit" format lives in one place. For example this returns "Размер, мм".
        /// </summary>
        public string ColumnSizeMillimeters => ColumnSize("мм");

        /// <summary>
        /// unitSymbol is appended as given, so null gives "Размер, " with nothing after the comma.
        /// </summary>
        public string ColumnSize(string unitSymbol) => "Размер, " + unitSymbol;

        public string ColumnCheck => "Цвет проверки";

        public string ColumnConstruction => "Конструкция";

        public string ColumnRal => "Цвет по RAL";

        public string ColumnInstances => "Сегменты";

        public string GroupGeneral => "Общие";

        public string GroupDimensionsAndColor => "Размеры и цвет";

        public string GroupOverlap => "Нахлёст / зазор";

        public string GroupSideOffset => "Боковой отступ";

        /// <summary>
        /// Overlap and side-offset labels come in pairs: a unit-taking method plus a property that
        /// calls it with "мм".
        /// </summary>
        public string LabelOverlapMillimeters => LabelOverlap("мм");

        public string LabelOverlap(string unitSymbol) => "Нахлёст / зазор, " + unitSymbol;

        public string LabelPlacementOverlapMillimeters => LabelPlacementOverlap("мм");

        public string LabelPlacementOverlap(string unitSymbol) => "Нахлёст для размещения, " + unitSymbol;

        public string LabelSideOffsetMillimeters => LabelSideOffset("мм");

        public string LabelSideOffset(string unitSymbol) => "Боковой отступ, " + unitSymbol;

        public string LabelPlacementSideOffsetMillimeters => LabelPlacementSideOffset("мм");

        public string LabelPlacementSideOffset(string unitSymbol) =>
            "Боковой отступ для размещения, " + unitSymbol;

        /// <summary>
        /// The two mixed placeholders return the same literal, but each field has its own member.
        /// </summary>
        public string LabelMixedOverlap => "(разные)";

        public string LabelMixedSideOffset => "(разные)";

        public string LabelDisplayMode => "Режим";

        public string LabelDisplayTypeFilter => "Тип";

        public string LabelDisplayNameFilter => "Имя";

        /// <summary>
        /// Filter captions. They match the list in the last line of HelpDisplayBody.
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

        public string LabelLengthMillimeters => LabelLength("мм");

        public string LabelLength(string unitSymbol) => "Длина, " + unitSymbol;

        public string LabelWidthMillimeters => LabelWidth("мм");

        public string LabelWidth(string unitSymbol) => "Ширина, " + unitSymbol;

        public string LabelThicknessMillimeters => LabelThickness("мм");

        public string LabelThickness(string unitSymbol) => "Толщина, " + unitSymbol;

        public string LabelUnfoldedWidth => "Ширина развёртки";

        public string LabelRal => "Цвет по RAL";

        public string LabelPaintRgb => "RGB (строительный)";

        public string LabelDimensions => "Размеры";

        /// <summary>
        /// These two labels are quoted word for word in several help and hint texts above.
        /// </summary>
        public string LengthModeSharedLabel => "Общие у типа";

        public string LengthModeUniqueLabel => "Свои у сегмента";

        /// <summary>
        /// Confirmation before switching to per-segment length and colour;
        /// ConfirmUniqueToSharedLength covers the opposite direction.
        /// </summary>
        public string ConfirmEnableUniqueLengthOrColor =>
            "После этого у сегментов этой марки могут быть разные длины и цвета по RAL. "
            + "В каталоге появятся родительская строка марки и вложенные варианты длины/цвета. Продолжить?";

        /// <summary>
        /// Paragraphs are separated by "\n\n". Example: mark "A1", count 7 gives "...марки «A1»
        /// сейчас общие для всех сегментов (7).", then "Что сделать?", then the help hint.
        /// </summary>
        public string ConfirmSharedLengthOrColorEditMessage(string mark, int count) =>
            "Длина и цвет по RAL у марки «" + mark + "» сейчас общие для всех сегментов ("
            + count + ").\n\n"
            + "Что сделать?\n\n"
            + ConfirmSharedLengthOrColorEditHelpHint;

        /// <summary>
        /// The three ConfirmSharedLengthOrColorEdit* captions below are the dialog's two choices
        /// and its don't-ask-again option.
        /// </summary>
        public string ConfirmSharedLengthOrColorEditChangeType =>
            "Изменить у всего типа";

        public string ConfirmSharedLengthOrColorEditEnableUnique =>
            "Включить «Свои у сегмента» и применить к этому сегменту";

        public string ConfirmSharedLengthOrColorEditDontAskAgain =>
            "Больше не спрашивать для этой марки в этом проекте";

        /// <summary>
        /// States that switching back takes the length and colour from the first segment created
        /// and adjusts the other segments to match.
        /// </summary>
        public string ConfirmUniqueToSharedLength =>
            "У этого типа есть сегменты с разной длиной или цветом. "
            + "При переходе на «Общие у типа» длина и цвет будут взяты с первого созданного сегмента, все сегменты будут подогнаны. "
            + "Продолжить?";

        public string ButtonBrowseImage => "Обзор…";

        public string ButtonClearImage => "Очистить";

        /// <summary>
        /// The arrow at the end points down for expand and up for collapse, so the two texts form a
        /// pair.
        /// </summary>
        public string ButtonShowAllParameters => "Показать все параметры ▾";

        public string ButtonHideParameters => "Скрыть параметры ▴";

        public string ImageNonePlaceholder => "(нет)";

        /// <summary>
        /// Uses the file-dialog filter syntax "description|patterns" with semicolons between
        /// patterns. The five extensions should stay in line with the ValidationImageInvalidFormat
        /// text.
        /// </summary>
        public string ImageFileFilter =>
            "Файлы изображений (*.bmp;*.jpg;*.jpeg;*.png;*.tif)|*.bmp;*.jpg;*.jpeg;*.png;*.tif";

        /// <summary>
        /// Same "description|pattern" syntax, with a single .xlsx pattern.
        /// </summary>
        public string ExcelFileFilter => "Книга Excel (*.xlsx)|*.xlsx";

        public string ExportAllSchedulesDefaultFileName => "Lormetra Segments — спецификации";

        /// <summary>
        /// GetDisplayModeLabel returns these four mode names.
        /// </summary>
        public string DisplayModeCheck => "Проверка";

        public string DisplayModeConstruction => "Строительный";

        public string DisplayModeDrafting => "Чертёжный";

        public string DisplayModeHidden => "Скрытые";

        /// <summary>
        /// DisplayModeMixed and DisplayModeNone are never returned by GetDisplayModeLabel.
        /// </summary>
        public string DisplayModeMixed => "Разные";

        public string DisplayModeNone => "—";

        public string ScheduleStatusCreated => "Создана";

        public string ScheduleStatusNotCreated => "Не создана";

        public string KindSheet => "Лист";

        public string KindView => "Вид";

        public string DialogCatalog => "Каталог";

        public string DialogTypeEdit => ModeTabParameters;

        public string DialogPlateEdit => ModeTabOverlap;

        public string DialogDisplay => "Отображение";

        /// <summary>
        /// "Info" prompts shown when an action needs a selection first. SelectTypeToDelete returns
        /// InfoSelectTypeToDelete.
        /// </summary>
        public string InfoSelectTypeToEdit =>
            "Выберите тип в каталоге или выделите один или несколько сегментов в модели.";

        public string InfoSelectPlateToEdit =>
            "Выделите сегмент в модели или выберите строку каталога с сегментами.";

        public string InfoSelectTypeToDelete => "Выберите тип для удаления.";

        public string InfoSelectDisplayModeAndTarget =>
            "Выберите режим и хотя бы один вид или лист.";

        public string WarningTypeNotFoundInCatalog => "Тип не найден в каталоге модели.";

        /// <summary>
        /// "сегмент(ов)" avoids plural agreement instead of calling FormatSegmentWord. Example:
        /// "A1" and 5 give "Удалить тип 'A1' и все 5 сегмент(ов) из модели?".
        /// </summary>
        public string ConfirmDeleteTypeWithInstances(string mark, int count) =>
            "Удалить тип '" + mark + "' и все " + count + " сегмент(ов) из модели?";

        public string ConfirmDeleteTypeFromCatalog(string mark) =>
            "Удалить тип '" + mark + "' из каталога?";

        /// <summary>
        /// A positive instance total selects the wording that also removes placed segments. Zero or
        /// a negative total selects the catalog-only wording. Example: 3 types and 12 instances
        /// gives "Удалить 3 типов сегментов и все 12 размещённых сегмент(ов) из модели?". The word
        /// "типов" never changes.
        /// </summary>
        public string ConfirmDeleteMultipleTypesFromCatalog(int typeCount, int totalInstanceCount)
        {
            if (totalInstanceCount > 0)
                return "Удалить " + typeCount + " типов сегментов и все " + totalInstanceCount
                    + " размещённых сегмент(ов) из модели?";
            return "Удалить " + typeCount + " типов сегментов из каталога?";
        }

        /// <summary>
        /// Delegates with EditScope.AllInstances, which has no case of its own, so this overload
        /// always returns the default branch.
        /// </summary>
        public string ConfirmTypeEditAffectsElements(string mark, int count) =>
            ConfirmTypeEditAffectsElements(mark, EditScope.AllInstances, count);

        /// <summary>
        /// The wording follows the same scope split as TypeEditScopeHint, but framed as a save
        /// confirmation.
        /// </summary>
        public string ConfirmTypeEditAffectsElements(
            string mark,
            EditScope kind,
            int count)
        {
            switch (kind)
            {
                case EditScope.SingleInstance:
                    return "Сохранить изменения типа '" + mark + "'? "
                        + "Будет обновлён выбранный сегмент.";
                // Unlike TypeEditScopeHint, this branch prints the count even when it is zero.
                case EditScope.LengthGroup:
                    return "Сохранить изменения типа '" + mark + "'? "
                        + "Будут обновлены выбранные сегменты (" + count + ").";
                // DefaultOnly ignores count and states that existing plates stay unchanged.
                case EditScope.DefaultOnly:
                    return "Сохранить изменения типа '" + mark + "'? "
                        + "Длина и цвет применятся только к новым сегментам; существующие пластины не изменятся. "
                        + "Чтобы изменить существующие, выберите вложенный вариант или сегмент в модели.";
                default:
                    return "Сохранить изменения типа '" + mark + "'? "
                        + "Будут обновлены все сегменты этого типа (" + count + ").";
            }
        }

        public string ConfirmSharedLengthAdjustment(string mark) =>
            "Подстроить длину сегмента под тип '" + mark + "'?\n\n"
            + "Длина будет установлена в единую длину этого типа.";

        /// <summary>
        /// Lists the conditions for a new type: a type name and positive length, width and
        /// thickness. The alternative is choosing an existing type.
        /// </summary>
        public string ValidationPlacement =>
            "Выберите существующий тип или введите тип сегмента и положительные длину/ширину/толщину для нового типа.";

        /// <summary>
        /// States an exclusive range. For a 1000 mm segment, values strictly between −1000 and 1000
        /// are described as valid. The sign chooses overlap (positive) or gap (negative).
        /// </summary>
        public string ValidationOverlap =>
            "Значение должно быть больше −длины и меньше длины сегмента. "
            + "Положительное — нахлёст, отрицательное — зазор.";

        /// <summary>
        /// Same exclusive range, measured against width. The sign only chooses the side of the
        /// anchor.
        /// </summary>
        public string ValidationSideOffset =>
            "Значение должно быть больше −ширины и меньше ширины сегмента. "
            + "Положительное и отрицательное — в разные стороны от якоря.";

        public string ValidationTypeEdit => "Введите тип сегмента и положительные длину/ширину/толщину.";

        public string ValidationImageFileNotFound => "Файл изображения не найден.";

        public string ValidationImageInvalidFormat => "Неподдерживаемый формат. Используйте bmp, jpg, png или tif.";

        /// <summary>
        /// Each revert toast names one rule: a non-empty type name, positive length, width and
        /// thickness, and a unique name. There are singular and plural forms for the restored-value
        /// note.
        /// </summary>
        public string ToastParameterRevertEmptyMark => "Тип сегмента не может быть пустым.";

        public string ToastParameterRevertInvalidLength => "Длина должна быть больше 0.";

        public string ToastParameterRevertInvalidWidth => "Ширина должна быть больше 0.";

        public string ToastParameterRevertInvalidThickness => "Толщина должна быть больше 0.";

        public string ToastParameterRevertDuplicateMark => "Тип сегмента с таким именем уже существует.";

        public string ToastParameterRevertValueRestored => "Значение восстановлено.";

        public string ToastParameterRevertValuesRestored => "Значения восстановлены.";

        /// <summary>
        /// Ends with a colon and puts the count in parentheses, for example 2 gives "Не удалось
        /// применить изменения (2):".
        /// </summary>
        public string ToastParameterRevertCouldNotApply(int count) =>
            "Не удалось применить изменения (" + count + "):";

        /// <summary>
        /// Any count of 1 or less, including 0 and negatives, uses the singular text without a
        /// number. For example 3 gives "Удалено сегментов: 3 · Ctrl+Z отменит".
        /// </summary>
        public string ToastPlateDeleted(int count) =>
            count <= 1
                ? "Сегмент удалён · Ctrl+Z отменит"
                : "Удалено сегментов: " + count + " · Ctrl+Z отменит";

        /// <summary>
        /// Calls Trim on mark, so mark must not be null. A null mark would throw
        /// NullReferenceException here, unlike the concatenating members. Example: " A1 " gives
        /// 'A1'.
        /// </summary>
        public string MarkAlreadyUsed(string mark) =>
            "Тип сегмента '" + mark.Trim() + "' уже используется другим типом в каталоге.";

        public string StatusSegmentCreated(string mark) =>
            "Сегмент типа '" + mark + "' создан. Можно стыковать следующие — магнит притянет к концу.";

        /// <summary>
        /// snapLabel is inserted as given inside parentheses, for example a GetSnapKindLabel value
        /// such as "торец".
        /// </summary>
        public string StatusSegmentCreatedWithSnap(string mark, string snapLabel) =>
            "Сегмент типа '" + mark + "' создан (магнит: " + snapLabel + "). Можно стыковать следующие — магнит притянет к концу.";

        /// <summary>
        /// Repeats the R and Space shortcuts and notes that Revit's built-in Rotate is unavailable.
        /// </summary>
        public string StatusSegmentShortcutsActive =>
            "Выделены сегменты Lormetra: R — поворот, Space — зеркало (штатный Rotate Revit недоступен).";

        public string StatusPlacementCancelled => "Размещение отменено.";

        public string StatusPlacementError => "Ошибка размещения.";

        public string StatusTypeNotSelected => "Тип не выбран.";

        /// <summary>
        /// Status texts quote the mark in single quotes and insert it as given.
        /// </summary>
        public string StatusEditingType(string mark) => "Редактирование типа '" + mark + "'.";

        public string StatusEditingPlate(string mark) => "Правка сегмента '" + mark + "'.";

        public string StatusPlateOverlapSaved(string mark) =>
            "Нахлёст и боковой отступ сегмента '" + mark + "' сохранены.";

        public string StatusPickCancelled => "Выбор в модели отменён.";

        public string StatusPickError => "Ошибка выбора.";

        public string StatusTypeNotFoundInCatalog => "Тип сегмента не найден в каталоге этой модели.";

        public string StatusTypeSaved(string mark) => "Тип '" + mark + "' сохранён.";

        public string StatusTypeDeleted(string mark) => "Тип '" + mark + "' удалён.";

        public string StatusSelectScheduleGroup => "Выберите группу спецификации.";

        /// <summary>
        /// Puts the count after a colon, which avoids noun agreement.
        /// </summary>
        public string StatusSchedulesCreated(int count) => "Создано спецификаций: " + count + ".";

        public string StatusAllSchedulesExist => "Все спецификации уже созданы.";

        public string StatusScheduleNotCreated(string group) =>
            "Спецификация для группы '" + group + "' не создана.";

        public string StatusScheduleOpened(string name) => "Спецификация '" + name + "' открыта.";

        public string StatusScheduleExported(string fileName) =>
            "Спецификация экспортирована в файл '" + fileName + "'.";

        /// <summary>
        /// The count starts the sentence and "спецификаций" is a fixed word form.
        /// </summary>
        public string StatusAllSchedulesExported(int count, string fileName) =>
            count + " спецификаций экспортировано в файл '" + fileName + "'.";

        public string StatusNoSchedulesToExport =>
            "Нет созданных спецификаций для экспорта.";

        public string StatusNoViewsSelected => "Не выбраны виды или листы.";

        public string StatusNoViewsToApply => "Нет видов для применения режима.";

        /// <summary>
        /// "виду(ам)" avoids plural agreement for the view count.
        /// </summary>
        public string StatusDisplayModeApplied(string mode, int count) =>
            "Режим «" + mode + "» применён к " + count + " виду(ам).";

        public string StatusDisplayApplyError => "Ошибка применения режима.";

        /// <summary>
        /// Each Failed* member prefixes the caller's message and a newline. The message is inserted
        /// verbatim.
        /// </summary>
        public string FailedCreateSegment(string message) =>
            "Не удалось создать сегмент:\n" + message;

        public string FailedEditSegmentType(string message) =>
            "Не удалось изменить тип сегмента:\n" + message;

        public string FailedEditPlateOverlap(string message) =>
            "Не удалось изменить нахлёст и боковой отступ сегмента:\n" + message;

        public string FailedCreateSchedules(string message) =>
            "Не удалось создать спецификации:\n" + message;

        public string FailedBuildSchedule(string message) =>
            "Не удалось построить спецификацию:\n" + message;

        public string FailedExportSchedule(string message) =>
            "Не удалось экспортировать спецификацию в Excel:\n" + message;

        public string FailedApplyDisplayMode(string message) =>
            "Не удалось применить режим отображения:\n" + message;

        public string FailedOpenHub(string message) =>
            "Не удалось открыть Lormetra.Segments:\n" + message;

        /// <summary>
        /// Prompts for the two picks. PickReferenceEdge lists the same keys as CatalogEmptyStep4.
        /// </summary>
        public string PickPlanarFace => "Выберите плоскую грань";

        public string PickReferenceEdge =>
            "Опорное ребро: клик — поставить · Space — зеркало · R — поворот · Esc — отмена";

        public string SelectedFaceNotPlanar => "Выбранная грань не плоская.";

        public string SelectedObjectNotAnEdge => "Выбранный объект не является ребром.";

        /// <summary>
        /// Catalog group headings. For example groupName "G1" gives "Спецификация: G1".
        /// </summary>
        public string CatalogSectionExcluded => "Не учитываются в спецификации";

        public string CatalogSectionSchedule(string groupName) => "Спецификация: " + groupName;

        /// <summary>
        /// The parentheses quote the Revit parameter names behind each tooltip.
        /// </summary>
        public string InstanceCountTooltipExcluded =>
            "Не учитывается в спецификации (Include in schedule)";

        public string InstanceCountTooltipScheduleGroup =>
            "Учитывается в этой группе спецификации (Schedule group)";

        public string InstanceCountTooltipIncluded =>
            "Учитывается в спецификации (Include in schedule)";

        /// <summary>
        /// The angle brackets and ellipsis mark this as a placeholder entry rather than a real type
        /// name.
        /// </summary>
        public string NewTypePlaceholder => "<Новый тип...>";

        /// <summary>
        /// An alias of InfoSelectTypeToDelete, so both always show the same text.
        /// </summary>
        public string SelectTypeToDelete => InfoSelectTypeToDelete;

        public string DeleteNotAvailable => "Удаление недоступно.";

        /// <summary>
        /// Maps four WorkflowStage values to their DisplayMode* captions. Any other value falls
        /// back to its enum identifier, which is not translated.
        /// </summary>
        public string GetDisplayModeLabel(WorkflowStage mode)
        {
            switch (mode)
            {
                case WorkflowStage.Check:
                    return DisplayModeCheck;
                case WorkflowStage.Construction:
                    return DisplayModeConstruction;
                case WorkflowStage.Drafting:
                    return DisplayModeDrafting;
                case WorkflowStage.Hidden:
                    return DisplayModeHidden;
                default:
                    return mode.ToString();
            }
        }

        /// <summary>
        /// Seven CornerKind values share four labels. Start and End give the segment end, the
        /// SideWidth pair gives the end face, the SideLength pair gives a T-joint, and
        /// HostFaceCorner gives the panel corner. Any other value returns its enum name.
        /// </summary>
        public string GetSnapKindLabel(CornerKind kind)
        {
            switch (kind)
            {
                case CornerKind.Start:
                case CornerKind.End:
                    return "конец сегмента";
                case CornerKind.SideWidthStart:
                case CornerKind.SideWidthEnd:
                    return "торец";
                case CornerKind.SideLengthStart:
                case CornerKind.SideLengthEnd:
                    return "T-стык";
                case CornerKind.HostFaceCorner:
                    return "угол панели";
                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Formats "visible / total", for example 5 and 12 give "5 / 12". Neither number is checked
        /// against the other.
        /// </summary>
        public string DisplayTargetsFilteredCount(int visible, int total) =>
            visible + " / " + total;
    }
}
