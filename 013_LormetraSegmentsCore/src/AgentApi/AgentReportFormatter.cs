/*
 * Builds the Russian status strings reported after agent operations: type edits, instance edits,
 * type switches, schedule creation and export. Each method is a pure function of its arguments.
 * Dry runs get a "[dry-run] " prefix, and some methods also change their wording so the text reads
 * as a preview.
 */
namespace Lormetra.Segments.Core.AgentApi;

public static class AgentReportFormatter
{
	public static string FormatTypeEdit(bool dryRun, TypeEditOutcome outcome, string mark, int affectedInstances, int overwrittenValues, int deltaCount)
	{
		// Any outcome other than Ready returns the mark plus the enum member name, ignoring dryRun
		// and every count.
		if (outcome != TypeEditOutcome.Ready)
		{
			return "Тип «" + mark + "»: " + outcome;
		}

		var prefix = dryRun ? "[dry-run] " : string.Empty;
		// The overwrite warning appears only when at least one instance value was overwritten. In
		// a dry run it also notes that the overwrite will be applied.
		var warning = overwrittenValues > 0
			? " ⚠ Перезаписано значений экземпляров: " + overwrittenValues + (dryRun ? " (будет применено)" : "")
			: string.Empty;
		return prefix + "Тип «" + mark + "» изменён: полей — " + deltaCount + ", экземпляров — " + affectedInstances + "." + warning;
	}

	public static string FormatInstanceEdit(bool dryRun, int changedCount, int switchedTypeCount)
	{
		var prefix = dryRun ? "[dry-run] " : string.Empty;
		var switchInfo = switchedTypeCount > 0 ? " Переключено на другой тип: " + switchedTypeCount + "." : string.Empty;
		return prefix + "Изменено элементов: " + changedCount + "." + switchInfo;
	}

	public static string FormatChangeType(bool dryRun, string targetMark, int changedCount, int skippedCount)
	{
		var prefix = dryRun ? "[dry-run] " : string.Empty;
		// The skipped note is added only for a positive count, so a run with nothing already on
		// the target type reports just the switched count.
		var skipInfo = skippedCount > 0 ? " Пропущено (уже тип «" + targetMark + "»): " + skippedCount + "." : string.Empty;
		return prefix + "Элементов переключено на тип «" + targetMark + "»: " + changedCount + "." + skipInfo;
	}

	public static string FormatCreateSchedules(bool dryRun, int createdCount, int skippedCount, int backfilledPlateCount)
	{
		var prefix = dryRun ? "[dry-run] " : string.Empty;
		// A dry run gets both the prefix and the conditional verb "создано бы".
		var verb = dryRun ? "создано бы" : "создано";
		return prefix + "Спецификации управляемых семейств " + verb + ": " + createdCount
			+ ", уже существуют: " + skippedCount
			+ ", фильтр «Плита» добавлен векселям QTO: " + backfilledPlateCount + ".";
	}

	public static string FormatExport(string filePath, int scheduleCount) =>
		"Экспортировано спецификаций: " + scheduleCount + " → " + filePath;
}
