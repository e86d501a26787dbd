/*
 * Two LINQ-style helpers over any sequence: DistinctBy keeps the first element seen for each key,
 * and WithIndex pairs each element with its zero-based position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralnoTia.Extensions
{
    public static class ListExtension
    {
        /// <summary>
        /// 根据属性进行去重 可一对多
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="source"></param>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // The set is built fresh each time the result is enumerated, because the iterator body
            // runs only then; for keys a, b, a it yields the first and second elements.
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
        /// <summary>
        /// 生成IEnumerable&lt;（类型，元素序号）&gt;
        /// </summary>
        /// <typeparam name="T">元素类型</typeparam>
        /// <param name="self">要生成序列的数组</param>
        /// <returns>生成的序列</returns>
        public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> self) => self.Select((item, index) => (item, index));
    }
}
