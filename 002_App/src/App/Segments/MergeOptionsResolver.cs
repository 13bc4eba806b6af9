/*
 * Chooses between the nominal and adjusted profile parameters by looking for host-face corner
 * anchors near a segment that sit close to one another. ResolveMergeOptions always tests with the
 * nominal parameters. HasClosePoints gathers de-duplicated corner positions through
 * CollectCornerPoints and then searches them pairwise.
 */
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.Segments
{
    /// <summary>
    /// フレーム点アンカー選択で使用するユーティリティ。
    /// </summary>
    public static class MergeOptionsResolver
    {
        /// <summary>
        /// 点アンカー選択時に使用するプロファイルパラメータを解決します。
        /// </summary>
        /// <param name="anchors">対象アンカー一覧。</param>
        /// <param name="segment">対象セグメント。</param>
        /// <returns>
        /// フレームを規格面とみなせる場合は調整済みパラメータ、
        /// それ以外は既定パラメータ。
        /// </returns>
        public static ProfileParameters ResolveMergeOptions(
            IReadOnlyList<Anchor> anchors,
            System.Nullable<Segment> segment)
        {
            // A missing segment or no anchors short-circuits to the nominal parameters without any
            // geometry work.
            if (!segment.HasValue || anchors == null || anchors.Count == 0)
            {
                return ProfileParameters.Nominal;
            }

            return HasClosePoints(anchors, segment.Value, ProfileParameters.Nominal) ? ProfileParameters.Adjusted : ProfileParameters.Nominal;
        }

        /// <summary>
        /// 指定アンカー群がフレーム規格面として解釈可能かを判定します。
        /// </summary>
        /// <param name="anchors">対象アンカー一覧。</param>
        /// <param name="segment">対象セグメント。</param>
        /// <param name="options">判定オプション。</param>
        /// <returns>規格面として解釈可能なら true、それ以外は false。</returns>
        public static System.Boolean HasClosePoints(
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            Segment segment,
            ProfileParameters options)
        {
            var points = CollectCornerPoints(anchors, segment, options);
            // At least two distinct corner positions are needed to form a pair.
            if (points.Count < 2)
            {
                return false;
            }

            var threshold = options.Ratio;
            // Every pair is compared once, and the search stops at the first pair within Ratio.
            // CollectCornerPoints already drops any point within Pitch of a kept one, so surviving
            // pairs are more than Pitch apart and a pair can only qualify when Ratio exceeds
            // Pitch.
            for (var first = 0; first < points.Count; first++)
            {
                for (var second = first + 1; second < points.Count; second++)
                {
                    if (points[first].DistanceTo(points[second]) <= threshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 規格面解釈に必要な HostFaceCorner アンカーの位置を抽出します。
        /// </summary>
        /// <param name="anchors">対象アンカー一覧。</param>
        /// <param name="segment">対象セグメント。</param>
        /// <param name="options">抽出オプション。</param>
        /// <returns>重複を除いた規格面角アンカー位置の集合。</returns>
        private static System.Collections.Generic.List<Lormetra.Segments.Domain.ValueObjects.Point3D> CollectCornerPoints(
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            Segment segment,
            ProfileParameters options)
        {
            var result = new System.Collections.Generic.List<Lormetra.Segments.Domain.ValueObjects.Point3D>();
            // The fit tolerance is the larger of Pitch and Offset; for example Pitch 0.01 and
            // Offset 0.05 accept corners up to 0.05 from the segment.
            var fitTolerance = System.Math.Max(options.Pitch, options.Offset);

            foreach (var anchor in anchors)
            {
                if (anchor.Kind != CornerKind.HostFaceCorner)
                {
                    continue;
                }

                if (GeometryMath.DistanceToSegment(anchor.Position, segment.Start, segment.End) > fitTolerance)
                {
                    continue;
                }

                // The first anchor seen at a location wins; later ones within Pitch of any kept
                // point are treated as duplicates.
                if (result.Any(point => point.DistanceTo(anchor.Position) <= options.Pitch))
                {
                    continue;
                }

                result.Add(anchor.Position);
            }

            return result;
        }
    }
}
