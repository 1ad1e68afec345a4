/*
 * Dequeues from the head until at most len items remain, so the newest are kept, and returns the
 * same queue for chaining.
 */
namespace System.Collections.Generic

{

    public static class QueueExtensions

    {

        public static Queue<T> Discard<T>(this Queue<T> queue, int len)

        {

            while (queue.Count > len)

            {

                queue.Dequeue();

            }

            return queue;

        }

    }

}
