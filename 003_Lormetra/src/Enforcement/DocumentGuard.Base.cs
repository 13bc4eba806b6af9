/*
 * Every member below is an explicit DocumentGuardBase implementation, so it can be reached only
 * through a DocumentGuardBase reference. Host hands out that reference as the same singleton
 * DocumentGuard. Each member is one forwarding call with no logic of its own; behaviour, order and
 * state live in the guard members it calls. Several interface names collapse onto one guard
 * member, so watchers that use different aliases still feed the same registries.
 */
using System;
using System.Collections.Generic;
using App.Updates;

namespace Enforcement
{
    /// <summary>
    /// DocumentGuardBase under the names PolicyGuard and the watchers call, each passed to the
    /// guard's own member.
    /// </summary>
    public sealed partial class DocumentGuard
    {
        /// <summary>
        /// Detaching goes through RemoveChangeHandler below and needs an equal delegate, such as
        /// one kept in a field; a freshly written lambda does not match the one that was added.
        /// </summary>
        void DocumentGuardBase.AddChangeHandler(EventHandler<ChangeContext> handler) => DocumentChanged += handler;

        void DocumentGuardBase.RemoveChangeHandler(EventHandler<ChangeContext> handler) => DocumentChanged -= handler;

        /// <summary>
        /// CommandGuarding is a separate event from DocumentChanged, and its handlers receive
        /// CommandGuardArgs rather than a ChangeContext.
        /// </summary>
        void DocumentGuardBase.AddCommandGuardHandler(EventHandler<CommandGuardArgs> handler) => CommandGuarding += handler;

        void DocumentGuardBase.RemoveCommandGuardHandler(EventHandler<CommandGuardArgs> handler) => CommandGuarding -= handler;

        /// <summary>
        /// Returns GetHandlers' list, so it shows every detector added through any of the three
        /// registration aliases below.
        /// </summary>
        IReadOnlyList<(string Id, Func<ChangeContext, PolicyDetection?> Handler)> DocumentGuardBase.GetDetectors() => GetHandlers();

        /// <summary>
        /// RegisterCheck, Validate and A(string, ...) all end in RegisterHandler, so the guard
        /// makes no difference between them.
        /// </summary>
        void DocumentGuardBase.RegisterCheck(string id, Func<ChangeContext, PolicyDetection?> handler) => RegisterHandler(id, handler);

        void DocumentGuardBase.Validate(string id, Func<ChangeContext, PolicyDetection?> handler) => RegisterHandler(id, handler);

        void DocumentGuardBase.A(string id, Func<ChangeContext, PolicyDetection?> handler) => RegisterHandler(id, handler);

        /// <summary>
        /// The bare name binds to the class's own RegisterCommandGuard, because an explicit
        /// interface member cannot be called by simple name; the call is therefore not recursive.
        /// </summary>
        void DocumentGuardBase.RegisterCommandGuard(string id, string commandKey) => RegisterCommandGuard(id, commandKey);

        /// <summary>
        /// RegisterRefresh, A(Action&lt;object&gt;) and DeferToPostEvent(Action&lt;object&gt;) are
        /// three names for RegisterDocumentOpenedHandler.
        /// </summary>
        void DocumentGuardBase.RegisterRefresh(Action<object> handler) => RegisterDocumentOpenedHandler(handler);

        void DocumentGuardBase.A(Action<object> handler) => RegisterDocumentOpenedHandler(handler);

        void DocumentGuardBase.DeferToPostEvent(Action<object> handler) => RegisterDocumentOpenedHandler(handler);

        /// <summary>
        /// This overload takes a document, not a handler, and goes to OnDocumentRecheckRequested. A
        /// lambda argument binds to the Action&lt;object&gt; overload above, and a value typed as
        /// object binds here.
        /// </summary>
        void DocumentGuardBase.DeferToPostEvent(object document) => OnDocumentRecheckRequested(document);

        /// <summary>
        /// Each Register...Guard forwards to a Start... member, and each Unregister...Guard to the
        /// matching Stop... member. The callbacks pass through unchanged.
        /// </summary>
        void DocumentGuardBase.RegisterDimensionTextGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled,
            Action<object> onCleared, Action<object, IReadOnlyList<object>> onJustifyDetected)
            => StartDimensionUpdater(isStrictBlockEnabled, isJustifyEnabled, onCleared, onJustifyDetected);

        void DocumentGuardBase.UnregisterDimensionTextGuard() => StopDimensionUpdater();

