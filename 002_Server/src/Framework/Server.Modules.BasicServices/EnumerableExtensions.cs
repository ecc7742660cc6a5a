using System;
using System.Collections.Generic;

namespace Daltetec.Framework.Server.Modules.BasicServices {

    /// <summary>
    /// AsEnumerable and AllExecute of Daltetec.Framework.Shared.Core.SharedFunctions for the module's own namespace: several
    /// parts of the generated data layer call them without importing SharedFunctions, others import it. Declared here, they
    /// are found before any imported namespace, so neither kind of file sees two candidates.
    /// </summary>
    internal static class EnumerableExtensions {

        public static IEnumerable<T> AsEnumerable<T>(this T item) {
            return Shared.Core.SharedFunctions.EnumerableExtensions.AsEnumerable(item);
        }

        public static void AllExecute<T>(this IEnumerable<T> items, Action<T> action) {
            Shared.Core.SharedFunctions.EnumerableExtensions.AllExecute(items, action);
        }
    }
}
