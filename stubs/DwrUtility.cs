// Stand-in for the maker's utility library (DwrUtility), which is not to be had: only the
// members this program calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DwrUtility
{
    public static class CollectionExt
    {
        /// <summary>
        /// Items of first whose key second lacks.
        /// </summary>
        public static IEnumerable<T> Except<T, T2, K>(this IEnumerable<T> first, IEnumerable<T2> second,
            Func<T, K> key1, Func<T2, K> key2)
        {
            var keys = new HashSet<K>(second.Select(key2));
            return first.Where(p => !keys.Contains(key1(p)));
        }

        public static Dictionary<K, V> ToDict<T, K, V>(this IEnumerable<T> src, Func<T, K> key,
            Func<T, V> value, bool skipRepeats, IEqualityComparer<K> comparer)
        {
            var dict = new Dictionary<K, V>(comparer);
            foreach (var item in src)
            {
                if (!skipRepeats || !dict.ContainsKey(key(item)))
                {
                    dict.Add(key(item), value(item));
                }
            }
            return dict;
        }

        /// <summary>
        /// Hands on the list in batches, with the 1-based positions of their first and last items.
        /// </summary>
        public static void ForBatch<T>(this List<T> list, int size, Action<List<T>, int, int> action)
        {
            for (var i = 0; i < list.Count; i += size)
            {
                var items = list.Skip(i).Take(size).ToList();
                action(items, i + 1, i + items.Count);
            }
        }

        public static bool HasRow<T>(this IEnumerable<T> list)
        {
            return list != null && list.Any();
        }
    }

    public static class StringExt
    {
        public static bool IsContains(this string text, string value)
        {
            return text != null && value != null
                && text.Contains(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }

    public static class TaskExt
    {
        public class TaskMessage<T>
        {
            public Action Start { get; set; }
            /// <summary>
            /// Index, item, finished before it, finished with it.
            /// </summary>
            public Action<int, T, int, int> Processed { get; set; }
        }

        /// <summary>
        /// Runs at most threads items at once; once the token is cancelled no item starts.
        /// </summary>
        public static void RunTaskLimited<T>(this List<T> items, int threads, Action<int, T> action,
            TaskMessage<T> message, CancellationToken token)
        {
            message?.Start?.Invoke();
            var finished = 0;
            var options = new ParallelOptions { MaxDegreeOfParallelism = threads, CancellationToken = token };
            try
            {
                Parallel.ForEach(items, options, (item, state, index) =>
                {
                    action((int)index, item);
                    var done = Interlocked.Increment(ref finished);
                    message?.Processed?.Invoke((int)index, item, done - 1, done);
                });
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
