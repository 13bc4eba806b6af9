/*
 * Writes and checks the field list and the two filters of segment schedules. A schedule's group is
 * read back from its string Equal filter on the schedule group parameter. ApplySchedule first
 * compares the present fields and group with the expected ones, and rebuilds the definition only
 * on a mismatch. Parameters are always looked up by shared-parameter Guid in the given document,
 * so a parameter that is not yet bound produces neither a column nor a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Serilog;

namespace App.FaceCorners
{
    /// <summary>
    /// Sets up a segment schedule: one column per schedule parameter of the plates (in
    /// <see cref="SegmentParameters.ScheduleParameterGuids"/> order, headed by the parameter's
    /// name), filtered to the plates included in the schedule and to its schedule group.
    /// Parameters the document does not hold yet get no column.
    /// </summary>
    internal static class ScheduleConfigurator
    {
        /// <summary>Body row height that leaves room for the segment image, in feet.</summary>
        private const double ImageRowHeightFeet = 0.1;

        /// <summary>
        /// The caller must have an open transaction. The logger may be null.
        /// </summary>
        public static void ConfigureScheduleDefinition(Document document, ScheduleDefinition definition, string scheduleGroup, ILogger logger)
        {
            // Starts from an empty field list, so the columns end up exactly in
            // ScheduleParameterGuids order.
            definition.ClearFields();
            foreach (Guid guid in SegmentParameters.ScheduleParameterGuids())
            {
                SharedParameterElement parameter = SharedParameterElement.Lookup(document, guid);
                if (parameter == null)
                {
                    logger?.Warning("Segment schedule: parameter {Name} is not in the document; no column added", SegmentParameters.GetParameterName(guid));
                    continue;
                }

                ScheduleField field = definition.AddField(new SchedulableField(ScheduleFieldType.Instance, parameter.Id));
                field.ColumnHeading = SegmentParameters.GetParameterName(guid);
            }

            // Yes/no parameters filter on the integer 1, so only plates whose include value is set
            // to yes remain.
            AddFilter(document, definition, SegmentParameters.IncludeInScheduleParameterGuid, id => new ScheduleFilter(id, ScheduleFilterType.Equal, 1));
            // This string filter on the group is the same one TryGetScheduleGroup later reads back
            // to tell which group the schedule shows.
            AddFilter(document, definition, SegmentParameters.ScheduleGroupParameterGuid, id => new ScheduleFilter(id, ScheduleFilterType.Equal, scheduleGroup));
        }

        /// <summary>
        /// True when the field parameter ids differ from the expected ones in count or order, or
        /// when a group filter exists with a different value. A schedule with no group filter but
        /// the right fields counts as current.
        /// </summary>
        public static bool NeedsScheduleUpdate(Document document, ViewSchedule schedule, string scheduleGroup)
        {
            ScheduleDefinition definition = schedule.Definition;
            // Parameters missing from the document are dropped, so the comparison matches what
            // ConfigureScheduleDefinition would add.
            List<ElementId> expected = SegmentParameters.ScheduleParameterGuids()
                .Select(guid => SharedParameterElement.Lookup(document, guid)?.Id)
                .Where(id => id != null)
                .ToList();
            List<ElementId> actual = Enumerable.Range(0, definition.GetFieldCount()).Select(i => definition.GetField(i).ParameterId).ToList();
            if (!expected.SequenceEqual(actual))
            {
                return true;
            }

            return ViewScheduleFinder.TryGetScheduleGroup(document, schedule, out string group)
                && !string.Equals(group, scheduleGroup, StringComparison.Ordinal);
        }

        public static void ApplySchedule(Document document, ViewSchedule schedule, string scheduleGroup, ILogger logger)
        {
            if (NeedsScheduleUpdate(document, schedule, scheduleGroup))
            {
                ConfigureScheduleDefinition(document, schedule.Definition, scheduleGroup, logger);
            }
        }

        /// <summary>Gives the body rows the height the segment image needs.</summary>
        public static void EnsureSchedule(ViewSchedule schedule)
        {
            TableSectionData body = schedule.GetTableData().GetSectionData(SectionType.Body);
            // Only row 0 of the body is checked and raised; taller rows are left as they are.
            if (body.GetRowHeight(0) < ImageRowHeightFeet)
            {
                body.SetRowHeight(0, ImageRowHeightFeet);
            }
        }

        /// <summary>
        /// Reuses the column when one exists; otherwise adds it with the parameter's name as
        /// heading. If the parameter is not in the document, nothing is added.
        /// </summary>
        private static void AddFilter(Document document, ScheduleDefinition definition, Guid guid, Func<ScheduleFieldId, ScheduleFilter> filter)
        {
            ScheduleField field = ViewScheduleFinder.FindField(document, definition, guid);
            if (field == null)
            {
                SharedParameterElement parameter = SharedParameterElement.Lookup(document, guid);
                if (parameter == null)
                {
                    return;
                }

                field = definition.AddField(new SchedulableField(ScheduleFieldType.Instance, parameter.Id));
                field.ColumnHeading = SegmentParameters.GetParameterName(guid);
            }

            definition.AddFilter(filter(field.FieldId));
        }
    }

    /// <summary>
    /// Finds the segment schedules of a document and the schedule group each one shows (the value
    /// of its filter on the schedule group parameter).
    /// </summary>
    internal static class ViewScheduleFinder
    {
        /// <summary>
        /// Templates are excluded here, but the result is not limited to segment schedules. Callers
        /// tell those apart through TryGetScheduleGroup.
        /// </summary>
        public static IReadOnlyList<ViewSchedule> GetAllSchedules(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                .Where(schedule => !schedule.IsTemplate)
                .ToList();

        /// <summary>
        /// Returns the first schedule whose group matches ordinally, or null when none does.
        /// </summary>
        public static ViewSchedule FindScheduleByGroup(Document document, string scheduleGroup, IReadOnlyList<ViewSchedule> schedules) =>
            schedules.FirstOrDefault(schedule => TryGetScheduleGroup(document, schedule, out string group)
                && string.Equals(group, scheduleGroup, StringComparison.Ordinal));

        public static bool TryGetScheduleGroup(Document document, ViewSchedule schedule, out string scheduleGroup)
        {
            ScheduleDefinition definition = schedule.Definition;
            ScheduleField field = FindField(document, definition, SegmentParameters.ScheduleGroupParameterGuid);
            // A null field ends the loop at once, so a document without the group parameter yields
            // false.
            for (int i = 0; field != null && i < definition.GetFilterCount(); i++)
            {
                ScheduleFilter filter = definition.GetFilter(i);
                // Only a string Equal filter on the group field counts, and the first such filter
                // wins.
                if (filter.FieldId.Equals(field.FieldId) && filter.FilterType == ScheduleFilterType.Equal && filter.IsStringValue)
                {
                    scheduleGroup = filter.GetStringValue();
                    return true;
                }
            }

            scheduleGroup = null;
            return false;
        }

        internal static ScheduleField FindField(Document document, ScheduleDefinition definition, Guid guid)
        {
            ElementId parameterId = SharedParameterElement.Lookup(document, guid)?.Id;
            if (parameterId == null)
            {
                return null;
            }

            // Null when the definition has no field for that parameter.
            return Enumerable.Range(0, definition.GetFieldCount()).Select(definition.GetField)
                .FirstOrDefault(field => field.ParameterId == parameterId);
        }
    }
}