        void DocumentGuardBase.RegisterLevelsGridsGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled,
            Action<object, IReadOnlyList<object>> onStrictBlocked, Action<object, IReadOnlyList<object>> onJustifyDetected)
            => StartLevelsGridsUpdater(isStrictBlockEnabled, isJustifyEnabled, onStrictBlocked, onJustifyDetected);

        void DocumentGuardBase.UnregisterLevelsGridsGuard() => StopLevelsGridsUpdater();

        void DocumentGuardBase.RegisterRvtCadLinksGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled,
            Action<object, IReadOnlyList<object>> onStrictBlocked, Action<object, IReadOnlyList<object>> onJustifyDetected)
            => StartRvtCadLinksUpdater(isStrictBlockEnabled, isJustifyEnabled, onStrictBlocked, onJustifyDetected);

        void DocumentGuardBase.UnregisterRvtCadLinksGuard() => StopRvtCadLinksUpdater();

        /// <summary>
        /// onStrictBlockRestoreFailed, isJustifyEnabled and tryJustifyOnDeleteDialog are nullable
        /// here and reach StartSharedParamGuard as given, in a different order from the interface
        /// name.
        /// </summary>
        void DocumentGuardBase.RegisterSharedParameterGuard(Func<bool> isStrictBlockEnabled, Action onStrictBlockDialogCancelled,
            Action<object, IReadOnlyList<object>> onDeleted, Action<string>? onStrictBlockRestoreFailed,
            Func<bool>? isJustifyEnabled, Func<bool>? tryJustifyOnDeleteDialog)
            => StartSharedParamGuard(isStrictBlockEnabled, onStrictBlockDialogCancelled, onDeleted, onStrictBlockRestoreFailed,
                isJustifyEnabled, tryJustifyOnDeleteDialog);

        void DocumentGuardBase.UnregisterSharedParameterGuard() => StopSharedParamGuard();

        void DocumentGuardBase.RegisterPathGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled, Func<string, bool> isPathApproved,
            Action<string, string> onStrictBlocked, Action<object, string, string> onJustifyDetected)
            => StartLoadFamilyGuard(isStrictBlockEnabled, isJustifyEnabled, isPathApproved, onStrictBlocked, onJustifyDetected);

        void DocumentGuardBase.UnregisterPathGuard() => StopLoadFamilyGuard();

        /// <summary>
        /// EnableMonitoring does nothing beyond AttachUiInitializer.
        /// </summary>
        void DocumentGuardBase.EnableMonitoring() => AttachUiInitializer();

        /// <summary>
        /// The arguments go to RequestJustification by position. title, body, policyId and
        /// policyMode are all strings, so reordering parameters in either signature still compiles
        /// but swaps the values.
        /// </summary>
        void DocumentGuardBase.ShowJustification(ChangeContext context, string policyId, string policyMode, string title, string body,
            int elementCount, bool accepted, string? details, JustificationAction resultAction, Action<string> callback,
            object? enforcementPayload, bool pinned)
            => RequestJustification(context, policyId, policyMode, title, body, elementCount, accepted, details, resultAction,
                callback, enforcementPayload, pinned);

        bool DocumentGuardBase.HasJustification(string policyId, object? document) => IsJustified(policyId, document);

        bool DocumentGuardBase.IsSameDocument(object? firstDocument, object? secondDocument) => AreSameDocument(firstDocument, secondDocument);

        /// <summary>
        /// This call goes to QueueMessage, whereas ShowBlockedDialog goes to ShowMessage.
        /// ShowBlocked passes the change context and payload to QueuePendingEnforcement.
        /// </summary>
        void DocumentGuardBase.ShowBlockedNotification(string title, string body) => QueueMessage(title, body);

        void DocumentGuardBase.ShowBlocked(ChangeContext context, string? title, string? body, object? enforcementPayload)
            => QueuePendingEnforcement(context, title, body, enforcementPayload);

        void DocumentGuardBase.ShowBlockedDialog(string title, string message) => ShowMessage(title, message);

        /// <summary>
        /// IsExempt, HasPendingRequest, ClearPendingRequest and ResetState all map to the guard's
        /// shared-parameter members: ShouldAllowSharedParam, IsSharedParamJustifyGranted,
        /// ResetSharedParamJustify and ClearSharedParamEnforcement.
        /// </summary>
        bool DocumentGuardBase.IsExempt(object? document) => ShouldAllowSharedParam(document);

        bool DocumentGuardBase.HasPendingRequest() => IsSharedParamJustifyGranted();

        void DocumentGuardBase.ClearPendingRequest() => ResetSharedParamJustify();

        void DocumentGuardBase.ResetState() => ClearSharedParamEnforcement();

        /// <summary>
        /// ReleaseDocument only calls OnDocumentActivated with the same document.
        /// </summary>
        void DocumentGuardBase.ReleaseDocument(object document) => OnDocumentActivated(document);
    }
}
