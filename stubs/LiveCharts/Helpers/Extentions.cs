// Plain stand-in for LiveCharts 0.9's LiveCharts.Helpers.Extentions (LiveCharts.dll, not served for net48):
// the ForEach extension the screens call on sequences.
using System;
using System.Collections.Generic;

namespace LiveCharts.Helpers
{
    public static class Extentions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> predicate)
        {
            foreach (var item in source)
                predicate(item);
        }
    }
}
