/*
 * Wraps a face placement filter so that disposing it asks the coordinator to unsubscribe that
 * filter only if it is still current.
 */
using System;
using DirectShapeImages;

namespace App.FaceCorners
{
    /// <summary>
    /// Releases a face placement filter from its coordinator once, when disposed.
    /// </summary>
    internal sealed partial class FilterScope : IDisposable
    {
        private readonly FilterCoordinator _coordinator;
        private readonly FacePlacementFilter _filter;
        private bool _disposed;

        public FilterScope(
            FilterCoordinator coordinator,
            FacePlacementFilter filter)
        {
            _coordinator = coordinator;
            _filter = filter;
        }

        public void Dispose()
        {
            // Repeated Dispose calls do nothing after the first.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _coordinator.UnsubscribeIfCurrent(_filter);
        }
    }
}
