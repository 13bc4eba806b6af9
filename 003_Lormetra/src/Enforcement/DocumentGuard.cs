/*
 * Connects Revit application events to policy callbacks supplied by the caller, and turns detected
 * changes into enforcement. Initialize subscribes to document, Idling and failure events. The
 * Start methods install dynamic updaters, a dialog hook and family-load hooks, and each hook asks
 * stored predicates and callbacks what to do. Work requested during DocumentChanged is not done
 * inline: it goes into pending fields or the justification cache. Later Idling ticks then reinsert
 * shared parameter bindings with retries, post a command to dismiss modal UI, or show the
 * justification prompt. A change generation counter, raised on every DocumentChanged, links cached
 * justifications to the change that created them. Initialize must run before any hook is
 * installed, and Shutdown detaches them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Lormetra.ModelGuard.Core.Logging;
using Localization;

namespace Enforcement
{
    /// <summary>
    /// Bridges Revit's event hooks to the guard modules.
    /// </summary>
    public sealed partial class DocumentGuard : DocumentGuardBase
    {
        /// <summary>
        /// Maps the command keys given to RegisterCommandGuard to postable commands, compared
        /// ordinally. A key with no entry here gets no command binding, so its guards never fire.
        /// </summary>
        private static readonly Dictionary<string, PostableCommand> CommandKeyMap =
            new Dictionary<string, PostableCommand>(StringComparer.Ordinal)
            {
                [StringTable.LookupString963()] = (PostableCommand)33544,
                [StringTable.LookupString964()] = (PostableCommand)42645,
            };

        /// <summary>
        /// Collaborators from the constructor. _dialogs shows the justification prompt, _eventLog
        /// gets a record for each justified entry, _authorizer supplies the user name in that
        /// record, and _localization resolves the fallback message keys.
        /// </summary>
        private DialogBase _dialogs;
        private IEventLog _eventLog;
        private IAuthorizationService _authorizer;
        private ILocalizationService _localization;

        /// <summary>
        /// Pairs of (id, handler) kept in registration order. Duplicate ids are kept as separate
        /// entries, and GetHandlers hands out this same list.
        /// </summary>
        private readonly List<(string Id, Func<ChangeContext, PolicyDetection?> Handler)> _handlers;
        /// <summary>
        /// Called for each opened or created document, and again for every open document when the
        /// UI initializer's first Idling runs. A handler can therefore see the same document more
        /// than once.
        /// </summary>
        private readonly List<Action<object>> _documentOpenedHandlers;
        /// <summary>
        /// Pairs of (policy id, command key). Several policies may share one key: the key gets a
        /// single binding, and each matching guard is raised in list order.
        /// </summary>
        private readonly List<(string Id, string CommandKey)> _commandGuards;
        /// <summary>
        /// Bindings created by InstallCommandBindings. They are only cleared from this list;
        /// removal goes through the command id on _uiApplication.
        /// </summary>
        private readonly List<AddInCommandBinding> _commandBindings;

        /// <summary>
        /// Set by Initialize. While it is null, the queueing, justification and Start methods
        /// return early or only store their delegates.
        /// </summary>
        private UIControlledApplication? _application;
        /// <summary>
        /// Captured from the sender of the first Idling after AttachUiInitializer.
        /// RemoveCommandBindings needs it to detach bindings from the host.
        /// </summary>
        private UIApplication? _uiApplication;

        // State carried from a change to the Idling handler that enforces it.
        private Document? _pendingUndoDocument;
        /// <summary>
        /// Value of _changeGeneration when the enforcement was queued, but only if queued from
        /// inside DocumentChanged. OnIdling uses it to drop justifications added by that same
        /// change once a dismissal command has been posted.
        /// </summary>
        private long? _pendingUndoGeneration;
        private string? _pendingMessageTitle;
        private string? _pendingMessageBody;
        /// <summary>
        /// Snapshots to reinsert on the next Idling. While this list is non-empty,
        /// ShouldAllowSharedParam allows the pending document, so the watchers do not report the
        /// same removal twice.
        /// </summary>
        private IReadOnlyList<BindingSnapshot>? _pendingRestoreBindings;
        /// <summary>
        /// Kept so Shutdown can unsubscribe the exact delegate instance that Initialize added.
        /// </summary>
        private EventHandler<IdlingEventArgs>? _idlingUndoHandler;
        /// <summary>
        /// Set by EnforcePending and consumed by OnIdling. While it is true, OnJustificationIdling
        /// holds prompts back so the enforcement runs first.
        /// </summary>
        private bool _enforcePending;

        private EventHandler<IdlingEventArgs>? _idlingRestoreRetryHandler;
        /// <summary>
        /// Holds at most one outstanding restore retry. Scheduling another one replaces it, and the
        /// replaced retry is dropped.
        /// </summary>
        private RestoreRetry? _pendingRestoreRetry;

        /// <summary>
        /// Justifications that still need a prompt, keyed by document and policy id. Documents
        /// count as equal when Document.Equals holds.
        /// </summary>
        private readonly DocumentCache<Document, JustificationEntry> _justifications;
        private EventHandler<IdlingEventArgs>? _idlingJustificationHandler;

        /// <summary>
        /// Raised before subscribers run on every DocumentChanged, whatever the outcome, and never
        /// reset. It groups justifications by the change that produced them.
        /// </summary>
        private long _changeGeneration;
        /// <summary>
        /// True only while DocumentChanged subscribers run. Work queued at that time is tagged with
        /// the current generation, and work queued at other times gets no generation.
        /// </summary>
        private bool _inDocumentChanged;
        /// <summary>
        /// Set after a dismissal command is posted. With no enforcement pending,
        /// OnJustificationIdling skips exactly one tick and then clears it, so the prompt does not
        /// compete with the posted command.
        /// </summary>
        private bool _promptsDeferred;
        /// <summary>
        /// Re-entrancy guard. It is set around PromptPendingJustifications and reset in finally, so
        /// a second Idling cannot start another prompt while one is running.
        /// </summary>
        private bool _prompting;

        private bool _commandBindingsInstalled;
        /// <summary>
        /// Exists only between a successful StartDimensionUpdater and StopDimensionUpdater. The
        /// updater reads the delegates below through wrapper methods, so replacing them takes
        /// effect without registering again.
        /// </summary>
        private DimensionUpdater? _dimensionUpdater;
        private Func<bool>? _dimensionStrictBlockEnabled;
        private Func<bool>? _dimensionJustifyEnabled;
        private Action<object>? _dimensionCleared;
        private Action<object, IReadOnlyList<object>>? _dimensionJustifyDetected;

        /// <summary>
        /// Same pattern as the dimension fields: the updater reads these delegates through
        /// wrappers, and Stop clears all of them.
        /// </summary>
        private LevelGridDeletionUpdater? _levelsGridsUpdater;
        private Func<bool>? _levelsGridsStrictBlockEnabled;
        private Func<bool>? _levelsGridsJustifyEnabled;
        private Action<object, IReadOnlyList<object>>? _levelsGridsStrictBlocked;
        private Action<object, IReadOnlyList<object>>? _levelsGridsJustifyDetected;

        /// <summary>
        /// Same pattern for the link and import updater, which reacts only to deletions.
        /// </summary>
        private LinkedElementUpdater? _rvtCadLinksUpdater;
        private Func<bool>? _rvtCadLinksStrictBlockEnabled;
        private Func<bool>? _rvtCadLinksJustifyEnabled;
        private Action<object, IReadOnlyList<object>>? _rvtCadLinksStrictBlocked;
        private Action<object, IReadOnlyList<object>>? _rvtCadLinksJustifyDetected;

        /// <summary>
        /// Callback that receives the document and the bindings collected from it. While it is
        /// null, the candidate watcher does nothing.
        /// </summary>
        private Action<object, IReadOnlyList<object>>? _sharedParamDeleted;
        private Func<bool>? _sharedParamStrictBlockEnabled;
        private Func<bool>? _sharedParamJustifyEnabled;
        private Func<bool>? _sharedParamTryJustifyOnDeleteDialog;
        private Action? _sharedParamStrictBlockDialogCancelled;
        private Action<string>? _sharedParamRestoreFailed;
        /// <summary>
        /// Document queued by OnDocumentRecheckRequested. The recheck Idling handler checks it once
        /// and clears it, and a later request replaces an earlier one that has not run yet.
        /// </summary>
        private Document? _sharedParamRecheckDocument;
        private EventHandler<IdlingEventArgs>? _idlingSharedParamRecheckHandler;
        private EventHandler<IdlingEventArgs>? _idlingSharedParamWatchHandler;
        private EventHandler<DialogBoxShowingEventArgs>? _sharedParamDialogHandler;
        // True while a committed change is waiting for its Idling enforcement.
        private bool _sharedParamEnforcementPending;
        /// <summary>
        /// True only when the delete dialog was accepted on the justify path. Outside code reads it
        /// through IsSharedParamJustifyGranted and clears it through ResetSharedParamJustify.
        /// </summary>
        private bool _sharedParamJustifyGranted;
        /// <summary>
        /// Makes sure the strict-block cancellation callback fires at most once for each dialog
        /// this class cancelled. NotifyStrictBlockDialogCancelled clears it before it invokes the
        /// callback.
        /// </summary>
        private bool _pendingStrictBlockDialogNotify;
        /// <summary>
        /// Document that the dialog-verify Idling pass should examine. It can be null when no
        /// active document was found at dialog time.
        /// </summary>
        private Document? _sharedParamDialogVerifyDocument;
        private bool _sharedParamDialogVerifyPending;
        private EventHandler<IdlingEventArgs>? _idlingSharedParamDialogVerifyHandler;

        private Func<bool>? _loadFamilyStrictBlockEnabled;
        private Func<bool>? _loadFamilyJustifyEnabled;
        /// <summary>
        /// Approval test for a family path. When it returns true, the load goes ahead without a
        /// block and without a justification request.
        /// </summary>
        private Func<string, bool>? _loadFamilyIsPathApproved;
        private Action<string, string>? _loadFamilyStrictBlocked;
        private Action<object, string, string>? _loadFamilyJustifyDetected;
        /// <summary>
        /// Prevents adding the family-loading handlers twice when StartLoadFamilyGuard is called
        /// more than once.
        /// </summary>
        private bool _loadFamilyEventsHooked;
        /// <summary>
        /// Carries a justify-mode load from FamilyLoadingIntoDocument to FamilyLoadedIntoDocument,
        /// which only acts when the documents match.
        /// </summary>
        private Document? _pendingLoadFamilyJustifyDocument;
        private string? _pendingLoadFamilyJustifyPath;
        private string? _pendingLoadFamilyJustifyName;

        /// <summary>
        /// Raised inside OnDocumentChanged. Subscribers that call QueuePendingEnforcement or
        /// RequestJustification during it get the current change generation attached.
        /// </summary>
        public event EventHandler<ChangeContext>? DocumentChanged;

        /// <summary>
        /// Raised once for each guard whose key matches the command that is about to run. The first
        /// subscriber that sets Cancel stops the loop and cancels the command.
        /// </summary>
        public event EventHandler<CommandGuardArgs>? CommandGuarding;

        /// <summary>
        /// Only stores collaborators and creates empty collections. No host event is touched until
        /// Initialize.
        /// </summary>
        public DocumentGuard(
            DialogBase dialogs,
            IEventLog eventLog,
            IAuthorizationService authorizer,
            ILocalizationService localization)
        {
            _dialogs = dialogs;
            _eventLog = eventLog;
            _authorizer = authorizer;
            _localization = localization;
            _handlers = new List<(string Id, Func<ChangeContext, PolicyDetection?> Handler)>();
            _documentOpenedHandlers = new List<Action<object>>();
            _commandGuards = new List<(string Id, string CommandKey)>();
            _commandBindings = new List<AddInCommandBinding>();
            // The cache compares document keys with Document.Equals rather than by reference.
            _justifications = new DocumentCache<Document, JustificationEntry>(
                (first, second) => first.Equals(second));
        }

        /// <summary>
        /// Subscribes to the host events. Three independent Idling handlers are added, and each
        /// acts only on its own pending state, so their order within one tick does not matter.
        /// </summary>
        public void Initialize(UIControlledApplication application)
        {
            _application = application;
            application.ControlledApplication.DocumentChanged += OnDocumentChanged;
            application.ControlledApplication.DocumentOpened += OnDocumentOpened;
            application.ControlledApplication.DocumentCreated += OnDocumentCreated;
            _idlingUndoHandler = OnIdling;
            application.Idling += _idlingUndoHandler;
            _idlingJustificationHandler = OnJustificationIdling;
            application.Idling += _idlingJustificationHandler;
            _idlingRestoreRetryHandler = OnRestoreRetryIdling;
            application.Idling += _idlingRestoreRetryHandler;
            application.ControlledApplication.FailuresProcessing += OnFailuresProcessing;
        }

        /// <summary>
        /// Detaches the handlers from the Revit host and removes installed command bindings.
        /// </summary>
        public void Shutdown()
        {
            // Each feature is stopped first. This also detaches the shared-parameter Idling and
            // dialog handlers and sets their fields to null, so the checks further down find
            // nothing left to remove.
            StopDimensionUpdater();
            StopLevelsGridsUpdater();
            StopRvtCadLinksUpdater();
            StopSharedParamGuard();
            StopLoadFamilyGuard();
            if (_application is not null)
            {
                if (_idlingUndoHandler is not null)
                {
                    _application.Idling -= _idlingUndoHandler;
                }
                if (_idlingJustificationHandler is not null)
                {
                    _application.Idling -= _idlingJustificationHandler;
                }
                if (_idlingRestoreRetryHandler is not null)
                {
                    _application.Idling -= _idlingRestoreRetryHandler;
                }
                if (_idlingSharedParamRecheckHandler is not null)
                {
                    _application.Idling -= _idlingSharedParamRecheckHandler;
                }
                if (_idlingSharedParamDialogVerifyHandler is not null)
                {
                    _application.Idling -= _idlingSharedParamDialogVerifyHandler;
                }
                _application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
                _application.ControlledApplication.DocumentOpened -= OnDocumentOpened;
                _application.ControlledApplication.DocumentCreated -= OnDocumentCreated;
                _application.ControlledApplication.FailuresProcessing -= OnFailuresProcessing;
            }
            // Runs even when _application is null. Without a captured UIApplication it only clears
            // the local list and the installed flag.
            RemoveCommandBindings();
        }

        /// <summary>
        /// Appends the pair without checking for a duplicate id.
        /// </summary>
        public void RegisterHandler(string id, Func<ChangeContext, PolicyDetection?> handler)
        {
            _handlers.Add((id, handler));
        }

        public void RegisterDocumentOpenedHandler(Action<object> handler)
        {
            _documentOpenedHandlers.Add(handler);
        }

        /// <summary>
        /// Must be called before the UI initializer's first Idling. InstallCommandBindings runs
        /// once, so guards added later get no binding.
        /// </summary>
        public void RegisterCommandGuard(string id, string commandKey)
        {
            _commandGuards.Add((id, commandKey));
        }

        /// <summary>
        /// Returns the live list, not a copy, so handlers registered later are visible through the
        /// returned reference.
        /// </summary>
        public IReadOnlyList<(string Id, Func<ChangeContext, PolicyDetection?> Handler)> GetHandlers()
        {
            return _handlers;
        }

        /// <summary>
        /// Shows the message at once. QueueMessage instead waits for the next Idling.
        /// </summary>
        public void ShowMessage(string title, string message)
        {
            MessageDialog.ShowMessage(title, message);
        }

        private string Localize(string key)
        {
            return _localization.Localize(key);
        }

        /// <summary>
        /// Overwrites any queued message that has not been shown yet. The message is shown by
        /// OnIdling on the next Idling tick, and it is dropped if Initialize never ran.
        /// </summary>
        public void QueueMessage(string title, string body)
        {
            if (_application is null)
            {
                return;
            }
            _pendingMessageTitle = title;
            _pendingMessageBody = body;
            EnforcePending();
        }

        /// <summary>
        /// Records what OnIdling should enforce on the next tick. A second call before that tick
        /// replaces the document, generation and snapshots from the first one.
        /// </summary>
        public void QueuePendingEnforcement(
            ChangeContext context,
            string? title,
            string? body,
            object? enforcementPayload = null)
        {
            if (_application is null)
            {
                return;
            }
            // A context whose Document is not a Revit Document leaves the pending document null,
            // and OnIdling then only shows the message.
            _pendingUndoDocument = context.Document as Document;
            // The generation is recorded only when this call happens inside DocumentChanged.
            // Otherwise there is nothing to match justifications against later.
            _pendingUndoGeneration = _inDocumentChanged ? _changeGeneration : (long?)null;
            _pendingRestoreBindings = ToBindingSnapshots(enforcementPayload);
            IReadOnlyList<BindingSnapshot>? bindings = _pendingRestoreBindings;
            // Non-empty snapshots mark shared-parameter enforcement as pending, so
            // ShouldAllowSharedParam allows the document until a restore or justification
            // completes.
            if (bindings is not null && bindings.Count > 0)
            {
                _sharedParamEnforcementPending = true;
            }
            // Title and body are taken only as a pair. If either is blank, any message queued
            // earlier stays in place.
            if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(body))
            {
                _pendingMessageTitle = title;
                _pendingMessageBody = body;
            }
            EnforcePending();
        }

        /// <summary>
        /// True while the cache holds an entry for this policy and document. Anything that is not a
        /// Document is looked up under a null key.
        /// </summary>
        public bool IsJustified(string policyId, object? document)
        {
            return _justifications.TryGet(policyId, document as Document, out _);
        }

        /// <summary>
        /// False when either argument is not a Document, including when both are null. Otherwise
        /// reference identity or Document.Equals decides.
        /// </summary>
        public bool AreSameDocument(object? firstDocument, object? secondDocument)
        {
            return firstDocument is Document first &&
                secondDocument is Document second &&
                (ReferenceEquals(first, second) || first.Equals(second));
        }

        /// <summary>
        /// Adds an entry for the justification prompt shown on a later Idling. A second request for
        /// the same policy and document only merges element ids and snapshots into the existing
        /// entry, so its title, body and callback are ignored.
        /// </summary>
        public void RequestJustification(
            ChangeContext context,
            string policyId,
            string policyMode,
            string title,
            string body,
            int elementCount,
            bool accepted,
            string? details,
            JustificationAction resultAction,
            Action<string> callback,
            object? enforcementPayload = null,
            bool pinned = false)
        {
            if (_application is null)
            {
                return;
            }
            Document? document = context.Document as Document;
            if (_justifications.TryGet(policyId, document, out JustificationEntry existing))
            {
                MergePayload(existing, enforcementPayload);
                return;
            }
            IReadOnlyList<BindingSnapshot>? snapshots = ToBindingSnapshots(enforcementPayload);
            // Requests for the policy id returned by StringTable.Text104(), or requests that carry
            // binding snapshots, mark shared-parameter enforcement as pending at once. This keeps
            // the shared-parameter watchers quiet while the prompt waits.
            bool isSharedParamPolicy = string.Equals(policyId, StringTable.Text104(), StringComparison.Ordinal);
            if (isSharedParamPolicy || (snapshots is not null && snapshots.Count > 0))
            {
                _sharedParamEnforcementPending = true;
            }
            JustificationEntry entry = new JustificationEntry
            {
                Document = document,
                PolicyId = policyId,
                PolicyMode = policyMode,
                Title = title,
                Body = body,
                ElementCount = accepted ? elementCount : 0,
                WasAccepted = accepted,
                Details = details,
                ResultAction = resultAction,
                Callback = callback,
            };
            entry.SetElementIds(ToElementIds(enforcementPayload));
            entry.Snapshots = snapshots;
            // Entries for that policy, or entries with snapshots, are passed as not evictable. All
            // other entries are passed as evictable.
            bool evictable = !isSharedParamPolicy && !(snapshots is not null && snapshots.Count > 0);
            // A pinned entry is stored without a change generation, so RemoveByGeneration in
            // OnIdling or EnforceRejection does not match it.
            if (pinned)
            {
                _justifications.AddPinned(entry, document, policyId, evictable);
                return;
            }
            // Only requests made inside DocumentChanged get the generation. This lets a later
            // rollback or dismissal remove exactly the entries that change produced.
            long? generation = _inDocumentChanged ? _changeGeneration : (long?)null;
            _justifications.AddWithGeneration(entry, document, policyId, generation, evictable);
        }

        /// <summary>
        /// Adds a one-shot Idling handler, because the UIApplication needed for command bindings is
        /// only reachable as that event's sender.
        /// </summary>
        public void AttachUiInitializer()
        {
            if (_application is null)
            {
                return;
            }
            // Declared first and assigned after, so the lambda can refer to itself when it
            // unsubscribes.
            EventHandler<IdlingEventArgs>? handler = null;
            handler = (sender, e) =>
            {
                if (_application is not null && handler is not null)
                {
                    // Unsubscribes before doing any work, so the initializer runs only once even
                    // if a later step throws.
                    _application.Idling -= handler;
                }
                if (sender is not UIApplication uiApplication)
                {
                    return;
                }
                _uiApplication = uiApplication;
                InstallCommandBindings(uiApplication);
                // Replays the open notification for every document that is already open, since
                // those documents may have opened before any handler was registered.
                foreach (Document document in uiApplication.Application.Documents)
                {
                    NotifyDocumentOpened(document);
                }
            };
            _application.Idling += handler;
        }

        /// <summary>
        /// The delegates are replaced on every call. A repeated call only swaps the callbacks and
        /// keeps the updater that is already registered.
        /// </summary>
        public void StartDimensionUpdater(
            Func<bool> isStrictBlockEnabled,
            Func<bool> isJustifyEnabled,
            Action<object> onCleared,
            Action<object, IReadOnlyList<object>> onJustifyDetected)
        {
            _dimensionStrictBlockEnabled = isStrictBlockEnabled;
            _dimensionJustifyEnabled = isJustifyEnabled;
            _dimensionCleared = onCleared;
            _dimensionJustifyDetected = onJustifyDetected;
            if (_application is null || _dimensionUpdater is not null)
            {
                return;
            }
            AddInId addInId = _application.ActiveAddInId;
            _dimensionUpdater = new DimensionUpdater(
                addInId,
                IsDimensionStrictBlockEnabled,
                IsDimensionJustifyEnabled,
                OnDimensionCleared,
                OnDimensionJustifyDetected);
            // The second argument registers the updater as optional in the Revit updater registry.
            UpdaterRegistry.RegisterUpdater(_dimensionUpdater, true);
            // The trigger fires on any kind of change to elements in the dimensions category.
            UpdaterRegistry.AddTrigger(
                _dimensionUpdater.GetUpdaterId(),
                new ElementCategoryFilter(BuiltInCategory.OST_Dimensions),
                Element.GetChangeTypeAny());
        }

        /// <summary>
        /// Registry failures are reported, but the fields are cleared anyway, so a later Start
        /// builds and registers a fresh updater.
        /// </summary>
        public void StopDimensionUpdater()
        {
            if (_dimensionUpdater is null)
            {
                return;
            }
            try
            {
                UpdaterRegistry.RemoveAllTriggers(_dimensionUpdater.GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(_dimensionUpdater.GetUpdaterId());
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            _dimensionUpdater = null;
            _dimensionStrictBlockEnabled = null;
            _dimensionJustifyEnabled = null;
            _dimensionCleared = null;
            _dimensionJustifyDetected = null;
        }

        /// <summary>
        /// Same delegate swapping as StartDimensionUpdater. The updater is registered only once per
        /// Start and Stop cycle.
        /// </summary>
        public void StartLevelsGridsUpdater(
            Func<bool> isStrictBlockEnabled,
            Func<bool> isJustifyEnabled,
            Action<object, IReadOnlyList<object>> onStrictBlocked,
            Action<object, IReadOnlyList<object>> onJustifyDetected)
        {
            _levelsGridsStrictBlockEnabled = isStrictBlockEnabled;
            _levelsGridsJustifyEnabled = isJustifyEnabled;
            _levelsGridsStrictBlocked = onStrictBlocked;
            _levelsGridsJustifyDetected = onJustifyDetected;
            if (_application is null || _levelsGridsUpdater is not null)
            {
                return;
            }
            AddInId addInId = _application.ActiveAddInId;
            _levelsGridsUpdater = new LevelGridDeletionUpdater(
                addInId,
                IsLevelsGridsStrictBlockEnabled,
                IsLevelsGridsJustifyEnabled,
                OnLevelsGridsStrictBlocked,
                OnLevelsGridsJustifyDetected);
            // Triggers cover both adding and deleting Level and Grid elements, four triggers on
            // one updater id.
            UpdaterRegistry.RegisterUpdater(_levelsGridsUpdater, true);
            ChangeType deletion = Element.GetChangeTypeElementDeletion();
            UpdaterId updaterId = _levelsGridsUpdater.GetUpdaterId();
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(Level)), deletion);
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(Grid)), deletion);
            ChangeType addition = Element.GetChangeTypeElementAddition();
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(Level)), addition);
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(Grid)), addition);
        }

        public void StopLevelsGridsUpdater()
        {
            if (_levelsGridsUpdater is null)
            {
                return;
            }
            try
            {
                UpdaterRegistry.RemoveAllTriggers(_levelsGridsUpdater.GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(_levelsGridsUpdater.GetUpdaterId());
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            _levelsGridsUpdater = null;
            _levelsGridsStrictBlockEnabled = null;
            _levelsGridsJustifyEnabled = null;
            _levelsGridsStrictBlocked = null;
            _levelsGridsJustifyDetected = null;
        }

        /// <summary>
        /// If any failure message uses a definition owned by the level and grid updater or the link
        /// updater, the whole transaction is rolled back and its failures are cleared after the
        /// rollback. Other failures are left to normal processing.
        /// </summary>
        private void OnFailuresProcessing(object? sender, FailuresProcessingEventArgs e)
        {
            try
            {
                FailuresAccessor accessor = e.GetFailuresAccessor();
                if (!accessor.GetFailureMessages().Any(IsGuardFailure))
                {
                    return;
                }
                FailureHandlingOptions options = accessor.GetFailureHandlingOptions();
                options.SetClearAfterRollback(true);
                accessor.SetFailureHandlingOptions(options);
                e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
        }

        /// <summary>
        /// Matches by the Guid of the failure definition, because the accessor's definition id is a
        /// separate object from the one the updater returns.
        /// </summary>
        private static bool IsGuardFailure(FailureMessageAccessor accessor)
        {
            Guid definitionGuid = accessor.GetFailureDefinitionId().Guid;
            return definitionGuid == LevelGridDeletionUpdater.GetFailureDefinitionId().Guid ||
                definitionGuid == LinkedElementUpdater.GetFailureDefinitionId().Guid;
        }

        /// <summary>
        /// Reacts only to deletions: Revit link instances and types, CAD link types and import
        /// instances.
        /// </summary>
        public void StartRvtCadLinksUpdater(
            Func<bool> isStrictBlockEnabled,
            Func<bool> isJustifyEnabled,
            Action<object, IReadOnlyList<object>> onStrictBlocked,
            Action<object, IReadOnlyList<object>> onJustifyDetected)
        {
            _rvtCadLinksStrictBlockEnabled = isStrictBlockEnabled;
            _rvtCadLinksJustifyEnabled = isJustifyEnabled;
            _rvtCadLinksStrictBlocked = onStrictBlocked;
            _rvtCadLinksJustifyDetected = onJustifyDetected;
            if (_application is null || _rvtCadLinksUpdater is not null)
            {
                return;
            }
            AddInId addInId = _application.ActiveAddInId;
            _rvtCadLinksUpdater = new LinkedElementUpdater(
                addInId,
                IsRvtCadLinksStrictBlockEnabled,
                IsRvtCadLinksJustifyEnabled,
                OnRvtCadLinksStrictBlocked,
                OnRvtCadLinksJustifyDetected);
            UpdaterRegistry.RegisterUpdater(_rvtCadLinksUpdater, true);
            ChangeType deletion = Element.GetChangeTypeElementDeletion();
            UpdaterId updaterId = _rvtCadLinksUpdater.GetUpdaterId();
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(RevitLinkInstance)), deletion);
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(RevitLinkType)), deletion);
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(CADLinkType)), deletion);
            UpdaterRegistry.AddTrigger(updaterId, new ElementClassFilter(typeof(ImportInstance)), deletion);
        }

        public void StopRvtCadLinksUpdater()
        {
            if (_rvtCadLinksUpdater is null)
            {
                return;
            }
            try
            {
                UpdaterRegistry.RemoveAllTriggers(_rvtCadLinksUpdater.GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(_rvtCadLinksUpdater.GetUpdaterId());
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            _rvtCadLinksUpdater = null;
            _rvtCadLinksStrictBlockEnabled = null;
            _rvtCadLinksJustifyEnabled = null;
            _rvtCadLinksStrictBlocked = null;
            _rvtCadLinksJustifyDetected = null;
        }

        /// <summary>
        /// Stores the callbacks, then installs the three Idling handlers and the dialog hook. Each
        /// is installed only once, and only after Initialize.
        /// </summary>
        public void StartSharedParamGuard(
            Func<bool> isStrictBlockEnabled,
            Action onStrictBlockDialogCancelled,
            Action<object, IReadOnlyList<object>> onDeleted,
            Action<string>? onStrictBlockRestoreFailed = null,
            Func<bool>? isJustifyEnabled = null,
            Func<bool>? tryJustifyOnDeleteDialog = null)
        {
            _sharedParamStrictBlockEnabled = isStrictBlockEnabled;
            _sharedParamStrictBlockDialogCancelled = onStrictBlockDialogCancelled;
            _sharedParamDeleted = onDeleted;
            _sharedParamRestoreFailed = onStrictBlockRestoreFailed;
            _sharedParamJustifyEnabled = isJustifyEnabled;
            _sharedParamTryJustifyOnDeleteDialog = tryJustifyOnDeleteDialog;
            ArmSharedParameterIdling();
            HookSharedParameterDialog();
        }

        /// <summary>
        /// Clears every callback and flag even when Initialize never ran. Host handlers are
        /// detached only when an application is known.
        /// </summary>
        public void StopSharedParamGuard()
        {
            _sharedParamDeleted = null;
            _sharedParamStrictBlockEnabled = null;
            _sharedParamJustifyEnabled = null;
            _sharedParamTryJustifyOnDeleteDialog = null;
            _sharedParamStrictBlockDialogCancelled = null;
            _sharedParamRestoreFailed = null;
            _sharedParamEnforcementPending = false;
            _sharedParamJustifyGranted = false;
            _pendingStrictBlockDialogNotify = false;
            _sharedParamRecheckDocument = null;
            _sharedParamDialogVerifyDocument = null;
            _sharedParamDialogVerifyPending = false;
            if (_application is null)
            {
                return;
            }
            if (_sharedParamDialogHandler is not null)
            {
                _application.DialogBoxShowing -= _sharedParamDialogHandler;
                _sharedParamDialogHandler = null;
            }
            if (_idlingSharedParamWatchHandler is not null)
            {
                _application.Idling -= _idlingSharedParamWatchHandler;
                _idlingSharedParamWatchHandler = null;
            }
            if (_idlingSharedParamRecheckHandler is not null)
            {
                _application.Idling -= _idlingSharedParamRecheckHandler;
                _idlingSharedParamRecheckHandler = null;
            }
            if (_idlingSharedParamDialogVerifyHandler is not null)
            {
                _application.Idling -= _idlingSharedParamDialogVerifyHandler;
                _idlingSharedParamDialogVerifyHandler = null;
            }
        }

        /// <summary>
        /// For project documents, calls SharedParameterSync.ResetBindings, the same call made after
        /// a restore or justification finishes. Family documents are ignored.
        /// </summary>
        public void OnDocumentActivated(object document)
        {
            if (document is Document activated && !activated.IsFamilyDocument)
            {
                SharedParameterSync.ResetBindings(activated);
            }
        }

        /// <summary>
        /// Queues a single check for the next Idling. A later request replaces an earlier one that
        /// has not run, and family documents are ignored.
        /// </summary>
        public void OnDocumentRecheckRequested(object document)
        {
            if (_application is null)
            {
                return;
            }
            if (document is Document recheck && !recheck.IsFamilyDocument)
            {
                _sharedParamRecheckDocument = recheck;
            }
        }

        /// <summary>
        /// Checks three things in order: the enforcement-pending flag, a justification for the
        /// policy, and a queued restore. For example, with snapshots queued for document A and a
        /// call for document B, it returns false; with a null document it returns true.
        /// </summary>
        public bool ShouldAllowSharedParam(object? document)
        {
            if (_sharedParamEnforcementPending)
            {
                return true;
            }
            if (IsJustified(StringTable.Text104(), document))
            {
                return true;
            }
            IReadOnlyList<BindingSnapshot>? pending = _pendingRestoreBindings;
            if (pending is not null && pending.Count > 0)
            {
                // With snapshots queued but no document known on one side, the check allows rather
                // than risk reporting the same removal again.
                if (document is null || _pendingUndoDocument is null)
                {
                    return true;
                }
                return ReferenceEquals(_pendingUndoDocument, document) ||
                    _pendingUndoDocument.Equals(document as Document);
            }
            return false;
        }

        public void ClearSharedParamEnforcement()
        {
            _sharedParamEnforcementPending = false;
        }

        public bool IsSharedParamJustifyGranted()
        {
            return _sharedParamJustifyGranted;
        }

        public void ResetSharedParamJustify()
        {
            _sharedParamJustifyGranted = false;
        }

        /// <summary>
        /// The delegates are replaced on each call, while the two family events are subscribed only
        /// once.
        /// </summary>
        public void StartLoadFamilyGuard(
            Func<bool> isStrictBlockEnabled,
            Func<bool> isJustifyEnabled,
            Func<string, bool> isPathApproved,
            Action<string, string> onStrictBlocked,
            Action<object, string, string> onJustifyDetected)
        {
            _loadFamilyStrictBlockEnabled = isStrictBlockEnabled;
            _loadFamilyJustifyEnabled = isJustifyEnabled;
            _loadFamilyIsPathApproved = isPathApproved;
            _loadFamilyStrictBlocked = onStrictBlocked;
            _loadFamilyJustifyDetected = onJustifyDetected;
            if (_application is null || _loadFamilyEventsHooked)
            {
                return;
            }
            _application.ControlledApplication.FamilyLoadingIntoDocument += OnLoadFamilyLoading;
            _application.ControlledApplication.FamilyLoadedIntoDocument += OnLoadFamilyLoaded;
            _loadFamilyEventsHooked = true;
        }

        public void StopLoadFamilyGuard()
        {
            _loadFamilyStrictBlockEnabled = null;
            _loadFamilyJustifyEnabled = null;
            _loadFamilyIsPathApproved = null;
            _loadFamilyStrictBlocked = null;
            _loadFamilyJustifyDetected = null;
            CompleteLoadFamilyProtection();
            if (_application is null || !_loadFamilyEventsHooked)
            {
                return;
            }
            _application.ControlledApplication.FamilyLoadingIntoDocument -= OnLoadFamilyLoading;
            _application.ControlledApplication.FamilyLoadedIntoDocument -= OnLoadFamilyLoaded;
            _loadFamilyEventsHooked = false;
        }

        /// <summary>
        /// Order of checks: both modes off does nothing, an approved path lets the load proceed,
        /// strict mode cancels the load and reports it, and justify mode remembers the load for the
        /// loaded event. The path check runs in either mode.
        /// </summary>
        private void OnLoadFamilyLoading(object? sender, FamilyLoadingIntoDocumentEventArgs e)
        {
            bool strictBlock = _loadFamilyStrictBlockEnabled?.Invoke() ?? false;
            bool justify = _loadFamilyJustifyEnabled?.Invoke() ?? false;
            if (!strictBlock && !justify)
            {
                return;
            }
            // Missing path or name values become empty strings, so the approval test and the
            // callbacks never receive null.
            string familyPath = e.FamilyPath ?? string.Empty;
            string familyName = e.FamilyName ?? string.Empty;

            if (_loadFamilyIsPathApproved?.Invoke(familyPath) ?? false)
            {
                CompleteLoadFamilyProtection();
                return;
            }

            if (strictBlock)
            {
                // Pending justify state is cleared before cancelling, so a later loaded event
                // cannot match a load that was refused.
                CompleteLoadFamilyProtection();
                e.Cancel();
                _loadFamilyStrictBlocked?.Invoke(familyPath, familyName);
                return;
            }

            _pendingLoadFamilyJustifyDocument = e.Document;
            _pendingLoadFamilyJustifyPath = familyPath;
            _pendingLoadFamilyJustifyName = familyName;
        }

        /// <summary>
        /// Acts only when the loaded document matches the one remembered at loading time. It
        /// prefers the path and name captured then, and falls back to this event's values.
        /// </summary>
        private void OnLoadFamilyLoaded(object? sender, FamilyLoadedIntoDocumentEventArgs e)
        {
            if (_pendingLoadFamilyJustifyDocument is null)
            {
                return;
            }
            if (!_pendingLoadFamilyJustifyDocument.Equals(e.Document))
            {
                return;
            }
            string familyPath = _pendingLoadFamilyJustifyPath ?? e.FamilyPath ?? string.Empty;
            string familyName = _pendingLoadFamilyJustifyName ?? e.FamilyName ?? string.Empty;
            // The pending state is cleared before justify mode is checked again. The setting may
            // have changed between the two events, and the state must not carry over either way.
            CompleteLoadFamilyProtection();

            if (_loadFamilyJustifyEnabled?.Invoke() != true)
            {
                return;
            }

            _loadFamilyJustifyDetected?.Invoke(e.Document, familyPath, familyName);
        }

        private void CompleteLoadFamilyProtection()
        {
            _pendingLoadFamilyJustifyDocument = null;
            _pendingLoadFamilyJustifyPath = null;
            _pendingLoadFamilyJustifyName = null;
        }

        /// <summary>
        /// The three shared-parameter Idling handlers are installed together. Checking only the
        /// watch handler is enough because StopSharedParamGuard always detaches all three.
        /// </summary>
        private void ArmSharedParameterIdling()
        {
            if (_application is null || _idlingSharedParamWatchHandler is not null)
            {
                return;
            }
            _idlingSharedParamWatchHandler = OnSharedParameterCandidateIdling;
            _application.Idling += _idlingSharedParamWatchHandler;
            _idlingSharedParamRecheckHandler = OnSharedParameterRecheckIdling;
            _application.Idling += _idlingSharedParamRecheckHandler;
            _idlingSharedParamDialogVerifyHandler = OnSharedParameterDialogVerifyIdling;
            _application.Idling += _idlingSharedParamDialogVerifyHandler;
        }

        private void HookSharedParameterDialog()
        {
            if (_application is null || _sharedParamDialogHandler is not null)
            {
                return;
            }
            _sharedParamDialogHandler = OnDialogBoxShowing;
            _application.DialogBoxShowing += _sharedParamDialogHandler;
        }

        /// <summary>
        /// Acts only on dialogs recognised as shared parameter deletions. Strict mode wins: justify
        /// mode is considered only when strict blocking is off.
        /// </summary>
        private void OnDialogBoxShowing(object? sender, DialogBoxShowingEventArgs args)
        {
            if (!IsSharedParameterDeleteDialog(args))
            {
                return;
            }
            bool strictBlock = _sharedParamStrictBlockEnabled?.Invoke() ?? false;
            bool justify = !strictBlock && (_sharedParamJustifyEnabled?.Invoke() ?? false);
            if (!strictBlock && !justify)
            {
                return;
            }

            // The active document is captured while the dialog shows, because the verify pass runs
            // on a later Idling and may see a different active document.
            Document? interactionDocument = null;
            if (sender is UIApplication uiApplication)
            {
                interactionDocument = uiApplication.ActiveUIDocument?.Document;
            }

            if (justify)
            {
                HandleJustifyDialog(args);
                return;
            }

            // The follow-up runs only if a cancel result could be applied. The callback fires at
            // once, which clears the flag, so the verify pass's notify calls do nothing unless
            // something sets the flag again.
            if (!TryCancelRejectionDialog(args))
            {
                return;
            }
            _pendingStrictBlockDialogNotify = true;
            NotifyStrictBlockDialogCancelled();
            ArmSharedParameterDialogVerify(interactionDocument);
        }

        /// <summary>
        /// Asks the caller whether this deletion should go ahead with a justification, and treats
        /// an exception as no. The grant flag ends up true only when accepting the dialog
        /// succeeded; otherwise the dialog is cancelled.
        /// </summary>
        private void HandleJustifyDialog(DialogBoxShowingEventArgs args)
        {
            bool tryJustify = false;
            try
            {
                tryJustify = _sharedParamTryJustifyOnDeleteDialog?.Invoke() ?? false;
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                tryJustify = false;
            }
            if (tryJustify)
            {
                if (!TryAcceptRejectionDialog(args))
                {
                    _sharedParamJustifyGranted = false;
                    return;
                }
                _sharedParamJustifyGranted = true;
                return;
            }
            _sharedParamJustifyGranted = false;
            TryCancelRejectionDialog(args);
        }

        /// <summary>
        /// Tries result codes in a fixed order: 6, 6 again, then 1. Each exception is reported and
        /// the next code is tried. The last attempt's result is returned, or false if it throws.
        /// </summary>
        private static bool TryAcceptRejectionDialog(DialogBoxShowingEventArgs args)
        {
            try
            {
                if (args.OverrideResult(6))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            try
            {
                if (args.OverrideResult(6))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            try
            {
                return args.OverrideResult(1);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern with codes 7, 2, then 2 again, returning on the first override that reports
        /// success.
        /// </summary>
        private static bool TryCancelRejectionDialog(DialogBoxShowingEventArgs args)
        {
            try
            {
                if (args.OverrideResult(7))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            try
            {
                if (args.OverrideResult(2))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            try
            {
                return args.OverrideResult(2);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                return false;
            }
        }

        /// <summary>
        /// Only sets up a single check. The Idling handler consumes it and clears both fields
        /// before it does anything else.
        /// </summary>
        private void ArmSharedParameterDialogVerify(Document? document)
        {
            _sharedParamDialogVerifyDocument = document;
            _sharedParamDialogVerifyPending = true;
        }

        /// <summary>
        /// Runs once for each armed verify. If no project document was captured, it falls back to
        /// the active document. It then either accepts that deletion is allowed, passes any
        /// bindings it collects to the deletion callback, or reports the cancellation.
        /// </summary>
        private void OnSharedParameterDialogVerifyIdling(object? sender, IdlingEventArgs e)
        {
            if (!_sharedParamDialogVerifyPending)
            {
                return;
            }
            _sharedParamDialogVerifyPending = false;
            Document? document = _sharedParamDialogVerifyDocument;
            _sharedParamDialogVerifyDocument = null;
            if (document is null || document.IsFamilyDocument)
            {
                if (sender is UIApplication uiApplication)
                {
                    document = uiApplication.ActiveUIDocument?.Document;
                }
            }
            // With no project document to inspect, the cancellation is reported without looking
            // for bindings.
            if (document is null || document.IsFamilyDocument)
            {
                NotifyStrictBlockDialogCancelled();
                return;
            }
            // While deletion is allowed, the flag is cleared without a callback. The exception is
            // when no justification exists and no complete message is queued: then the
            // cancellation is still reported.
            if (ShouldAllowSharedParam(document))
            {
                if (_pendingStrictBlockDialogNotify && !IsJustified(StringTable.Text104(), document))
                {
                    if (string.IsNullOrWhiteSpace(_pendingMessageTitle) || string.IsNullOrWhiteSpace(_pendingMessageBody))
                    {
                        NotifyStrictBlockDialogCancelled();
                        return;
                    }
                }
                _pendingStrictBlockDialogNotify = false;
                return;
            }
            IReadOnlyList<BindingSnapshot>? deleted = null;
            try
            {
                deleted = SharedParameterSync.CollectBindings(document, false);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            // Bindings reported by CollectBindings go to the deletion callback with enforcement
            // marked pending. The mark is removed if the callback throws, so detection can still
            // happen on later ticks.
            if (deleted is not null && deleted.Count > 0)
            {
                _pendingStrictBlockDialogNotify = false;
                if (_sharedParamDeleted is null)
                {
                    return;
                }
                _sharedParamEnforcementPending = true;
                try
                {
                    _sharedParamDeleted(document, deleted.Cast<object>().ToList());
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex);
                    _sharedParamEnforcementPending = false;
                }
                return;
            }
            NotifyStrictBlockDialogCancelled();
        }

        /// <summary>
        /// Fires at most once for each time the flag is set. The flag is cleared before the
        /// callback, so a callback that throws does not fire again.
        /// </summary>
        private void NotifyStrictBlockDialogCancelled()
        {
            if (!_pendingStrictBlockDialogNotify)
            {
                return;
            }
            _pendingStrictBlockDialogNotify = false;
            try
            {
                _sharedParamStrictBlockDialogCancelled?.Invoke();
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
        }

        /// <summary>
        /// A task dialog whose id matches is accepted directly. Otherwise the lower-cased message
        /// text must contain at least one term from the first string-table group and one from the
        /// second.
        /// </summary>
        private static bool IsSharedParameterDeleteDialog(DialogBoxShowingEventArgs args)
        {
            if (args is TaskDialogShowingEventArgs taskDialog &&
                IsSharedParameterDeleteDialogId(taskDialog.DialogId ?? string.Empty))
            {
                return true;
            }
            string? message = null;
            if (args is MessageBoxShowingEventArgs messageBox)
            {
                message = messageBox.Message;
            }
            else if (args is TaskDialogShowingEventArgs taskDialogArgs)
            {
                message = taskDialogArgs.Message;
            }
            if (string.IsNullOrWhiteSpace(message))
            {
                return false;
            }
            // The null-forgiving operator is safe to use here because the blank check above has
            // already returned for a null message.
            string text = message!.ToLowerInvariant();
            bool mentionsParameter =
                text.Contains(StringTable.LookupString922()) ||
                text.Contains(StringTable.LookupString923()) ||
                text.Contains(StringTable.LookupString924()) ||
                text.Contains(StringTable.LookupString925()) ||
                text.Contains(StringTable.LookupString926()) ||
                text.Contains(StringTable.LookupString927()) ||
                text.Contains(StringTable.LookupString928()) ||
                text.Contains(StringTable.LookupString929()) ||
                text.Contains(StringTable.LookupString930()) ||
                text.Contains(StringTable.LookupString931()) ||
                text.Contains(StringTable.LookupString932()) ||
                text.Contains(StringTable.LookupString933());
            bool mentionsDelete =
                text.Contains(StringTable.LookupString934()) ||
                text.Contains(StringTable.LookupString935()) ||
                text.Contains(StringTable.LookupString936());
            // A non-short-circuit AND of two values that are already computed. It gives the same
            // result as &&.
            return mentionsParameter & mentionsDelete;
        }

        /// <summary>
        /// The lower-cased id must contain the first string-table term, plus one of the removal
        /// terms or one of the delete terms. A blank id never matches.
        /// </summary>
        private static bool IsSharedParameterDeleteDialogId(string dialogId)
        {
            if (string.IsNullOrWhiteSpace(dialogId))
            {
                return false;
            }
            string text = dialogId.ToLowerInvariant();
            bool mentionsParameter = text.Contains(StringTable.LookupString937());
            bool mentionsRemoval =
                text.Contains(StringTable.LookupString938()) ||
                text.Contains(StringTable.LookupString939()) ||
                text.Contains(StringTable.LookupString940()) ||
                text.Contains(StringTable.LookupString941());
            bool mentionsDelete =
                text.Contains(StringTable.LookupString934()) ||
                text.Contains(StringTable.LookupString935());
            return mentionsParameter && (mentionsRemoval | mentionsDelete);
        }

        /// <summary>
        /// Consumes the queued recheck document once per request, clearing it before the evaluation
        /// so an exception there does not repeat on every tick.
        /// </summary>
        private void OnSharedParameterRecheckIdling(object? sender, IdlingEventArgs e)
        {
            if (_sharedParamRecheckDocument is null)
            {
                return;
            }
            Document document = _sharedParamRecheckDocument;
            _sharedParamRecheckDocument = null;
            EvaluateSharedParameterCandidate(document);
        }

        /// <summary>
        /// Checks the active document on every Idling tick while a deletion callback is set. There
        /// is no pending flag, so the cost is paid every tick and ShouldAllowSharedParam prevents
        /// duplicate reports.
        /// </summary>
        private void OnSharedParameterCandidateIdling(object? sender, IdlingEventArgs e)
        {
            if (_sharedParamDeleted is null)
            {
                return;
            }
            Document? interactionDocument = null;
            if (sender is UIApplication uiApplication)
            {
                interactionDocument = uiApplication.ActiveUIDocument?.Document;
            }
            EvaluateSharedParameterCandidate(interactionDocument);
        }

        /// <summary>
        /// Does nothing for family documents, allowed documents, a missing callback, or a
        /// collection that fails or returns nothing. Otherwise it marks enforcement as pending and
        /// hands the bindings over as objects.
        /// </summary>
        private void EvaluateSharedParameterCandidate(Document? document)
        {
            if (document is null || document.IsFamilyDocument)
            {
                return;
            }
            if (ShouldAllowSharedParam(document))
            {
                return;
            }
            if (_sharedParamDeleted is null)
            {
                return;
            }
            IReadOnlyList<BindingSnapshot> deleted;
            try
            {
                deleted = SharedParameterSync.CollectBindings(document, false);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                return;
            }
            if (deleted is null || deleted.Count == 0)
            {
                return;
            }
            _sharedParamEnforcementPending = true;
            try
            {
                _sharedParamDeleted(document, deleted.Cast<object>().ToList());
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                // Clearing the pending mark after a failed callback lets a later tick detect the
                // same bindings again instead of allowing them for good.
                _sharedParamEnforcementPending = false;
            }
        }

        /// <summary>
        /// Only raises the flag. The actual work happens in OnIdling, outside the event that queued
        /// it.
        /// </summary>
        private void EnforcePending()
        {
            _enforcePending = true;
        }

        /// <summary>
        /// Runs once. Each distinct key is bound at most once, and keys without a map entry or with
        /// commands that cannot be bound are skipped. A failure on one command is reported and the
        /// loop moves on.
        /// </summary>
        private void InstallCommandBindings(UIApplication uiApplication)
        {
            if (_commandBindingsInstalled || _commandGuards.Count == 0)
            {
                return;
            }
            foreach (string commandKey in _commandGuards
                .Select(guard => guard.CommandKey)
                .Distinct(StringComparer.Ordinal))
            {
                if (!CommandKeyMap.TryGetValue(commandKey, out PostableCommand command))
                {
                    continue;
                }
                try
                {
                    RevitCommandId? commandId = RevitCommandId.LookupPostableCommandId(command);
                    if (commandId is null || !commandId.CanHaveBinding)
                    {
                        continue;
                    }
                    AddInCommandBinding binding = uiApplication.CreateAddInCommandBinding(commandId);
                    string capturedKey = commandKey;
                    // The handler passes its own key, so one binding serves every guard registered
                    // for that key.
                    binding.BeforeExecuted += (sender, e) => OnGuardedCommandBeforeExecuted(capturedKey, e);
                    _commandBindings.Add(binding);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex);
                }
            }
            // Marked as installed even if no binding succeeded, so a later call does not retry.
            _commandBindingsInstalled = true;
        }

        /// <summary>
        /// Bindings are removed by looking up each key's command id again rather than through the
        /// stored binding objects. The local list and flag are reset in both branches.
        /// </summary>
        private void RemoveCommandBindings()
        {
            if (_uiApplication is null)
            {
                _commandBindings.Clear();
                _commandBindingsInstalled = false;
                return;
            }
            foreach (string commandKey in _commandGuards
                .Select(guard => guard.CommandKey)
                .Distinct(StringComparer.Ordinal))
            {
                if (!CommandKeyMap.TryGetValue(commandKey, out PostableCommand command))
                {
                    continue;
                }
                try
                {
                    RevitCommandId? commandId = RevitCommandId.LookupPostableCommandId(command);
                    if (commandId is not null)
                    {
                        _uiApplication.RemoveAddInCommandBinding(commandId);
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex);
                }
            }
            _commandBindings.Clear();
            _commandBindingsInstalled = false;
        }

        /// <summary>
        /// Builds a fresh argument object for each matching guard. The loop stops at the first
        /// cancel, so later guards for the same key are not raised.
        /// </summary>
        private void OnGuardedCommandBeforeExecuted(string commandKey, BeforeExecutedEventArgs e)
        {
            foreach ((string Id, string CommandKey) guard in _commandGuards)
            {
                if (!string.Equals(guard.CommandKey, commandKey, StringComparison.Ordinal))
                {
                    continue;
                }
                CommandGuardArgs args = new CommandGuardArgs
                {
                    PolicyId = guard.Id,
                    CommandKey = commandKey,
                    Document = e.ActiveDocument,
                };
                CommandGuarding?.Invoke(this, args);
                if (args.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Copies and clears all pending state before it acts, so anything queued during handling
        /// waits for the next tick. Snapshots lead to a restore, a document alone leads to
        /// dismissal or a warning, and any complete message is shown at the end.
        /// </summary>
        private void OnIdling(object? sender, IdlingEventArgs e)
        {
            if (!_enforcePending)
            {
                return;
            }
            _enforcePending = false;
            Document? document = _pendingUndoDocument;
            _pendingUndoDocument = null;
            long? changeGeneration = _pendingUndoGeneration;
            _pendingUndoGeneration = null;
            string? title = _pendingMessageTitle;
            string? body = _pendingMessageBody;
            _pendingMessageTitle = null;
            _pendingMessageBody = null;
            IReadOnlyList<BindingSnapshot>? bindings = _pendingRestoreBindings;
            _pendingRestoreBindings = null;
            if (document is not null && bindings is not null && bindings.Count > 0)
            {
                bool fullyRestored = false;
                try
                {
                    fullyRestored = SharedParameterSync.InsertSharedParameters(document, bindings);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex);
                }
                // Full reinsertion finishes straight away. Otherwise only the snapshots whose Guid
                // is not yet bound are retried, up to three attempts.
                if (fullyRestored)
                {
                    RestoreBindingsAndPrompt(document, true, title, body, bindings.Count, true);
                    return;
                }
                HashSet<Guid> current = SharedParameterSync.GetBoundGuids(document);
                List<BindingSnapshot> missing = bindings
                    .Where(binding => !current.Contains(binding.Guid))
                    .ToList();
                // If a dismissal command was posted, prompts are held back one tick so the command
                // can run before any justification dialog.
                if (RequestForeignModalUiDismiss(sender, document))
                {
                    _promptsDeferred = true;
                }
                ScheduleRestoreRetry(document, missing, 3, title, body, true);
                return;
            }
            if (document is not null)
            {
                if (RequestForeignModalUiDismiss(sender, document))
                {
                    // Justifications added by the change being enforced are dropped, because that
                    // change is being undone by the posted command.
                    if (changeGeneration.HasValue)
                    {
                        _justifications.RemoveByGeneration(document, changeGeneration.GetValueOrDefault());
                    }
                    _promptsDeferred = true;
                }
                else
                {
                    // When dismissal cannot be posted, a warning is logged and the localized
                    // fallback text is added. For example, title "T" with a blank body keeps "T"
                    // and uses the fallback as the whole body.
                    ErrorReporter.GetLogger().Warning(StringTable.LookupString946(), document.Title);
                    title ??= Localize(StringTable.GetCachedString511());
                    body = string.IsNullOrWhiteSpace(body)
                        ? Localize(StringTable.GetCachedString527())
                        : body + Environment.NewLine + Environment.NewLine + Localize(StringTable.GetCachedString527());
                }
            }
            // The message is shown in every document branch, including after a dismissal command
            // was posted.
            if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(body))
            {
                MessageDialog.ShowMessage(title!, body!);
            }
        }

        /// <summary>
        /// Always resets the bindings and clears the enforcement flag, whether or not the restore
        /// worked. The failure callback receives the expected count formatted into a string-table
        /// template, and only when asked.
        /// </summary>
        private void RestoreBindingsAndPrompt(
            Document document,
            bool restored,
            string? title,
            string? body,
            int expectedCount,
            bool notifyOnFailure)
        {
            try
            {
                SharedParameterSync.ResetBindings(document);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            ClearSharedParamEnforcement();

            if (!restored && notifyOnFailure)
            {
                try
                {
                    _sharedParamRestoreFailed?.Invoke(string.Format(StringTable.LookupString948(), expectedCount));
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex);
                }
            }
            if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(body))
            {
                MessageDialog.ShowMessage(title!, body!);
            }
        }

        /// <summary>
        /// Posts a command only when the document is the active one and the host allows posting. It
        /// returns true only when the command was actually posted.
        /// </summary>
        private static bool RequestForeignModalUiDismiss(object? sender, Document? document)
        {
            if (document is null)
            {
                return false;
            }
            try
            {
                if (sender is UIApplication uiApplication &&
                    (uiApplication.ActiveUIDocument?.Document?.Equals(document) ?? false))
                {
                    RevitCommandId? commandId =
                        RevitCommandId.LookupPostableCommandId((PostableCommand)33032);
                    if (commandId is not null && uiApplication.CanPostCommand(commandId))
                    {
                        uiApplication.PostCommand(commandId);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            return false;
        }

        /// <summary>
        /// With no application, or no attempts left, it finishes at once as failed. Otherwise it
        /// replaces any retry that is still waiting.
        /// </summary>
        private void ScheduleRestoreRetry(
            Document document,
            IReadOnlyList<BindingSnapshot> missing,
            int maxAttempts,
            string? title,
            string? body,
            bool notifyOnFailure)
        {
            if (_application is null || maxAttempts <= 0)
            {
                RestoreBindingsAndPrompt(document, false, title, body, missing.Count, notifyOnFailure);
                return;
            }

            _pendingRestoreRetry = new RestoreRetry(
                document,
                missing,
                maxAttempts,
                title,
                body,
                notifyOnFailure);
        }

        /// <summary>
        /// Uses two ticks: the first sees done as false, sets it and returns, and the next tick
        /// resumes. At least one full Idling passes before each attempt.
        /// </summary>
        private void OnRestoreRetryIdling(object? sender, IdlingEventArgs e)
        {
            RestoreRetry? retry = _pendingRestoreRetry;
            if (retry is null)
            {
                return;
            }
            if (!retry.IsDone())
            {
                retry.SetDone(true);
                return;
            }

            _pendingRestoreRetry = null;
            ResumeRestoreRetry(retry);
        }

        /// <summary>
        /// Inserts whatever is still missing and checks again by Guid. For example, OnIdling
        /// schedules 3, so failed attempts reschedule with 2 and then 1, and the attempt made with
        /// 1 left finishes as failed.
        /// </summary>
        private void ResumeRestoreRetry(RestoreRetry retry)
        {
            Document document = retry.GetDocument();
            IReadOnlyList<BindingSnapshot> pending = retry.GetBindings();
            int attemptsRemaining = retry.GetRetryLimit();
            string? title = retry.Title;
            string? body = retry.Body;
            bool notifyOnFailure = retry.ShouldNotify();
            try
            {
                HashSet<Guid> current = SharedParameterSync.GetBoundGuids(document);
                List<BindingSnapshot> stillMissing = pending
                    .Where(binding => !current.Contains(binding.Guid))
                    .ToList();
                if (stillMissing.Count == 0)
                {
                    RestoreBindingsAndPrompt(document, true, title, body, pending.Count, notifyOnFailure);
                    return;
                }
                SharedParameterSync.InsertSharedParameters(document, stillMissing);
                current = SharedParameterSync.GetBoundGuids(document);
                stillMissing = pending
                    .Where(binding => !current.Contains(binding.Guid))
                    .ToList();
                if (stillMissing.Count == 0)
                {
                    RestoreBindingsAndPrompt(document, true, title, body, pending.Count, notifyOnFailure);
                    return;
                }
                if (attemptsRemaining > 1)
                {
                    ScheduleRestoreRetry(document, stillMissing, attemptsRemaining - 1, title, body, notifyOnFailure);
                    return;
                }
                // The reported count is the size of this retry's list, which can be smaller than
                // the original set of snapshots.
                RestoreBindingsAndPrompt(document, false, title, body, pending.Count, notifyOnFailure);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                RestoreBindingsAndPrompt(document, false, title, body, pending.Count, notifyOnFailure);
            }
        }

        /// <summary>
        /// Holds prompts while enforcement is pending, or for one tick after a deferral. Meanwhile
        /// it asks the host to raise Idling without delay if entries are waiting, so the prompt is
        /// not stalled.
        /// </summary>
        private void OnJustificationIdling(object? sender, IdlingEventArgs e)
        {
            if (_prompting)
            {
                return;
            }
            if (_enforcePending || _promptsDeferred)
            {
                if (!_enforcePending)
                {
                    _promptsDeferred = false;
                }
                if (_justifications.Count > 0)
                {
                    e.SetRaiseWithoutDelay();
                }
                return;
            }
            if (_justifications.Count == 0)
            {
                return;
            }
            _prompting = true;
            try
            {
                PromptPendingJustifications(sender);
            }
            finally
            {
                _prompting = false;
            }
        }

        /// <summary>
        /// Evicts one batch from the cache together with its generation and shows a single dialog
        /// for the whole batch. A dialog that throws counts as a rejection.
        /// </summary>
        private void PromptPendingJustifications(object? sender)
        {
            IReadOnlyList<JustificationEntry> entries = _justifications.EvictGeneration(out long? generation);
            if (entries.Count == 0)
            {
                return;
            }
            (string title, string body, int elementCount, bool anyAccepted) = BuildPrompt(entries);
            string justification;
            bool confirmed;
            try
            {
                confirmed = _dialogs.PromptJustification(title, body, elementCount, anyAccepted, out justification);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                confirmed = false;
                justification = string.Empty;
            }
            if (!confirmed)
            {
                EnforceRejection(sender, entries, generation);
                return;
            }
            foreach (JustificationEntry entry in entries)
            {
                ApplyJustification(entry, justification);
            }
        }

        /// <summary>
        /// For one entry, its own title and body are used. For several entries, the distinct titles
        /// are joined, and each entry's title and body are joined with blank lines. The element
        /// count is the largest among accepted entries, or 0 if none was accepted, for example 5
        /// from accepted 3 and 5.
        /// </summary>
        private static (string Title, string Body, int ElementCount, bool AnyAccepted) BuildPrompt(
            IReadOnlyList<JustificationEntry> entries)
        {
            bool anyAccepted = entries.Any(entry => entry.WasAccepted);
            int elementCount = entries
                .Where(entry => entry.WasAccepted)
                .Select(entry => entry.ElementCount)
                .DefaultIfEmpty(0)
                .Max();
            if (entries.Count == 1)
            {
                return (entries[0].Title, entries[0].Body, elementCount, anyAccepted);
            }
            string title = string.Join(
                StringTable.LookupString952(),
                entries.Select(entry => entry.Title).Distinct());
            string body = string.Join(
                Environment.NewLine + Environment.NewLine,
                entries.Select(entry => entry.Title + StringTable.LookupString1013() + entry.Body));
            return (title, body, elementCount, anyAccepted);
        }

        /// <summary>
        /// A failure to log does not stop the callback. Dimension signatures are stored only after
        /// the callback returns without error, and the policy from StringTable.Text104() also
        /// resets the bindings.
        /// </summary>
        private void ApplyJustification(JustificationEntry entry, string justification)
        {
            try
            {
                _eventLog.Append(new EventLogEntry
                {
                    UserName = _authorizer.CurrentUserName,
                    PolicyId = entry.PolicyId,
                    PolicyMode = entry.PolicyMode,
                    Result = entry.WasAccepted ? StringTable.LookupString954() : StringTable.LookupString953(),
                    Justification = justification,
                    Details = entry.Details ?? string.Empty,
                });
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            try
            {
                entry.Callback(justification);
                if (entry.Document is not null && entry.GetElementIds().Count > 0)
                {
                    DimensionTextService.StoreSignatures(entry.Document, entry.GetElementIds());
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            if (string.Equals(entry.PolicyId, StringTable.Text104(), StringComparison.Ordinal) &&
                entry.Document is not null)
            {
                ResetSharedParamBindings(entry.Document);
            }
        }

        private void ResetSharedParamBindings(Document document)
        {
            try
            {
                SharedParameterSync.ResetBindings(document);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            ClearSharedParamEnforcement();
        }

        /// <summary>
        /// Uses the first entry's document for the whole batch and returns if it is null. A single
        /// entry with snapshots is restored; a batch where every entry asks to clear dimension text
        /// is reset; anything else gets dismissal or a warning.
        /// </summary>
        private void EnforceRejection(
            object? sender,
            IReadOnlyList<JustificationEntry> entries,
            long? generation)
        {
            Document? document = entries[0].Document;
            if (document is null)
            {
                return;
            }
            if (entries.Count == 1)
            {
                IReadOnlyList<BindingSnapshot>? snapshots = entries[0].Snapshots;
                if (snapshots is not null && snapshots.Count > 0)
                {
                    RestoreRejectedBindings(sender, document, snapshots);
                    return;
                }
            }
            // Element ids from all entries, with duplicates removed, are used both for the
            // dimension reset and for storing signatures.
            List<ElementId> elementIds = entries
                .SelectMany(entry => entry.GetElementIds())
                .Distinct()
                .ToList();
            if (entries.All(entry => entry.ResultAction == JustificationAction.ClearDimensionText))
            {
                ResetDimensionOverrides(document, elementIds);
                return;
            }
            if (RequestForeignModalUiDismiss(sender, document))
            {
                if (generation.HasValue)
                {
                    _justifications.RemoveByGeneration(document, generation.GetValueOrDefault());
                }
                _promptsDeferred = true;
            }
            else
            {
                ErrorReporter.GetLogger().Warning(StringTable.LookupString957(), document.Title);
                MessageDialog.ShowMessage(
                    Localize(StringTable.GetCachedString511()),
                    Localize(StringTable.GetCachedString527()));
            }
            if (elementIds.Count > 0)
            {
                DimensionTextService.StoreSignatures(document, elementIds);
            }
            // Bindings are reset when any entry belongs to the policy from StringTable.Text104(),
            // even in a mixed batch.
            if (entries.Any(entry => string.Equals(entry.PolicyId, StringTable.Text104(), StringComparison.Ordinal)))
            {
                ResetSharedParamBindings(document);
            }
        }

        /// <summary>
        /// Does nothing on read-only documents or when the transaction cannot start. Ids that no
        /// longer resolve to a Dimension are skipped, and an exception before Commit leaves the
        /// transaction to be rolled back when it is disposed.
        /// </summary>
        private static void ResetDimensionOverrides(Document document, IReadOnlyList<ElementId> elementIds)
        {
            try
            {
                if (document.IsReadOnly)
                {
                    return;
                }
                using (Transaction transaction = new Transaction(
                    document,
                    TransactionHelper.PrefixTransactionName(StringTable.LookupString958())))
                {
                    if (transaction.Start() != TransactionStatus.Started)
                    {
                        return;
                    }
                    foreach (ElementId elementId in elementIds)
                    {
                        string signature = DimensionTextService.ReadBaseline(document, elementId);
                        if (document.GetElement(elementId) is Dimension dimension)
                        {
                            DimensionOverrides.ResetOverrides(dimension, signature);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
        }

        /// <summary>
        /// Reinserts the rejected bindings without a message and without the failure callback.
        /// Missing bindings go through the same three-attempt retry as OnIdling.
        /// </summary>
        private void RestoreRejectedBindings(
            object? sender,
            Document document,
            IReadOnlyList<BindingSnapshot> snapshots)
        {
            bool restored = false;
            try
            {
                restored = SharedParameterSync.InsertSharedParameters(document, snapshots);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
            }
            if (restored)
            {
                RestoreBindingsAndPrompt(document, true, null, null, snapshots.Count, false);
                return;
            }
            HashSet<Guid> current = SharedParameterSync.GetBoundGuids(document);
            List<BindingSnapshot> missing = snapshots
                .Where(binding => !current.Contains(binding.Guid))
                .ToList();
            if (RequestForeignModalUiDismiss(sender, document))
            {
                _promptsDeferred = true;
            }
            ScheduleRestoreRetry(document, missing, 3, null, null, false);
        }

        /// <summary>
        /// The cache is updated before subscribers run: a commit calls Renew with the new
        /// generation, a group rollback drops every entry for the document, and a plain rollback
        /// calls RemoveStale. Undo and redo leave the cache alone.
        /// </summary>
        private void OnDocumentChanged(object? sender, DocumentChangedEventArgs args)
        {
            Document document = args.GetDocument();
            UndoEventKind outcome = ChangeOutcome(args.Operation);
            long changeGeneration = ++_changeGeneration;
            switch (outcome)
            {
                case UndoEventKind.Committed:
                    _justifications.Renew(document, changeGeneration);
                    break;
                case UndoEventKind.GroupRolledBack:
                    _justifications.RemoveDocument(document);
                    break;
                case UndoEventKind.RolledBack:
                    _justifications.RemoveStale(document);
                    break;
            }
            ChangeContext context = new ChangeContext
            {
                EventArgs = args,
                Document = document,
                Sender = sender,
                UndoAction = TransactionHelper.ToUndoAction(outcome, GetUndoneTransactionNames(args, outcome)),
            };
            // The flag is reset in finally, so a subscriber that throws cannot leave later queued
            // work tagged with an old generation.
            _inDocumentChanged = true;
            try
            {
                DocumentChanged?.Invoke(this, context);
            }
            finally
            {
                _inDocumentChanged = false;
            }
        }

        /// <summary>
        /// Every operation not listed, including a normal commit, counts as Committed.
        /// </summary>
        private static UndoEventKind ChangeOutcome(UndoOperation operation)
        {
            return operation switch
            {
                UndoOperation.TransactionUndone => UndoEventKind.Undone,
                UndoOperation.TransactionRedone => UndoEventKind.Redone,
                UndoOperation.TransactionGroupRolledBack => UndoEventKind.GroupRolledBack,
                UndoOperation.TransactionRolledBack => UndoEventKind.RolledBack,
                _ => UndoEventKind.Committed
            };
        }

        /// <summary>
        /// Transaction names are read only for undo. A failure to read them is reported and gives
        /// null.
        /// </summary>
        private static IList<string>? GetUndoneTransactionNames(DocumentChangedEventArgs args, UndoEventKind outcome)
        {
            if (outcome != UndoEventKind.Undone)
            {
                return null;
            }
            try
            {
                return args.GetTransactionNames();
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                return null;
            }
        }

        private void OnDocumentOpened(object? sender, DocumentOpenedEventArgs e)
        {
            NotifyDocumentOpened(e.Document);
        }

        private void OnDocumentCreated(object? sender, DocumentCreatedEventArgs e)
        {
            NotifyDocumentOpened(e.Document);
        }

        /// <summary>
        /// Each handler runs in its own try block, so one failing handler does not stop the rest.
        /// </summary>
        private void NotifyDocumentOpened(Document document)
        {
            foreach (Action<object> handler in _documentOpenedHandlers)
            {
                try
                {
                    handler(document);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex);
                }
            }
        }

        /// <summary>
        /// Always returns a new list. Typed id sequences are copied, object sequences are filtered,
        /// and anything else gives an empty list; for example, [id1, "x", id2] gives [id1, id2].
        /// </summary>
        private static List<ElementId> ToElementIds(object? payload)
        {
            List<ElementId> elementIds = new List<ElementId>();
            if (payload is null)
            {
                return elementIds;
            }
            if (payload is IEnumerable<ElementId> typedIds)
            {
                elementIds.AddRange(typedIds);
                return elementIds;
            }
            if (payload is IEnumerable<object> items)
            {
                foreach (object item in items)
                {
                    if (item is ElementId elementId)
                    {
                        elementIds.Add(elementId);
                    }
                }
            }
            return elementIds;
        }

        /// <summary>
        /// A read-only list is returned as the same instance, and other typed sequences are copied.
        /// Object sequences are filtered and give null when no snapshot is found. A typed empty
        /// list comes back empty rather than null, which is why callers also check Count.
        /// </summary>
        private static IReadOnlyList<BindingSnapshot>? ToBindingSnapshots(object? payload)
        {
            if (payload is IReadOnlyList<BindingSnapshot> list)
            {
                return list;
            }
            if (payload is IEnumerable<BindingSnapshot> sequence)
            {
                return sequence.ToList();
            }
            if (payload is IEnumerable<object> items)
            {
                List<BindingSnapshot> snapshots = items.OfType<BindingSnapshot>().ToList();
                if (snapshots.Count <= 0)
                {
                    return null;
                }
                return snapshots;
            }
            return null;
        }

        /// <summary>
        /// Adds element ids that are not already present, and snapshots whose Guid is new. When
        /// Snapshots already is a List it grows in place; that list can be the caller's own
        /// payload, since ToBindingSnapshots returns read-only lists unchanged.
        /// </summary>
        private static void MergePayload(JustificationEntry entry, object? payload)
        {
            foreach (ElementId elementId in ToElementIds(payload))
            {
                if (!entry.GetElementIds().Contains(elementId))
                {
                    entry.GetElementIds().Add(elementId);
                }
            }
            IReadOnlyList<BindingSnapshot>? snapshots = ToBindingSnapshots(payload);
            if (snapshots is null || snapshots.Count == 0)
            {
                return;
            }
            if (entry.Snapshots is null)
            {
                entry.Snapshots = Array.Empty<BindingSnapshot>();
            }
            List<BindingSnapshot>? merged = entry.Snapshots as List<BindingSnapshot>;
            if (merged is null)
            {
                merged = entry.Snapshots.ToList();
                entry.Snapshots = merged;
            }
            foreach (BindingSnapshot snapshot in snapshots)
            {
                if (merged.All(existing => existing.Guid != snapshot.Guid))
                {
                    merged.Add(snapshot);
                }
            }
        }

        /// <summary>
        /// Wrappers handed to the updaters. Because they read the current fields, they return false
        /// or do nothing once the matching Stop method has cleared the delegates.
        /// </summary>
        private bool IsDimensionStrictBlockEnabled()
        {
            return _dimensionStrictBlockEnabled?.Invoke() ?? false;
        }

        private bool IsDimensionJustifyEnabled()
        {
            return _dimensionJustifyEnabled?.Invoke() ?? false;
        }

        private void OnDimensionCleared(Document document)
        {
            _dimensionCleared?.Invoke(document);
        }

        /// <summary>
        /// The ids are converted to a list of objects before the caller's callback sees them.
        /// </summary>
        private void OnDimensionJustifyDetected(Document document, IReadOnlyList<ElementId> elementIds)
        {
            _dimensionJustifyDetected?.Invoke(document, elementIds.Cast<object>().ToList());
        }

        private bool IsLevelsGridsStrictBlockEnabled()
        {
            return _levelsGridsStrictBlockEnabled?.Invoke() ?? false;
        }

        private bool IsLevelsGridsJustifyEnabled()
        {
            return _levelsGridsJustifyEnabled?.Invoke() ?? false;
        }

        private void OnLevelsGridsStrictBlocked(Document document, IReadOnlyList<ElementId> elementIds)
        {
            _levelsGridsStrictBlocked?.Invoke(document, elementIds.Cast<object>().ToList());
        }

        private void OnLevelsGridsJustifyDetected(Document document, IReadOnlyList<ElementId> elementIds)
        {
            _levelsGridsJustifyDetected?.Invoke(document, elementIds.Cast<object>().ToList());
        }

        private bool IsRvtCadLinksStrictBlockEnabled()
        {
            return _rvtCadLinksStrictBlockEnabled?.Invoke() ?? false;
        }

        private bool IsRvtCadLinksJustifyEnabled()
        {
            return _rvtCadLinksJustifyEnabled?.Invoke() ?? false;
        }

        private void OnRvtCadLinksStrictBlocked(Document document, IReadOnlyList<ElementId> elementIds)
        {
            _rvtCadLinksStrictBlocked?.Invoke(document, elementIds.Cast<object>().ToList());
        }

        private void OnRvtCadLinksJustifyDetected(Document document, IReadOnlyList<ElementId> elementIds)
        {
            _rvtCadLinksJustifyDetected?.Invoke(document, elementIds.Cast<object>().ToList());
        }

        /// <summary>
        /// Holds the inputs of one restore retry. Only done changes, and it is used as the one-tick
        /// delay flag in OnRestoreRetryIdling.
        /// </summary>
        private sealed class RestoreRetry
        {
            private readonly Document document;
            private readonly IReadOnlyList<BindingSnapshot> bindings;
            private readonly int retryLimit;
            private readonly string? title;
            private readonly string? body;
            private readonly bool notifyOnFailure;
            private bool done;

            public RestoreRetry(
                Document document,
                IReadOnlyList<BindingSnapshot> bindings,
                int retryLimit,
                string? title,
                string? body,
                bool notifyOnFailure)
            {
                this.document = document;
                this.bindings = bindings;
                this.retryLimit = retryLimit;
                this.title = title;
                this.body = body;
                this.notifyOnFailure = notifyOnFailure;
            }

            public Document GetDocument()
            {
                return document;
            }

            public IReadOnlyList<BindingSnapshot> GetBindings()
            {
                return bindings;
            }

            public int GetRetryLimit()
            {
                return retryLimit;
            }

            public string? Title => title;

            public string? Body => body;

            public bool ShouldNotify()
            {
                return notifyOnFailure;
            }

            public bool IsDone()
            {
                return done;
            }

            public void SetDone(bool value)
            {
                done = value;
            }
        }

        private sealed class JustificationEntry
        {
            /// <summary>
            /// Null until SetElementIds is called, which RequestJustification always does right
            /// after creating the entry.
            /// </summary>
            private List<ElementId> elementIds = null!;

            public Document? Document { get; init; }

            public required string PolicyId { get; init; }

            public required string PolicyMode { get; init; }

            public required string Title { get; init; }

            public required string Body { get; init; }

            public required int ElementCount { get; init; }

            public required bool WasAccepted { get; init; }

            public string? Details { get; init; }

            public required JustificationAction ResultAction { get; init; }

            public required Action<string> Callback { get; init; }

            /// <summary>
            /// Returns the live list, so MergePayload's additions go straight into the entry.
            /// </summary>
            public List<ElementId> GetElementIds()
            {
                return elementIds;
            }

            public void SetElementIds(List<ElementId> value)
            {
                elementIds = value;
            }

            public IReadOnlyList<BindingSnapshot>? Snapshots { get; set; }
        }
    }
}
