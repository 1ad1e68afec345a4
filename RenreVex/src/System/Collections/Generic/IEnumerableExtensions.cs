/*
 * Splits sequences into arrays or ArraySegments, either by a fixed block size (Slice) or by a
 * target block count (Balance), and adds merging, prefix testing and ForEach helpers. The
 * splitters copy the input to one array and fill every block but the last inside Parallel.For,
 * whose upper bound is exclusive. They then build the last block, which may be shorter, on the
 * calling thread.
 */
using System.Linq;
using System.Threading.Tasks;

namespace System.Collections.Generic
{
    public static class IEnumerableExtensions
    {
        public static T[][] Slice<T>(this IEnumerable<T> data, int blockSize)
        {
            // e.g. 10 items in blocks of 4: blockCount is 3, Parallel.For fills blocks 0 and 1,
            // and the last block gets 10 % 4 = 2 items; with 8 items the remainder is 0, so the
            // last block holds a full 4.
            int blockCount = (int)Math.Ceiling((double)data.Count() / blockSize);
            T[][] result = new T[blockCount][];
            T[] arr = data.ToArray();
            Parallel.For(0, blockCount - 1, blockId =>
            {
                var block = new T[blockSize];
                Array.Copy(arr, blockId * blockSize, block, 0, block.Length);
                result[blockId] = block;
            });
            int lastSize = data.Count() % blockSize;
            lastSize = lastSize == 0 ? blockSize : lastSize;
            var last = new T[lastSize];
            Array.Copy(arr, (blockCount - 1) * blockSize, last, 0, last.Length);
            result[result.Length - 1] = last;
            return result;
        }

        public static ArraySegment<T>[] SliceToArraySegment<T>(this IEnumerable<T> data, int blockSize)
        {
            // A block size larger than the input is cut to the input length, giving one segment;
            // all segments view the same copied array rather than holding copies of their own.
            if (blockSize > data.Count())
            {
                blockSize = data.Count();
            }
            int blockCount = (int)Math.Ceiling((double)data.Count() / blockSize);
            ArraySegment<T>[] result = new ArraySegment<T>[blockCount];
            T[] arr = data.ToArray();
            Parallel.For(0, blockCount - 1, blockId =>
            {
                result[blockId] = new ArraySegment<T>(arr, blockId * blockSize, blockSize);
            });
            int lastSize = data.Count() % blockSize;
            lastSize = lastSize == 0 ? blockSize : lastSize;
            var last = new ArraySegment<T>(arr, (blockCount - 1) * blockSize, lastSize);
            result[result.Length - 1] = last;
            return result;
        }

        public static ArraySegment<T>[] BalanceToArraySegment<T>(this IEnumerable<T> data, int blockCount)
        {
            if (blockCount > data.Count())
            {
                blockCount = data.Count();
            }
            // blockCount is capped at the item count, then recomputed from the rounded-up size,
            // e.g. 10 items in 4 blocks: size ceil(2.5) = 3, count stays 4, and the last size is
            // 10 - 9 = 1.
            int blockSize = (int)Math.Ceiling(data.Count() / (float)blockCount);
            if (blockSize > 0) blockCount = (int)Math.Ceiling(data.Count() / (float)blockSize);
            ArraySegment<T>[] result = new ArraySegment<T>[blockCount];
            T[] arr = data.ToArray();
            int lastSize = data.Count() - (blockCount - 1) * blockSize;
            Parallel.For(0, blockCount - 1, blockId =>
            {
                var segment = new ArraySegment<T>(arr, blockId * blockSize, blockSize);
                result[blockId] = segment;
            });
            var last = new ArraySegment<T>(arr, (blockCount - 1) * blockSize, lastSize);
            result[result.Length - 1] = last;
            return result;
        }

        public static T[][] Balance<T>(this IEnumerable<T> data, int blockCount)
        {
            // The block count is cut to the blocks the rounded-up size fills, so the last block
            // is never negative: 7 items in 5 blocks gives 2, 2, 2 and 1.
            int blockSize = (int)Math.Ceiling(data.Count() / (float)blockCount);
            if (blockSize > 0) blockCount = (int)Math.Ceiling(data.Count() / (float)blockSize);
            T[][] result = new T[blockCount][];
            T[] arr = data.ToArray();
            int lastSize = data.Count() - (blockCount - 1) * blockSize;
            Parallel.For(0, blockCount - 1, blockId =>
            {
                var block = new T[blockSize];
                Array.Copy(arr, blockId * blockSize, block, 0, block.Length);
                result[blockId] = block;
            });
            var last = new T[lastSize];
            Array.Copy(arr, (blockCount - 1) * blockSize, last, 0, last.Length);
            result[result.Length - 1] = last;
            return result;
        }

        public static List<T> Merge<T>(this IEnumerable<T> data, params IEnumerable<T>[] append)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (append == null)
            {
                throw new ArgumentNullException(nameof(append));
            }
            // The result is a new list: data first, then each appended sequence in argument order;
            // no input is changed.
            var list = new List<T>(data);
            foreach (var item in append)
            {
                list.AddRange(item);
            }
            return list;
        }

        public static bool StartWith<T>(this IEnumerable<T> source, IEnumerable<T> bytes)
        {
            // Both sequences are counted first, so a source shorter than the prefix fails at once;
            // an empty prefix always matches.
            int sourceLen = source.Count();
            int bytesLen = bytes.Count();
            if (sourceLen < bytesLen)
            {
                return false;
            }
            return source.Take(bytesLen).SequenceEqual(bytes);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
        {
            // The count is taken once and items are fetched by ElementAt, which walks a non-list
            // sequence again from its start for each index; the callback gets each item with its
            // zero-based position.
            for (int count = items.Count(), i = 0; i < count; i++)
            {
                var item = items.ElementAt(i);
                action(item, i);
            }
        }
    }
}
