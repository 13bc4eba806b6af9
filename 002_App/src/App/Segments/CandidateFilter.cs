/*
 * Keeps only the anchors that face the same way as a frame and lie close to it: each anchor's
 * normal must nearly match the frame normal, and its origin must be within the profile's Pitch of
 * the frame point along that normal. The surviving anchors keep their input order.
 */
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.Segments
{
    /// <summary>Face の Normal からアンカー候補を抽出するユーティリティ。</summary>
    public static class CandidateFilter
    {
        // 互換性チェックのための閾値（0.99 ≒ 8.1度）
        private const double NormalCompatibilityThreshold = 0.99;

        /// <summary>
        /// フィルタ済みノーマルアンカーのコレクションをワールド座標とフレームの法線でフィルタリングします。
        /// </summary>
        /// <param name="anchors">フィルタリング対象のノーマルアンカーコレクション。</param>
        /// <param name="framePoint">フレームの上のPointXYZ</param>
        /// <param name="frameNormal">抽出するアンカーの法線。</param>
        /// <param name="options">抽出オプション（平面距離閾値を含む）。</param>
        /// <returns>条件を満たすフィルタ済みノーマルアンカーのリスト。</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="anchors"/> が null の場合。
        /// </exception>
        public static IReadOnlyList<Anchor> FilterCandidates(
            IReadOnlyList<Anchor> anchors,
            Lormetra.Segments.Domain.ValueObjects.Point3D framePoint,
            Lormetra.Segments.Domain.ValueObjects.Vector3D frameNormal,
            ProfileParameters options)
        {
            if (anchors == null)
            {
                throw new System.ArgumentNullException(nameof(anchors));
            }

            // 目標法線を正規化
            var targetNormal = frameNormal.Normalize();

            var result = new List<Anchor>();

            foreach (var anchor in anchors)
            {
                // Both normals are unit length, so their dot product is the cosine of the angle
                // between them; for example a dot of 0.985 falls below the threshold and the
                // anchor is skipped, while 0.995 passes.
                var anchorNormal = anchor.Normal.Normalize();

                // 平面角度の差異による互換性チェック
                if (anchorNormal.Dot(targetNormal) < NormalCompatibilityThreshold)
                {
                    continue;
                }

                // The distance is measured along the target normal from framePoint, and a value
                // exactly equal to Pitch still passes.
                if (GeometryMath.AxisProjectionLength(anchor.Origin, framePoint, targetNormal) > options.Pitch)
                {
                    continue;
                }

                result.Add(anchor);
            }

            return result;
        }
    }
}
