/*
 * Watches the shared-parameter bindings of Revit project documents. It keeps a per-document
 * snapshot of each bound shared parameter (GUID, element id, instance or type, categories, name,
 * group). On each document change it reports any that disappeared as a blocking PolicyDetection.
 * Snapshots are stored through the host's deferred post-event callback and refreshed after an
 * undo. InsertSharedParameters takes a reported batch and rebinds it in one transaction, falling
 * back to recreating the definition from a temporary shared parameter file, then refreshes the
 * snapshot once every entry is bound again. Family documents are skipped throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Localization;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Category = Autodesk.Revit.DB.Category;
using Document = Autodesk.Revit.DB.Document;
using ExternalDefinition = Autodesk.Revit.DB.ExternalDefinition;
using InstanceBinding = Autodesk.Revit.DB.InstanceBinding;
using SharedParameterElement = Autodesk.Revit.DB.SharedParameterElement;

namespace Enforcement;

public sealed class SharedParameterSync : PluginBase
{
    /// <summary>
    /// Last known bindings for each document, keyed by GUID. Documents are matched with Equals, and
    /// the second lambda tests IsValidObject on each stored document.
    /// </summary>
    private static readonly LockedEntryList<Document, Dictionary<Guid, BindingSnapshot>> KnownBindings
        = new(static (first, second) => first.Equals(second), static document => document.IsValidObject);

    public string Title => StringTable.Text104();

    public string DisplayName => PolicyContext.Translate(Title);

    public string Description => PolicyContext.TranslateDirect(Title);

    public void Attach(DocumentGuardBase host)
    {
        // Skips family documents and values that are not a Document, so only projects get a
        // baseline snapshot.
        host.DeferToPostEvent(static document =>
        {
            if (document is not Document { IsFamilyDocument: false } realDocument) return;
            StoreSnapshot(realDocument);
        });

        host.Validate(Title, context => HandleChange(host, context));
    }

    private static PolicyDetection? HandleChange(DocumentGuardBase host, ChangeContext context)
    {
        if (context.EventArgs is not DocumentChangedEventArgs args) return null;

        var document = args.GetDocument();
        if (document.IsFamilyDocument) return null;

        // An undo is never reported. The snapshot is refreshed to the restored state and another
        // deferred snapshot is requested.
        if (context.UndoAction == ChangeOperation.Undo)
        {
            StoreSnapshot(document);
            host.DeferToPostEvent(document);
            return null;
        }

        host.DeferToPostEvent(document);

        // capture is false, so CollectBindings does not overwrite the stored snapshot itself when
        // bindings are missing.
        var removed = CollectBindings(document, false);
        // Bindings can also vanish because their SharedParameterElement was deleted. The two lists
        // are merged by GUID so each parameter appears once.
        var deleted = CollectDeletedBindings(document, args);
        var batch = ConcatSharedParameterSnapshots(removed, deleted);
        return batch == null ? null : BuildReport(batch);
    }

    internal static IReadOnlyList<BindingSnapshot>? CollectBindings(Document document, bool capture)
    {
        if (document.IsFamilyDocument) return null;
        if (!TryReadBindings(document, out var current)) return null;

        // The first successful read for a document only sets the baseline and reports nothing.
        if (!KnownBindings.TryGetValue(document, out var snapshot))
        {
            KnownBindings.Set(document, current);
            return null;
        }

        // Example: the snapshot holds A and B and the current read holds only A. The batch is [B],
        // and with capture false the snapshot still holds both.
        var batch = snapshot.Where(pair => !current.ContainsKey(pair.Key)).Select(static pair => pair.Value).ToList();
        if (batch.Count == 0)
        {
            // No binding was lost, so the snapshot follows the current state and picks up bindings
            // added since.
            StoreSnapshot(document, current);
            return null;
        }

        if (capture)
            StoreSnapshot(document, current);
        return batch;
    }

    internal static IReadOnlyList<BindingSnapshot>? CollectDeletedBindings(Document document, DocumentChangedEventArgs args)
    {
        if (!KnownBindings.TryGetValue(document, out var snapshot) || snapshot.Count == 0)
            return null;

        // Entries with Id 0 have no SharedParameterElement and cannot match a deleted element id.
        // When two entries share an Id, the first one is kept.
        var byId = snapshot.Values.Where(static item => item.Id != 0L)
                          .GroupBy(static item => item.Id)
                          .ToDictionary(static item => item.Key, static item => item.First());
        if (byId.Count == 0)
            return null;

        List<BindingSnapshot>? removed = null;
        try
        {
            foreach (var deletedId in args.GetDeletedElementIds())
            {
                if (!byId.TryGetValue(ElementIdConverter.ToLongValue(deletedId), out var deletedBinding))
                    continue;

                removed ??= [];
                // Keeps one entry per GUID even if several deleted ids resolve to it.
                if (removed.All(item => item.Guid != deletedBinding.Guid))
                    removed.Add(deletedBinding);
            }
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception, null, StringTable.LookupString968(), 136, StringTable.LookupString969());
            // Whatever was matched before the failure is still returned.
            return removed is { Count: > 0 } ? removed : null;
        }

        return removed is { Count: > 0 } ? removed : null;
    }

    internal static IReadOnlyList<BindingSnapshot>? ConcatSharedParameterSnapshots(
        IReadOnlyList<BindingSnapshot>? first, IReadOnlyList<BindingSnapshot>? second)
    {
        // Empty lists count as null, so the result is null only when both inputs are empty.
        // Otherwise the order of first is kept and items of second are appended only when their
        // GUID is new.
        if (first == null || first.Count == 0) return second is { Count: > 0 } ? second : null;
        if (second == null || second.Count == 0) return first;

        var result = first.ToList();
        foreach (var item in second)
            if (result.All(existing => existing.Guid != item.Guid))
                result.Add(item);

        return result;
    }

    internal static PolicyDetection BuildReport(IReadOnlyList<BindingSnapshot> batch)
    {
        // Requires a non-empty batch. Only the first entry's GUID goes into the tag, while Payload
        // carries the whole batch for InsertSharedParameters.
        var first = batch[0];
        var detection = new PolicyDetection { Name = StringTable.Text104(), Style = AlertStyle.Block };

        detection.SetLabel(PolicyContext.CustomTranslator?.Localize(StringTable.GetCachedString513()) ?? StringTable.GetCachedString514());
        detection.SetTag(string.Format(StringTable.LookupString970(), first.Guid));
        detection.Payload = batch;

        return detection;
    }

    internal static void ResetBindings(Document document)
    {
        if (document.IsFamilyDocument) return;
        // Passing null makes StoreSnapshot re-read the current bindings. If that read fails, the
        // old snapshot is kept.
        StoreSnapshot(document, null);
    }

    private static void StoreSnapshot(Document document, Dictionary<Guid, BindingSnapshot>? current = null)
    {
        // The snapshot is replaced only after a successful read, so a failed read never wipes the
        // baseline.
        if (current == null && !TryReadBindings(document, out current)) return;
        KnownBindings.Set(document, current);
    }

    internal static HashSet<Guid> GetBoundGuids(Document document) => GetBindingMap(document).Keys.ToHashSet();

    internal static Dictionary<Guid, BindingSnapshot> GetBindingMap(Document document)
    {
        // The read's return value is ignored, so after a failure this yields whatever entries were
        // gathered before it, possibly none.
        TryReadBindings(document, out var result);
        return result;
    }

    internal static bool TryReadBindings(Document document, out Dictionary<Guid, BindingSnapshot> result)
    {
        // Runs in three passes: index the SharedParameterElements, walk the binding map, then fill
        // gaps by name. Add ignores a GUID already present, so the earlier, more direct match
        // wins.
        result = new Dictionary<Guid, BindingSnapshot>();
        var succeeded = false;

        try
        {
            var bindings = document.ParameterBindings;
            var shared = new Dictionary<string, SharedParameterElement>(StringComparer.OrdinalIgnoreCase);
            var byGuid = new Dictionary<Guid, SharedParameterElement>();
            foreach (var item in new FilteredElementCollector(document)
                         .OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>())
            {
                // Names are compared case-insensitively, and the first element carrying a name
                // keeps it.
                byGuid[item.GuidValue] = item;
                try
                {
                    var name = item.GetDefinition()?.Name;
                    if (!string.IsNullOrEmpty(name) && !shared.ContainsKey(name)) shared[name] = item;
                }
                catch (Exception exception)
                {
                    ErrorReporter.Report(exception, null, StringTable.LookupString971(), 246, StringTable.LookupString969());
                }
            }

            var bindingsByName = new Dictionary<string, Binding>(StringComparer.OrdinalIgnoreCase);
            var iterator = bindings.ForwardIterator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                try
                {
                    var binding = iterator.Current as Binding;
                    // External definitions carry their GUID directly. Id 0 is stored when no
                    // SharedParameterElement has that GUID.
                    if (iterator.Key is ExternalDefinition external)
                    {
                        if (byGuid.TryGetValue(external.GUID, out var element))
                            Add(result, external.GUID, ElementIdConverter.ToLongValue(element.Id), binding, external);
                        else
                            Add(result, external.GUID, 0, binding, external);

                        if (!string.IsNullOrEmpty(external.Name) && binding != null)
                            bindingsByName[external.Name] = binding;
                        continue;
                    }

                    if (iterator.Key is not { } definition || string.IsNullOrEmpty(definition.Name))
                        continue;

                    if (binding != null)
                        bindingsByName[definition.Name] = binding;

                    SharedParameterElement? sharedElement = null;
                    // Other definitions are resolved through their element id first and by name
                    // only if that fails. Those resolving to no shared element are not recorded.
                    if (definition is InternalDefinition internalDefinition)
                        sharedElement = document.GetElement(internalDefinition.Id) as SharedParameterElement;
                    sharedElement ??= shared.TryGetValue(definition.Name, out var byName) ? byName : null;

                    if (sharedElement is not null)
                        Add(result, sharedElement.GuidValue, ElementIdConverter.ToLongValue(sharedElement.Id), binding, definition);
                }
                catch (Exception exception)
                {
                    // A failing entry is skipped and the walk continues with the next one.
                    ErrorReporter.Report(exception, null, StringTable.LookupString971(), 294, StringTable.LookupString969());
                }
            }

            // Adds bindings whose name matches a shared element but which the loop above did not
            // resolve. Entries already present are left untouched by Add.
            foreach (var pair in bindingsByName)
            {
                if (!shared.TryGetValue(pair.Key, out var element)) continue;

                Definition? fallbackDefinition = null;
                try { fallbackDefinition = element.GetDefinition(); }
                catch (Exception exception)
                {
                    ErrorReporter.Report(exception, null, StringTable.LookupString971(), 312, StringTable.LookupString969());
                }

                Add(result, element.GuidValue, ElementIdConverter.ToLongValue(element.Id), pair.Value, fallbackDefinition);
            }

            succeeded = true;
        }
        catch (Exception exception)
        {
            // result keeps any entries added before the failure, but false tells callers not to
            // replace their snapshot with it.
            ErrorReporter.Report(exception, null, StringTable.LookupString971(), 323, StringTable.LookupString969());
        }

        return succeeded;
    }

    internal static bool InsertSharedParameters(Document document, IReadOnlyList<BindingSnapshot> batch)
    {
        // An empty batch has nothing to restore, and a read-only document cannot be changed.
        if (batch.Count == 0 || document.IsReadOnly) return false;

        var current = GetBoundGuids(document);
        var missing = batch.Where(item => !current.Contains(item.Guid)).ToList();
        // Everything is already bound, which counts as success without opening a transaction.
        if (missing.Count == 0) return true;

        try
        {
            using var transaction = new Transaction(document, TransactionHelper.PrefixTransactionName(StringTable.LookupString972()));
            if (transaction.Start() != TransactionStatus.Started)
                return false;

            var bindings = document.ParameterBindings;
            var application = document.Application;
            var restored = false;

            foreach (var item in missing)
            {
                SharedParameterElement? element = SharedParameterElement.Lookup(document, item.Guid);
                var definition = element?.GetDefinition();
                // Entries with no categories, such as bindings that were not ElementBindings when
                // captured, cannot be rebound and are skipped.
                if (element is null || definition is null || item.CategoryIds.Count == 0)
                    continue;

                var categories = application.Create.NewCategorySet();
                foreach (var id in item.CategoryIds)
                {
                    try
                    {
                        var category = Category.GetCategory(document, ElementIdConverter.ToElementId(id));
                        if (category is not null) categories.Insert(category);
                    }
                    catch (Exception exception)
                    {
                        ErrorReporter.Report(exception, null, StringTable.LookupString973(), 377, StringTable.LookupString969());
                    }
                }
                // Categories that no longer exist are dropped. If none remain, the entry is
                // skipped.
                if (categories.IsEmpty) continue;

                Binding binding = item.IsInstance
                    ? application.Create.NewInstanceBinding(categories)
                    : application.Create.NewTypeBinding(categories);

                // The existing definition is tried first. Only when every insert variant fails is
                // the definition recreated with the same GUID.
                if (TryInsertBinding(bindings, definition, binding, item.GetGroupTypeId()))
                    restored = true;
                else if (TryRestoreAsSharedParameter(application, bindings, definition, binding, item))
                    restored = true;
            }

            // Nothing was rebound, so the transaction is rolled back rather than committed.
            if (!restored)
            {
                transaction.RollBack();
                return false;
            }

            var result = transaction.Commit();
            if (result != TransactionStatus.Committed)
                return false;

            // Success is judged from the committed document, not from the insert results. A
            // partial restore returns false and leaves the snapshot unchanged.
            var finalCurrent = GetBoundGuids(document);
            var allRestored = missing.All(item => finalCurrent.Contains(item.Guid));
            if (allRestored)
                ResetBindings(document);
            return allRestored;
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception, null, StringTable.LookupString973(), 419, StringTable.LookupString969());
            return false;
        }
    }

    private static bool TryRestoreAsSharedParameter(
        Application application,
        BindingMap bindings,
        Definition sourceDefinition,
        Binding binding,
        BindingSnapshot item)
    {
        // The captured name is preferred, and the current definition's name is only a fallback.
        var name = item.GetName();
        if (string.IsNullOrWhiteSpace(name))
        {
            try { name = sourceDefinition.Name; }
            catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString974(), 443, StringTable.LookupString969()); return false; }
        }
        if (string.IsNullOrWhiteSpace(name)) return false;

        ForgeTypeId type;
        try { type = sourceDefinition.GetDataType(); }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString974(), 458, StringTable.LookupString969()); return false; }
        if (type is null) return false;

        string? originalSharedFile = null;
        string? tempSharedFile = null;
        try
        {
            // The application-wide shared parameter file is switched to a fresh temporary file so
            // a definition with the original GUID can be created there. The finally block restores
            // the previous path, or an empty string if there was none, and deletes the temporary
            // file, also on the early returns.
            originalSharedFile = application.SharedParametersFilename;
            tempSharedFile = Path.Combine(Path.GetTempPath(), string.Format(StringTable.LookupString975(), Guid.NewGuid()));
            WriteTemporarySharedParameterFile(tempSharedFile);
            application.SharedParametersFilename = tempSharedFile;

            var file = application.OpenSharedParameterFile();
            if (file is null) return false;

            var group = file.Groups.Create(StringTable.LookupString976());
            var options = new ExternalDefinitionCreationOptions(name, type) { GUID = item.Guid };
            if (@group.Definitions.Create(options) is not ExternalDefinition external) return false;

            return TryInsertBinding(bindings, external, binding, item.GetGroupTypeId());
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception, null, StringTable.LookupString974(), 491, StringTable.LookupString969());
            return false;
        }
        finally
        {
            try { application.SharedParametersFilename = originalSharedFile ?? string.Empty; }
            catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString974(), 502, StringTable.LookupString969()); }
            if (tempSharedFile != null)
            {
                try { File.Delete(tempSharedFile); }
                catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString974(), 514, StringTable.LookupString969()); }
            }
        }
    }

    private static void WriteTemporarySharedParameterFile(string path)
    {
        // Writes five string-table lines, each followed by a newline. File.WriteAllText creates or
        // overwrites the file.
        var contents =
            StringTable.LookupString977() + Environment.NewLine +
            StringTable.LookupString978() + Environment.NewLine +
            StringTable.LookupString979() + Environment.NewLine +
            StringTable.LookupString980() + Environment.NewLine +
            StringTable.LookupString981() + Environment.NewLine;
        File.WriteAllText(path, contents);
    }

    private static bool TryInsertBinding(BindingMap bindings, Definition definition, Binding binding, string? groupTypeId)
    {
        // Tries Insert and then ReInsert with the captured group, then the same two without a
        // group. Each failure is reported and the next variant tried. When the group id does not
        // convert, only the last two run.
        ForgeTypeId? groupType = ForgeTypeIdHelper.ToForgeTypeId(groupTypeId);
        if (groupType != null)
        {
            try { if (bindings.Insert(definition, binding, groupType)) return true; }
            catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString982(), 551, StringTable.LookupString969()); }

            try { if (bindings.ReInsert(definition, binding, groupType)) return true; }
            catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString982(), 562, StringTable.LookupString969()); }
        }

        try { if (bindings.Insert(definition, binding)) return true; }
        catch (Exception exception) { ErrorReporter.Report(exception, null, StringTable.LookupString982(), 574, StringTable.LookupString969()); }

        try { return bindings.ReInsert(definition, binding); }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception, null, StringTable.LookupString982(), 584, StringTable.LookupString969());
            return false;
        }
    }

    private static void Add(
        Dictionary<Guid, BindingSnapshot> output,
        Guid guid,
        long id,
        Binding? binding,
        Definition? definition
    )
    {
        // The first entry recorded for a GUID wins, which TryReadBindings relies on for its pass
        // order.
        if (output.ContainsKey(guid)) return;
        string? name = null;
        string? groupTypeId = null;
        try
        {
            name = definition?.Name;
            groupTypeId = ForgeTypeIdHelper.GetGroupTypeIdString(definition);
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception, null, StringTable.LookupString983(), 608, StringTable.LookupString969());
        }

        // A null or non-element binding is stored as an instance binding with no categories, which
        // InsertSharedParameters later skips.
        if (binding is not ElementBinding elementBinding)
        {
            var unbound = new BindingSnapshot { Guid = guid, Id = id, IsInstance = true, CategoryIds = Array.Empty<long>() };
            unbound.SetName(name);
            unbound.SetGroupTypeId(groupTypeId);
            output[guid] = unbound;
            return;
        }

        var categories = new List<long>();
        // If reading the categories fails partway, those collected so far are kept.
        try { foreach (Category category in elementBinding.Categories) categories.Add(ElementIdConverter.ToLongValue(category.Id)); }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception, null, StringTable.LookupString983(), 634, StringTable.LookupString969());
        }

        var snapshot = new BindingSnapshot
        {
            Guid = guid,
            Id = id,
            IsInstance = binding is InstanceBinding,
            CategoryIds = categories
        };
        snapshot.SetName(name);
        snapshot.SetGroupTypeId(groupTypeId);
        output[guid] = snapshot;
    }
}
