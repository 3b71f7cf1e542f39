/*
 * Lists a tree depth first with a stack of enumerators instead of recursion; each item comes
 * before its children, and those before the item's later siblings.
 */
using System;
using System.Collections.Generic;

namespace Welririx.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Every item and, depth first, everything below it by the children function.</summary>
        public static IEnumerable<T> Descendants<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            var stack = new Stack<IEnumerator<T>>();
            stack.Push(source.GetEnumerator());
            while (stack.Count > 0)
            {
                IEnumerator<T> e = stack.Peek();
                // A finished level is popped and disposed, so its parent's enumerator resumes
                // where it stopped.
                if (!e.MoveNext()) { stack.Pop().Dispose(); continue; }
                yield return e.Current;
                IEnumerable<T> below = children(e.Current);
                if (below != null) stack.Push(below.GetEnumerator());
            }
        }
    }
}
