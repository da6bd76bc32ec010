/*
 * Gives any non-generic sequence an IndexOf that returns the zero-based position of the first
 * match, or -1 when nothing matches.
 */
using System.Collections;
using System.Collections.Generic;


namespace vStock.UserControls
{
    public static class EnumerableExtensions
    {
        public static int IndexOf(this IEnumerable self, object obj)
        {
            int index = -1;
            IEnumerator enumerator = self.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                // Both sides are typed object, so this compares references: equal but distinct
                // instances, such as two separately boxed values, never match.
                if (enumerator.Current == obj)
                {
                    index = i;
                    break;
                }
                i++;
            }
            return index;
        }
    }
}
