using System;
using System.Collections.Generic;

namespace App.Segments
{
    /// <summary>
    /// 辞書データ中の InstanceId を抽出するユーティリティ。
    /// </summary>
    public static class DistinctFilter
    {
        /// <summary>
        /// プライマリ LengthLine と辞書データを照合して、対象 InstanceId 一覧を抽出します。
        /// </summary>
        /// <param name="primaryInstanceId">プライマリ LengthLine の InstanceId。</param>
        /// <param name="dictionaryInstanceIds">辞書データ中の InstanceId 一覧。</param>
        /// <param name="isTargetLengthLine">
        /// InstanceId を `ElementRegistry.LengthLines` に通した結果が `Line` かを判定する関数。
        /// </param>
        /// <returns>重複除外済みの InstanceId 一覧。</returns>
        public static IReadOnlyList<Int64> FilterDistinct(
            Int64? primaryInstanceId,
            IEnumerable<Int64> dictionaryInstanceIds,
            Func<Int64, Boolean> isTargetLengthLine)
        {
            // dictionaryInstanceIds is not null-checked and is enumerated below; passing null
            // throws when the loop starts.
            if (isTargetLengthLine == null)
            {
                throw new ArgumentNullException(nameof(isTargetLengthLine));
            }

            var result = new List<Int64>();
            var seen = new HashSet<Int64>();

            // The primary id, when it passes the filter, always comes first. The seen set keeps
            // the first occurrence of each id and preserves order.
            if (primaryInstanceId.HasValue &&
                isTargetLengthLine(primaryInstanceId.Value) &&
                seen.Add(primaryInstanceId.Value))
            {
                result.Add(primaryInstanceId.Value);
            }

            foreach (var instanceId in dictionaryInstanceIds)
            {
                // Ids that fail the predicate are dropped even if they are repeated.
                if (isTargetLengthLine(instanceId) && seen.Add(instanceId))
                {
                    result.Add(instanceId);
                }
            }

            return result;
        }
    }
}
