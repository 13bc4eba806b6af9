/*
 * Draws a live box highlight in Revit views from eight corner points that the calling code pushes
 * in while a segment is being created. Activate, UpdateGeometry and Deactivate write the shared
 * state under one lock, and Revit's CanExecute, GetBoundingBox and RenderScene callbacks read it
 * under that same lock. Corners 0–3 form one ring and 4–7 the opposite ring, and corner i is
 * joined to corner i+4. RenderScene copies the state, then draws translucent faces in the
 * transparent pass and edges plus an optional snap cross in the other pass, with colours chosen by
 * the matched corner kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Updates
{
    /// <summary>
    /// Live highlight while segment creation is active.
    /// </summary>
    public sealed class SegmentDirectServer : IDirectContext3DServer
    {
        /// <summary>
        /// One fixed Guid is used for every instance, serving both as the server id and, in text
        /// form, as the source id.
        /// </summary>
        private static readonly Guid ServerGuid =
            new Guid(StringTable.CachedText029());

        private readonly string _applicationId;
        private readonly string _sourceId;
        private readonly object _sync;
        /// <summary>
        /// Every field from here down is read and written only inside lock (_sync), because Revit's
        /// drawing callbacks and the updating code run apart from each other.
        /// </summary>
        private bool _isActive;
        private IList<XYZ> _corners;
        private SegmentColor _color;
        private bool _isSnapped;
        private CornerKind? _matchedKind;
        private XYZ _snapPoint;

        /// <summary>
        /// Throws ArgumentNullException when addInId is null; the application id is the add-in's
        /// GUID as a string.
        /// </summary>
        public SegmentDirectServer(AddInId addInId)
        {
            _sourceId = ServerGuid.ToString();
            _sync = new object();
            _color = SegmentColor.Default;

            if (addInId == null)
                throw new ArgumentNullException(StringTable.CachedText025());

            _applicationId = addInId.GetGUID().ToString();
        }

        public Guid GetServerId()
        {
            return ServerGuid;
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public string GetApplicationId()
        {
            return _applicationId;
        }

        public string GetSourceId()
        {
            return _sourceId;
        }

        public bool UsesHandles()
        {
            return false;
        }

        public string GetVendorId()
        {
            return StringTable.CachedText026();
        }

        public string GetName()
        {
            return StringTable.CachedText027();
        }

        public string GetDescription()
        {
            return StringTable.CachedText028();
        }

        /// <summary>
        /// Returns false for null, template or undefined-type views, and stays false until Activate
        /// has run and UpdateGeometry has supplied at least eight corners. Any exception also
        /// yields false.
        /// </summary>
        public bool CanExecute(View view)
        {
            try
            {
                if (view == null || view.IsTemplate || view.ViewType == ViewType.Undefined)
                    return false;

                lock (_sync)
                {
                    return _isActive && _corners != null && _corners.Count >= 8;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the axis-aligned box around all corners; with fewer than eight corners, or on
        /// any error, a 0.2-unit cube centred on the origin is returned.
        /// </summary>
        public Outline GetBoundingBox(View view)
        {
            try
            {
                lock (_sync)
                {
                    if (_corners == null || _corners.Count < 8)
                        return new Outline(new XYZ(-0.1, -0.1, -0.1), new XYZ(0.1, 0.1, 0.1));

                    // Example: if every corner has Z = 3, min and max Z are both 3, and the check
                    // below lifts max Z to 3.01.
                    var minPoint = new XYZ(
                        _corners.Min(c => c.X),
                        _corners.Min(c => c.Y),
                        _corners.Min(c => c.Z));

                    var maxPoint = new XYZ(
                        _corners.Max(c => c.X),
                        _corners.Max(c => c.Y),
                        _corners.Max(c => c.Z));

                    // Outline requires every component max strictly greater than min (non-degenerate box).
                    if (Math.Abs(maxPoint.X - minPoint.X) < 0.0001)
                        maxPoint += new XYZ(0.01, 0.0, 0.0);
                    if (Math.Abs(maxPoint.Y - minPoint.Y) < 0.0001)
                        maxPoint += new XYZ(0.0, 0.01, 0.0);
                    if (Math.Abs(maxPoint.Z - minPoint.Z) < 0.0001)
                        maxPoint += new XYZ(0.0, 0.0, 0.01);

                    return new Outline(minPoint, maxPoint);
                }
            }
            catch
            {
                return new Outline(new XYZ(-0.1, -0.1, -0.1), new XYZ(0.1, 0.1, 0.1));
            }
        }

        /// <summary>
        /// Returning true makes Revit also call RenderScene during the transparent pass, which
        /// RenderScene tells apart through DrawContext.IsTransparentPass.
        /// </summary>
        public bool UseInTransparentPass(View view)
        {
            return true;
        }

        public void RenderScene(View view, DisplayStyle displayStyle)
        {
            try
            {
                IList<XYZ> corners;
                SegmentColor colorToUse;
                bool isSnapped;
                CornerKind? matchedKind;
                XYZ snapPoint;

                // The state is copied under the lock so that drawing runs without holding it.
                // ToList copies the corners because UpdateGeometry keeps the caller's list by
                // reference.
                lock (_sync)
                {
                    if (!_isActive || _corners == null || _corners.Count < 8)
                        return;

                    corners = _corners.ToList();
                    colorToUse = _color;
                    isSnapped = _isSnapped;
                    matchedKind = _matchedKind;
                    snapPoint = _snapPoint;
                }

                // The transparent pass draws only the filled faces and then returns, so the edges
                // and cross are drawn once, in the other pass.
                if (DrawContext.IsTransparentPass())
                {
                    RenderHighlightGeometry(corners, colorToUse, isSnapped, matchedKind);
                    return;
                }

                DrawHighlightLines(corners, isSnapped, matchedKind);

                // Render cross at snap location when snapped
                if (isSnapped && snapPoint != null)
                {
                    RenderCrossMarker(snapPoint, corners, matchedKind);
                }
            }
            catch
            {
                // Swallow — Direct Context 3D must not crash the model.
            }
        }

        /// <summary>
        /// Clears any earlier geometry and snap data, so nothing is drawn until UpdateGeometry
        /// supplies corners; the colour given here is used only for face fills.
        /// </summary>
        public void Activate(SegmentColor color)
        {
            lock (_sync)
            {
                _isActive = true;
                _color = color;
                _corners = null;
                _isSnapped = false;
                _matchedKind = null;
                _snapPoint = null;
            }
        }

        /// <summary>
        /// Clears everything under the lock, after which CanExecute returns false and RenderScene
        /// draws nothing.
        /// </summary>
        public void Deactivate()
        {
            lock (_sync)
            {
                _isActive = false;
                _corners = null;
                _isSnapped = false;
                _matchedKind = null;
                _snapPoint = null;
            }
        }

        /// <summary>
        /// Stores the list as given, without copying it. A list with fewer than eight corners
        /// suppresses all drawing, and the ordering described for the type must be kept, since
        /// every index below depends on it.
        /// </summary>
        public void UpdateGeometry(IList<XYZ> cornersInOrder, bool isSnapped, CornerKind? matchedKind, XYZ snapPoint = null)
        {
            lock (_sync)
            {
                _corners = cornersInOrder;
                _isSnapped = isSnapped;
                _matchedKind = matchedKind;
                _snapPoint = snapPoint;
            }
        }

        /// <summary>
        /// Picks an opaque outline colour, since the fourth value 0 means no transparency. For
        /// example, Start or End gives (255,200,0), and SideWidth kinds give (0,220,255). With no
        /// kind, or a kind not listed here, it gives (255,200,0) when snapped and white when not.
        /// </summary>
        private static ColorWithTransparency GetColorForCornerKind(CornerKind? matchedKind, bool isSnapped)
        {
            if (matchedKind.HasValue)
            {
                switch (matchedKind.Value)
                {
                    case CornerKind.Start:
                    case CornerKind.End:
                        return new ColorWithTransparency(255, 200, 0, 0);
                    case CornerKind.SideWidthStart:
                    case CornerKind.SideWidthEnd:
                        return new ColorWithTransparency(0, 220, 255, 0);
                    case CornerKind.SideLengthStart:
                    case CornerKind.SideLengthEnd:
                        return new ColorWithTransparency(100, 255, 120, 0);
                    case CornerKind.HostFaceCorner:
                        return new ColorWithTransparency(200, 120, 255, 0);
                }
            }
            return isSnapped
                ? new ColorWithTransparency(255, 200, 0, 0)
                : new ColorWithTransparency(255, 255, 255, 0);
        }

        /// <summary>
        /// The cross is oriented by the 0→4 edge as height and the 0→1 edge as length. An edge
        /// shorter than 1e-6 falls back to the Z or X axis, so a zero-length edge cannot be
        /// normalised.
        /// </summary>
        private static void RenderCrossMarker(XYZ centerPoint, IList<XYZ> corners, CornerKind? matchedKind)
        {
            if (corners.Count < 8)
                return;

            var heightEdge = corners[4] - corners[0];
            var heightDir = heightEdge.GetLength() >= 1e-06 ? heightEdge.Normalize() : XYZ.BasisZ;

            var lengthEdge = corners[1] - corners[0];
            var lengthDir = lengthEdge.GetLength() >= 1e-06 ? lengthEdge.Normalize() : XYZ.BasisX;

            // isSnapped is passed as true, so with no matched kind the cross is always
            // (255,200,0), never white.
            var crossColor = GetColorForCornerKind(matchedKind, true);

            DirectContext3DRenderer.DrawCrossMarker(centerPoint, heightDir, lengthDir, crossColor);
        }

        private static void RenderHighlightGeometry(IList<XYZ> corners, SegmentColor color, bool isSnapped, CornerKind? matchedKind)
        {
            // A lower transparency value means more opaque, so snapped faces (60) show more
            // strongly than unsnapped ones (100).
            byte transparency = (byte)(isSnapped ? 60 : 100);

            ColorWithTransparency colorToUse;
            if (matchedKind.HasValue)
            {
                switch (matchedKind.Value)
                {
                    case CornerKind.SideWidthStart:
                    case CornerKind.SideWidthEnd:
                        colorToUse = new ColorWithTransparency(80, 180, 255, transparency);
                        break;
                    case CornerKind.SideLengthStart:
                    case CornerKind.SideLengthEnd:
                        colorToUse = new ColorWithTransparency(80, 220, 120, transparency);
                        break;
                    case CornerKind.HostFaceCorner:
                        colorToUse = new ColorWithTransparency(180, 120, 255, transparency);
                        break;
                    // Start and End, along with any unlisted kind, use the segment's own colour,
                    // as when no kind is matched.
                    default:
                        colorToUse = new ColorWithTransparency((uint)color.R, (uint)color.G, (uint)color.B, transparency);
                        break;
                }
            }
            else
            {
                colorToUse = new ColorWithTransparency((uint)color.R, (uint)color.G, (uint)color.B, transparency);
            }

            // Five faces are drawn, the 4–7 ring and the four sides, each split into two
            // triangles, for 30 points and 10 triangles. The face of the 0–3 ring is not part of
            // this list.
            RenderHighlightQuad(new List<XYZ>
            {
                corners[4], corners[5], corners[6],
                corners[4], corners[6], corners[7],

                corners[0], corners[1], corners[5],
                corners[0], corners[5], corners[4],

                corners[1], corners[2], corners[6],
                corners[1], corners[6], corners[5],

                corners[2], corners[3], corners[7],
                corners[2], corners[7], corners[6],

                corners[3], corners[0], corners[4],
                corners[3], corners[4], corners[7]
            }, colorToUse);
        }

        private static void DrawHighlightLines(IList<XYZ> corners, bool isSnapped, CornerKind? matchedKind)
        {
            var outlineColor = GetColorForCornerKind(matchedKind, isSnapped);

            // Lists the 12 box edges as 24 endpoints in pairs: the two rings, then the four edges
            // joining corner i to corner i+4.
            DrawLineSegments(
                new List<XYZ>
                {
                    corners[0], corners[1],
                    corners[1], corners[2],
                    corners[2], corners[3],
                    corners[3], corners[0],

                    corners[4], corners[5],
                    corners[5], corners[6],
                    corners[6], corners[7],
                    corners[7], corners[4],

                    corners[0], corners[4],
                    corners[1], corners[5],
                    corners[2], corners[6],
                    corners[3], corners[7]
                },
                outlineColor);
        }

        /// <summary>
        /// Writes one vertex per point and joins each pair (2i, 2i+1) into a line. Example: 24
        /// points give 12 lines, and an odd last point gets no line. Indices are shorts, so point
        /// positions must fit in a short. Errors are swallowed.
        /// </summary>
        private static void DrawLineSegments(IList<XYZ> points, ColorWithTransparency color)
        {
            if (points == null || points.Count < 2)
                return;

            try
            {
                var vertexFormat = new VertexFormat(VertexFormatBits.PositionColored);
                int vertexCount = points.Count;
                int vertexBufferSize = vertexCount * VertexPositionColored.GetSizeInFloats();

                using (var vertexBuffer = new VertexBuffer(vertexBufferSize))
                {
                    // The buffer must be mapped before vertices are written and unmapped before it
                    // is flushed; the index buffer below follows the same order.
                    vertexBuffer.Map(vertexBufferSize);
                    var vertexStream = vertexBuffer.GetVertexStreamPositionColored();
                    foreach (var point in points)
                        vertexStream.AddVertex(new VertexPositionColored(point, color));
                    vertexBuffer.Unmap();

                    // Integer division drops any unpaired final point.
                    int lineCount = vertexCount / 2;
                    int indexBufferSize = lineCount * IndexLine.GetSizeInShortInts();

                    using (var indexBuffer = new IndexBuffer(indexBufferSize))
                    {
                        indexBuffer.Map(indexBufferSize);
                        var indexStream = indexBuffer.GetIndexStreamLine();
                        for (int i = 0; i < lineCount; i++)
                            indexStream.AddLine(new IndexLine((short)(i * 2), (short)(i * 2 + 1)));
                        indexBuffer.Unmap();

                        using (var effect = new EffectInstance(VertexFormatBits.PositionColored))
                        {
                            // The vertex buffer and index buffer are disposed only after
                            // FlushBuffer returns, because their using blocks enclose the call.
                            DrawContext.FlushBuffer(vertexBuffer, vertexCount, indexBuffer, indexBufferSize, vertexFormat, effect, PrimitiveType.LineList, 0, lineCount);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like DrawLineSegments but groups points in threes: the 30 points from
        /// RenderHighlightGeometry give 10 triangles, and leftover points past a multiple of three
        /// are ignored.
        /// </summary>
        private static void RenderHighlightQuad(IList<XYZ> points, ColorWithTransparency color)
        {
            if (points == null || points.Count < 3)
                return;

            try
            {
                var vertexFormat = new VertexFormat(VertexFormatBits.PositionColored);
                int vertexCount = points.Count;
                int vertexBufferSize = vertexCount * VertexPositionColored.GetSizeInFloats();

                using (var vertexBuffer = new VertexBuffer(vertexBufferSize))
                {
                    vertexBuffer.Map(vertexBufferSize);
                    var vertexStream = vertexBuffer.GetVertexStreamPositionColored();
                    foreach (var point in points)
                        vertexStream.AddVertex(new VertexPositionColored(point, color));
                    vertexBuffer.Unmap();

                    int triangleCount = vertexCount / 3;
                    int indexBufferSize = triangleCount * IndexTriangle.GetSizeInShortInts();

                    using (var indexBuffer = new IndexBuffer(indexBufferSize))
                    {
                        indexBuffer.Map(indexBufferSize);
                        var indexStream = indexBuffer.GetIndexStreamTriangle();
                        for (int i = 0; i < triangleCount; i++)
                        {
                            // Each triangle uses three consecutive vertices, so no vertex is
                            // shared between triangles.
                            short first = (short)(i * 3);
                            indexStream.AddTriangle(new IndexTriangle(first, (short)(first + 1), (short)(first + 2)));
                        }
                        indexBuffer.Unmap();

                        using (var effect = new EffectInstance(VertexFormatBits.PositionColored))
                        {
                            // The triangles are drawn with the colour stored in each vertex, and
                            // any error in this drawing path is swallowed by the catch below.
                            DrawContext.FlushBuffer(vertexBuffer, vertexCount, indexBuffer, indexBufferSize, vertexFormat, effect, PrimitiveType.TriangleList, 0, triangleCount);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
