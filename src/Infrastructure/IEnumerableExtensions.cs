/*
 * Adds two sequence helpers. Each runs an action on every item, with or without a running
 * zero-based index. Batch splits a sequence into arrays of a fixed size, with a shorter last array
 * for leftover items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure
{
    public static class IEnumerableExtensions
    {
        public static void Each<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            // Routes through the indexed overload so both overloads share its null handling.
            Each(source, (c, i) => action(c));
        }

        public static void Each<TSource>(this IEnumerable<TSource> source, Action<TSource, int> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            // A null source is treated as empty, while a null action throws.
            if (source == null)
                return;

            int index = 0;

            foreach (TSource item in source)
            {
                action(item, index++);
            }
        }

        public static IEnumerable<TSource[]> Batch<TSource>(this IEnumerable<TSource> source, int batchSize)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (batchSize <= 0)
                throw new ArgumentException("BatchSize should be greater than 0.", "batchSize");

            // PerformBatch is an iterator, so its body waits until enumeration; checking here
            // makes bad arguments throw as soon as Batch is called.
            return PerformBatch(source, batchSize);
        }

        private static IEnumerable<TSource[]> PerformBatch<TSource>(IEnumerable<TSource> source, int batchSize)
        {
            var batch = new List<TSource>();
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    // ToArray copies the items, so clearing the list does not change the batch
                    // already returned.
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }

            // Returns leftover items, so 7 items in batches of 3 give sizes 3, 3 and 1.
            if (batch.Count > 0)
                yield return batch.ToArray();
        }
    }
}
