/*
 * Drives a live preview while the user hovers over edges of a picked face. For each accepted edge
 * reference, the edge marker factory and SegmentBuilder turn the edge, hover position and face
 * data into a placement, which is recorded in the placement state store and drawn through the
 * preview session. While the store reports a held placement, hovering only redraws the last
 * placement. ScheduleRender and ScheduleRefresh commit or abort the store's placement and draw
 * whatever the store returns. Every draw goes through ApplyPlacementIfChanged, which skips
 * placements equivalent to the last one drawn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using App.FaceCorners;
using App.Segments;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Model;
using Resources;
using Serilog;

namespace DirectShapeImages
{
    /// <summary>
    /// Selection filter that previews a segment placement along the hovered edge of the picked face.
    /// While a placement is held, the last one is kept on screen instead of computing a new one.
    /// </summary>
    internal sealed class FacePlacementFilter : SelectionFilterBase
    {
        private readonly UIDocument _uiDocument;
        private readonly PickedFace _pickedFace;
        private readonly SegmentProfile _definition;
        private readonly IReadOnlyList<Anchor> _anchors;
        private readonly IReadOnlyList<Anchor> _hostAnchors;
        private readonly Snapper _snapper;
        private readonly PreviewSession _previewSession;
        private readonly ILogger _logger;
        private readonly EdgeMarkerFactory _edgeMarkerFactory;
        private readonly HysteresisBand _hysteresis;
        private readonly PlacementStateStore _state;
        private readonly double _overlapFeet;
        private readonly double _sideOffsetFeet;
        /// <summary>
        /// The last placement actually sent to the preview session; null until the first draw.
        /// </summary>
        private Placement? _lastRenderedPlacement;

        public Placement? CurrentPlacement
        {
            get { return _state.CurrentPlacement; }
        }

        public bool HasPlacement
        {
            get { return _state.HasPlacement; }
        }

        public Placement? PendingPlacement
        {
            get { return _state.PendingPlacement; }
        }

        /// <summary>
        /// Commits the store's placement and draws it; ScheduleRefresh does the same with an abort.
        /// </summary>
        public void ScheduleRender()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new System.Action(ScheduleRender));
                return;
            }

            CommitLastRenderedPlacement();
        }

        public void ScheduleRefresh()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new System.Action(ScheduleRefresh));
                return;
            }

            AbortLastRenderedPlacement();
        }

        public override bool AllowReference(Reference reference, XYZ position)
        {
            if (!base.AllowReference(reference, position))
            {
                return false;
            }

            try
            {
                // While a placement is held, hover geometry is ignored and the held placement is
                // redrawn and accepted. If the store has no last placement, a fresh one is
                // computed below.
                if (_state.HasPlacement)
                {
                    Placement? carried = _state.LastPlacement;
                    if (carried.HasValue)
                    {
                        Placement frozen = carried.GetValueOrDefault();
                        ApplyPlacementIfChanged(frozen);
                        return true;
                    }
                }

                Element hostElement = _uiDocument.Document.GetElement(reference);
                Edge? edge = hostElement.GetGeometryObjectFromReference(reference) as Edge;
                // Any geometry object other than an edge is rejected.
                if (edge == null)
                {
                    return false;
                }

                Instance? instance = hostElement as Instance;
                // Edges of an instance are in its own coordinates, so its total transform is used;
                // other elements use the identity.
                Transform hostTransform = instance != null ? instance.GetTotalTransform() : Transform.Identity;
                ChangedSegment context = _edgeMarkerFactory.CreateEdgeMarker(
                    _pickedFace.Face,
                    edge,
                    _pickedFace.FaceTransform,
                    hostTransform,
                    position,
                    _definition.Id,
                    _pickedFace.Normal);
                Segment hostEdgeLine = EdgeSegments.ToLineSegment(edge, hostTransform);
                Placement placement = SegmentBuilder.BuildSegment(
                    context,
                    _definition.Size,
                    _hostAnchors,
                    _anchors,
                    _snapper,
                    _hysteresis,
                    _overlapFeet,
                    _sideOffsetFeet,
                    hostEdgeLine);
                // Recorded in the store before drawing, so the store follows the latest computed
                // placement even when the draw is skipped as unchanged.
                _state.CommitProvisional(placement);
                ApplyPlacementIfChanged(placement);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, StringTable.CachedString790);
                _previewSession.ClearAll();
            }

            return true;
        }

        private void CommitLastRenderedPlacement()
        {
            // When the store reports nothing to commit, only a debug message is logged and the
            // preview is left as it is.
            if (!_state.Commit(out Placement placement))
            {
                _logger.Debug(StringTable.CachedString791);
                return;
            }

            try
            {
                ApplyPlacementIfChanged(placement);
                _logger.Information(StringTable.CachedString792, placement.Context.Start, placement.Context.IsReversed);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, StringTable.CachedString793);
            }
        }

        private void AbortLastRenderedPlacement()
        {
            if (!_state.Abort(out Placement placement))
            {
                _logger.Debug(StringTable.CachedString794);
                return;
            }

            // As with commit, a failed draw is logged as a warning and not rethrown.
            try
            {
                ApplyPlacementIfChanged(placement);
                _logger.Information(StringTable.CachedString795, placement.Context.Start, placement.Context.Direction);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, StringTable.CachedString796);
            }
        }

        private void ApplyPlacementIfChanged(Placement placement)
        {
            // The first draw always proceeds because no placement has been rendered yet.
            if (_lastRenderedPlacement is Placement current
                && SegmentComparer.AreSegmentsEquivalent(current, placement))
            {
                return;
            }

            ApplyPlacement(placement);
            // Updated only after ApplyPlacement returns, so a draw that throws is retried on the
            // next call.
            _lastRenderedPlacement = placement;
        }

        private void ApplyPlacement(Placement placement)
        {
            ChangedSegment result = placement.Context;
            IList<XYZ> outline = PathBuilder.BuildOutline(SegmentFactory.CreateSegment(placement, _definition), _definition);
            // A minimum-length clamp marks the context start as an anchor in the preview;
            // otherwise no anchor is passed.
            XYZ? anchor = placement.ClampedToMinimum ? GeometryConverter.ToXYZ(result.Start) : null;
            _previewSession.Apply(
                outline,
                placement.ClampedToMinimum,
                placement.Crossed,
                anchor);
        }
    }
}
