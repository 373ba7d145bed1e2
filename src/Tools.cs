/*
 * Checks text for any of several substrings, using ordinal or case-insensitive comparison.
 */
using System;
using System.Windows;

namespace CPU_Benchmark
{
    class Tools
    {
        public bool StrContainsAny(string text, bool ignoreCase, params string[] items)
        {
            // Blank text, a null or empty list, or a list of only blank items all yield false,
            // because blank items are skipped rather than matched.
            if (string.IsNullOrWhiteSpace(text)) return false;
            if (items != null && items.Length > 0)
            {
                StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                foreach (string item in items)
                {
                    if (string.IsNullOrWhiteSpace(item)) continue;
                    if (text.IndexOf(item, comparison) != -1) return true;
                }
            }
            return false;
        }
    }
}
