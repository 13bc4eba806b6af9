/*
 * Watches Revit's Idling event and passes changes in the model selection to the hub's catalog.
 * Attach stores the session and subscribes only once. Detach clears the session and removes the
 * handler; if Revit rejects the removal, it marks the removal as pending so the next Idling call
 * retries it. On each idle the current selection is compared with the last one seen. Only a change
 * is mapped to segment ids and posted to the view, where it updates catalog highlights and, during
 * a plate or type edit, that edit panel.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Lormetra.Segments.UI.ViewModels;
using App.FaceCorners;

namespace Lormetra.Segments.Infrastructure.Ui.Hub
{
    /// <summary>
    /// Syncs Revit model selection into hub catalog highlights.
    /// </summary>
    internal sealed class HubCatalogSelectionSync
    {
        /// <summary>
        /// Selection seen on the previous idle; it is cleared on unsubscribe, so after a later
        /// Attach the first selection counts as a change.
        /// </summary>
        private readonly HashSet<ElementId> _lastSelectedElementIds = new();
        private UIApplication? _uiApplication;
        private HubSession? _session;
        private bool _idlingSubscribed;
        private bool _pendingUnsubscribe;

        public void Attach(HubSession session, UIApplication uiApplication)
        {
            if (session is null)
                throw new ArgumentNullException(nameof(session));
            if (uiApplication is null)
                throw new ArgumentNullException(nameof(uiApplication));

            _session = session;
            _pendingUnsubscribe = false;
            // When already subscribed, only the session is replaced; the UIApplication stored by
            // the first Attach stays, and this call's argument is not kept.
            if (_idlingSubscribed)
                return;

            _uiApplication = uiApplication;
            _uiApplication.Idling += OnIdling;
            _idlingSubscribed = true;
        }

        public void Detach()
        {
            _session = null;
            if (!_idlingSubscribed || _uiApplication is null)
            {
                _idlingSubscribed = false;
                _uiApplication = null;
                _pendingUnsubscribe = false;
                return;
            }

            // If removing the handler throws, the session is already null, so every idle call
            // returns early until the pending removal succeeds.
            if (TryUnsubscribe())
                return;

            _pendingUnsubscribe = true;
            _lastSelectedElementIds.Clear();
        }

        private bool TryUnsubscribe()
        {
            if (_uiApplication is null)
                return true;
            try
            {
                _uiApplication.Idling -= OnIdling;
                _idlingSubscribed = false;
                _uiApplication = null;
                _pendingUnsubscribe = false;
                _lastSelectedElementIds.Clear();
                return true;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                // The subscription state is left unchanged, and the caller decides whether to
                // retry.
                return false;
            }
        }

        private void OnIdling(object? sender, IdlingEventArgs e)
        {
            // Retries a deferred Detach; if it fails again the flag stays set and the next idle
            // tries again.
            if (_pendingUnsubscribe)
            {
                TryUnsubscribe();
                return;
            }

            var session = _session;
            var uiApp = _uiApplication;
            if (session is null || uiApp is null || !session.View.IsLoaded)
                return;

            UIDocument? uiDoc;
            // Reading ActiveUIDocument can throw, and any exception skips this idle.
            try
            {
                uiDoc = uiApp.ActiveUIDocument;
            }
            catch
            {
                return;
            }

            if (uiDoc is null)
                return;

            var elementIds = uiDoc.Selection.GetElementIds();
            // An unchanged selection ends the call here, so reselecting the same elements sends
            // nothing to the view. Example: ids {5, 9} followed by {9, 5} have equal counts,
            // SetEquals matches them, and the second is skipped.
            if (_lastSelectedElementIds.Count == elementIds.Count
                && _lastSelectedElementIds.SetEquals(elementIds))
                return;

            _lastSelectedElementIds.Clear();
            foreach (var id in elementIds)
                _lastSelectedElementIds.Add(id);

            var selectedSegmentIds = RevitSelection.GetSelectedSegmentIds(
                uiDoc,
                session.Services.SegmentElementLink,
                session.Services.PlateIndexFactory(uiDoc.Document));

            // The callback checks the view's IsLoaded again in case the view has closed before it
            // runs. A plate edit takes the selection first; the type edit panel is synced only
            // when no plate edit is open.
            HubUiSync.Post(session.View, () =>
            {
                if (!session.View.IsLoaded)
                    return;

                var catalog = session.View.ViewModel.CatalogSection;
                catalog.SyncCatalogSelectionFromRevit(selectedSegmentIds);
                if (catalog.IsEditingPlate)
                {
                    catalog.SyncPlateEditFromRevitSelection();
                    return;
                }

                if (!catalog.IsEditingType)
                    return;

                catalog.SyncTypeEditFromRevitSelection();
            });
        }
    }
}
