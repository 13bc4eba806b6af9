using System;
using System.Collections.Generic;
using Lormetra.ModelGuard.Core.Localization;

namespace App.Updates
{
    /// <summary>
    /// Holds the connection state the add-in runs in; AddInApplication, the poller and the hub
    /// apply each load result to it, and the ribbon button and the state publisher follow it.
    /// </summary>
    public interface ConfigurationApplier
    {
        void Apply(ConnectionSnapshot snapshot);

        ConnectionState GetState();

        void AddStateChanged(EventHandler handler);

        void RemoveStateChanged(EventHandler handler);
    }

    /// <summary>
    /// A policy watcher: attaches its change checks and document handlers to the guard.
    /// </summary>
    public interface PluginBase
    {
        void Attach(DocumentGuardBase guard);
    }

    /// <summary>
    /// Asks the user for a justification; true when the user confirmed, with the reason typed
    /// (empty when no reason is required).
    /// </summary>
    public interface DialogBase
    {
        bool PromptJustification(string title, string body, int minLength, bool required, out string reason);
    }

    /// <summary>
    /// The guard's face towards PolicyGuard and the watchers, under the names they call it by;
    /// DocumentGuard implements it over its own members.
    /// </summary>
    public interface DocumentGuardBase
    {
        void AddChangeHandler(EventHandler<ChangeContext> handler);

        void RemoveChangeHandler(EventHandler<ChangeContext> handler);

        void AddCommandGuardHandler(EventHandler<CommandGuardArgs> handler);

        void RemoveCommandGuardHandler(EventHandler<CommandGuardArgs> handler);

        IReadOnlyList<(string Id, Func<ChangeContext, PolicyDetection?> Handler)> GetDetectors();

        void RegisterCheck(string id, Func<ChangeContext, PolicyDetection?> handler);

        void Validate(string id, Func<ChangeContext, PolicyDetection?> handler);

        void A(string id, Func<ChangeContext, PolicyDetection?> handler);

        void RegisterCommandGuard(string id, string commandKey);

        void RegisterRefresh(Action<object> handler);

        void A(Action<object> handler);

        void DeferToPostEvent(Action<object> handler);

        void DeferToPostEvent(object document);

        void RegisterDimensionTextGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled,
            Action<object> onCleared, Action<object, IReadOnlyList<object>> onJustifyDetected);

        void UnregisterDimensionTextGuard();

        void RegisterLevelsGridsGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled,
            Action<object, IReadOnlyList<object>> onStrictBlocked, Action<object, IReadOnlyList<object>> onJustifyDetected);

        void UnregisterLevelsGridsGuard();

        void RegisterRvtCadLinksGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled,
            Action<object, IReadOnlyList<object>> onStrictBlocked, Action<object, IReadOnlyList<object>> onJustifyDetected);

        void UnregisterRvtCadLinksGuard();

        void RegisterSharedParameterGuard(Func<bool> isStrictBlockEnabled, Action onStrictBlockDialogCancelled,
            Action<object, IReadOnlyList<object>> onDeleted, Action<string>? onStrictBlockRestoreFailed,
            Func<bool>? isJustifyEnabled, Func<bool>? tryJustifyOnDeleteDialog);

        void UnregisterSharedParameterGuard();

        void RegisterPathGuard(Func<bool> isStrictBlockEnabled, Func<bool> isJustifyEnabled, Func<string, bool> isPathApproved,
            Action<string, string> onStrictBlocked, Action<object, string, string> onJustifyDetected);

        void UnregisterPathGuard();

        void EnableMonitoring();

        void ShowJustification(ChangeContext context, string policyId, string policyMode, string title, string body,
            int elementCount, bool accepted, string? details, JustificationAction resultAction, Action<string> callback,
            object? enforcementPayload, bool pinned);

        bool HasJustification(string policyId, object? document);

        bool IsSameDocument(object? firstDocument, object? secondDocument);

        void ShowBlockedNotification(string title, string body);

        void ShowBlocked(ChangeContext context, string? title, string? body, object? enforcementPayload);

        void ShowBlockedDialog(string title, string message);

        bool IsExempt(object? document);

        bool HasPendingRequest();

        void ClearPendingRequest();

        void ResetState();

        void ReleaseDocument(object document);
    }

    /// <summary>How a document change came about, as DocumentChanged reports it.</summary>
    public enum UndoEventKind
    {
        Committed,
        Undone,
        Redone,
        GroupRolledBack,
        RolledBack
    }

    /// <summary>What a change means to the watchers: a new commit, or an undo or redo of one.</summary>
    public enum ChangeOperation
    {
        Committed,
        Undo,
        Redo,
        RolledBack
    }

    /// <summary>What a refused justification does to the change.</summary>
    public enum JustificationAction
    {
        Undo,
        ClearDimensionText
    }

    /// <summary>What a detection asks for: blocking the change, or a justification.</summary>
    public enum AlertStyle
    {
        Block,
        RequireJustification
    }

    public static class TransactionHelper
    {
        /// <summary>Names the add-in's own transactions after the product, so the undo list shows whose they are.</summary>
        public static string PrefixTransactionName(string name)
            => UiStringCatalog.English[UiStringKeys.App_BrandName] + ": " + name;

        public static ChangeOperation ToUndoAction(UndoEventKind kind, IList<string>? undoneTransactionNames)
        {
            return kind switch
            {
                UndoEventKind.Undone => ChangeOperation.Undo,
                UndoEventKind.Redone => ChangeOperation.Redo,
                UndoEventKind.RolledBack or UndoEventKind.GroupRolledBack => ChangeOperation.RolledBack,
                _ => ChangeOperation.Committed
            };
        }

        public static bool IsUndoOrRedo(ChangeOperation operation)
            => operation is ChangeOperation.Undo or ChangeOperation.Redo;
    }
}
