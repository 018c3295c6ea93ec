using System;
using System.Collections.Generic;
using System.Linq;

namespace TALNENOR.ViewModels.Helpers
{
    public static class IEnumerableExtension
    {
        public static IEnumerable<T> TakeLast<T>(
            this IEnumerable<T> source, int N)
        {
            // Count() enumerates the source once and Skip enumerates it again. N greater than the
            // count returns everything.
            return source.Skip(System.Math.Max(0, source.Count() - N));
        }

        public static void ForEachItem<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs the action on each item in order; the source is enumerated once.
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
