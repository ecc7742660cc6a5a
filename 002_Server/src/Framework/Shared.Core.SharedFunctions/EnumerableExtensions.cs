using System;
using System.Collections.Generic;

namespace Daltetec.Framework.Shared.Core.SharedFunctions {

    public static class EnumerableExtensions {

        /// <summary>The single item as a sequence of one.</summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item) {
            yield return item;
        }

        /// <summary>Runs the action for every item, in order.</summary>
        public static void AllExecute<T>(this IEnumerable<T> items, Action<T> action) {
            foreach (T item in items) {
                action(item);
            }
        }
    }
}
