/*
 * Maps form settings and the length-group conflict policy to a SegmentScope, and offers two small
 * predicates over the scope and the policy. ChooseScope checks its inputs in a fixed order, and
 * the first rule that applies decides the result.
 */
using System;
using System.Collections.Generic;
using Model;

namespace App.Segments
{
    /// <summary>
    /// 面アンカー生成時のインスタンス選択ポリシーを解決するユーティリティ。
    /// </summary>
    public static class InstanceScopeChooser
    {
        /// <summary>
        /// 指定条件から投影対象インスタンスの取得戦略を解決します。
        /// </summary>
        /// <param name="allInstances">同長さグループ全体を対象にするか。</param>
        /// <param name="instanceIds">
        /// フォームで指定されたインスタンスID一覧（null の場合は未指定）。
        /// </param>
        /// <param name="lengthGroupConflictPolicy">同長さグループ重複時ポリシー。</param>
        /// <returns>インスタンス選択戦略。</returns>
        public static SegmentScope ChooseScope(
            bool allInstances,
            System.Collections.Generic.IReadOnlyList<System.Guid> instanceIds,
            InstanceMode lengthGroupConflictPolicy)
        {
            if (!allInstances)
            {
                return SegmentScope.AllInstances;
            }

            // With allInstances set, an explicit id list decides first: one id selects
            // SingleInstance and two or more select LengthGroup, while a null or empty list falls
            // through to the policy.
            if (instanceIds != null && instanceIds.Count == 1)
            {
                return SegmentScope.SingleInstance;
            }

            if (instanceIds != null && instanceIds.Count > 1)
            {
                return SegmentScope.LengthGroup;
            }

            // Only when no ids were given does the policy matter: Unique yields DefaultOnly and
            // any other mode yields AllInstances.
            if (lengthGroupConflictPolicy == InstanceMode.Unique)
            {
                return SegmentScope.DefaultOnly;
            }

            return SegmentScope.AllInstances;
        }

        /// <summary>
        /// 帰属IDを保持するインスタンス戦略であるかを判定します。
        /// </summary>
        /// <param name="strategy">インスタンス戦略。</param>
        /// <returns>
        /// `LengthGroup` または `SingleInstance` の場合は true。
        /// それ以外は false。
        /// </returns>
        public static bool IsGroupedScope(
            SegmentScope strategy)
        {
            // Exactly the two scopes that ChooseScope derives from an explicit id list count as
            // grouped.
            return strategy == SegmentScope.LengthGroup || strategy == SegmentScope.SingleInstance;
        }

        /// <summary>
        /// 一意ポリシーかつ重複未検出状態であるかを判定します。
        /// </summary>
        /// <param name="policy">同長さグループ重複時ポリシー。</param>
        /// <param name="hasDuplicates">重複検出状態。</param>
        /// <returns>一意ポリシーで重複が無い場合は true。</returns>
        public static bool IsUniqueOnly(
            InstanceMode policy,
            bool hasDuplicates)
        {
            // The result is false whenever duplicates were found, whatever the policy.
            return policy == InstanceMode.Unique && !hasDuplicates;
        }
    }
}
