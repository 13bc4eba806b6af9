using System;
using System.Collections.Generic;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    // Revit external-event request surface the UI controller talks to. Lives in the core so
    // the controller can be unit tested with a fake bridge.
    public interface IExternalEventBridge
    {
        /// <summary>
        /// Lets the controller avoid queueing a second scan while one is still running.
        /// </summary>
        bool IsScanInFlight { get; }
        event Action<FocusChangeResult>? FocusChangeCompleted;
        void RequestScan(ScanRequest? request = null);
        void RequestCancelScan();
        void RequestAccept();
        void RequestClearHighlights();
        /// <summary>
        /// The reason string is passed through with the request so each clear can be told apart.
        /// </summary>
        void RequestClearHostChangeOverrides(string reason);
        void RequestClearFocusDim(string reason);
        /// <summary>
        /// always3D asks for the element to be shown in a 3D view rather than the current one.
        /// </summary>
        void RequestFocusChange(ChangeRecord record, bool always3D);
        /// <summary>
        /// Multi-select counterpart of RequestFocusChange; the result arrives later through
        /// FocusChangeCompleted, not as a return value.
        /// </summary>
        void RequestFocusChanges(IReadOnlyList<ChangeRecord> records, bool always3D);
        // Recolors every Added/Modified row's element on its own source document's active Revit
        // view with its own PrimaryColor; Deleted rows cannot be recolored (no live element).
        // Empty list just clears — the color-on-view override's way to switch off.
        void RequestHighlightAll(IReadOnlyList<ChangeRecord> changes);
    }
}
