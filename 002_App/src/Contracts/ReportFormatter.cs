namespace Contracts
{
    /// <summary>
    /// Форматирование фрагментов строк отчёта.
    /// </summary>
    public static class ReportFormatter
    {
        #region Методы

        /// <summary>
        /// Фрагмент записи отчёта; при состоянии, отличном от исходного, — краткое сообщение с меткой и состоянием.
        /// </summary>
        public static string FormatEntry(bool useAlternate, ReadinessState state, string label, int count, int extra, int index)
        {
            string prefix, extraText;
            // Any state other than the default returns only the label and state, and count, extra
            // and index are ignored.
            if (state != default(ReadinessState)) return string.Format(Resources.StringTable.ev(), label, state);
            prefix = useAlternate ? Resources.StringTable.ew() : Resources.StringTable.eW();
            // A positive extra count is formatted with a mode-dependent word. Zero or negative
            // uses a fixed text rather than an empty string, unlike the other methods.
            extraText = extra > 0 ? string.Format(Resources.StringTable.eX(), extra, useAlternate ? Resources.StringTable.ex() : Resources.StringTable.CachedText349()) : Resources.StringTable.dH();
            // Arguments map to {0} through {4} as prefix, label, index, count, extra text, so the
            // resource string must use this order.
            return string.Format(Resources.StringTable.eY(), prefix, label, index, count, extraText);
        }

        /// <summary>
        /// Фрагмент с количеством и необязательным дополнительным количеством.
        /// </summary>
        public static string FormatCount(bool useAlternate, int count, int extra)
        {
            string prefix = useAlternate ? Resources.StringTable.ew() : Resources.StringTable.eW();
            // Zero or negative extra leaves nothing after the count.
            string extraText = extra > 0 ? string.Format(Resources.StringTable.ey(), extra) : string.Empty;
            return string.Format(Resources.StringTable.eZ(), prefix, count, extraText);
        }

        /// <summary>
        /// Фрагмент с количеством, меткой и необязательным дополнительным количеством.
        /// </summary>
        public static string FormatLabel(bool useAlternate, string label, int count, int extra)
        {
            string prefix = useAlternate ? Resources.StringTable.ew() : Resources.StringTable.eW();
            // The label is repeated inside the extra part, so the same label appears twice when
            // extra is positive.
            string extraText = extra > 0 ? string.Format(Resources.StringTable.ez(), extra, label) : string.Empty;
            return string.Format(Resources.StringTable.FA(), prefix, count, label, extraText);
        }

        /// <summary>
        /// Фрагмент с количеством и диапазоном значений.
        /// </summary>
        public static string FormatRange(bool useAlternate, int count, int from, int to)
        {
            string prefix = useAlternate ? Resources.StringTable.ew() : Resources.StringTable.eW();
            // The alternate flag picks both the prefix and the second argument. The bounds are
            // passed as given and never checked or swapped.
            return string.Format(Resources.StringTable.Fa(), prefix, useAlternate ? Resources.StringTable.Fb() : Resources.StringTable.FB(), count, from, to);
        }

        /// <summary>
        /// Краткий фрагмент из количества и метки.
        /// </summary>
        public static string FormatPair(string label, int count)
        {
            return string.Format(Resources.StringTable.FC(), count, label);
        }

        #endregion
    }
}
