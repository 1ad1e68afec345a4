/*
 * Finds a sub-array inside a sequence through KMP.IndexOf, and builds on it to yield each run of
 * elements lying between a prefix and the next suffix.
 */
using RenreVex.CodePlus.Algorithm;

using System.Collections.Generic;

using System.Linq;



namespace System.Collections.Generic

{

    public static class IEnumerableKmpExtensions

    {

        public static int IndexOf<T>(this IEnumerable<T> source, T[] target) where T : IComparable

        {

            return KMP.IndexOf(source, target);

        }

        public static IEnumerable<T[]> MatchByPrefixAndSuffix<T>(this T[] source, T[] prefix, T[] suffix) where T : IComparable
        {
            int startIndex;
            while ((startIndex = source.IndexOf(prefix)) > -1)
            {
                // Cutting source to just past the prefix makes the next search start inside the
                // body just returned, e.g. prefix [1] and suffix [2] over [1,5,2,1,6,2] yield [5],
                // then [6].
                source = source.Skip(startIndex + prefix.Count()).ToArray();
                var endIndex = source.IndexOf(suffix);
                if (endIndex < 0)
                {
                    break;
                }
                yield return source.Take(endIndex).ToArray();
            }
        }

    }

}
