/*
 * Times a delegate call with a Stopwatch and reports the whole elapsed milliseconds through ms.
 * The typed Func and Action overloads forward to the Delegate overload, which runs the call
 * through DynamicInvoke; the Func overloads cast the boxed result back to T.
 */
namespace System

{

    public static class DelegateExtensions
    {
        public static Object InvokeAndTime(this Delegate callback, out long ms, params Object[] args)
        {
            var sw = new Diagnostics.Stopwatch();
            sw.Start();
            // DynamicInvoke wraps any exception from the callback in TargetInvocationException; a
            // wrong argument count or type also throws here, before the callback runs.
            var value = callback.DynamicInvoke(args);
            sw.Stop();
            // ElapsedMilliseconds is truncated, so a call shorter than one millisecond reports 0.
            ms = sw.ElapsedMilliseconds;
            return value;
        }

        public static T InvokeAndTime<T>(this Func<T> callback, out long ms)
        {
            // The cast selects the Delegate overload; without it the call would bind to this same
            // method and recurse.
            return (T)((Delegate)callback).InvokeAndTime(out ms);
        }

        public static T InvokeAndTime<T, T1>(this Func<T1, T> callback, T1 arg1, out long ms)
        {
            // Because out ms comes first, only the params Delegate overload fits this argument
            // order, and arg1 travels in its object array.
            return (T)callback.InvokeAndTime(out ms, arg1);
        }

        public static T InvokeAndTime<T, T1, T2>(this Func<T1, T2, T> callback, T1 arg1, T2 arg2, out long ms)
        {
            return (T)callback.InvokeAndTime(out ms, arg1, arg2);
        }

        public static T InvokeAndTime<T, T1, T2, T3>(this Func<T1, T2, T3, T> callback, T1 arg1, T2 arg2, T3 arg3, out long ms)
        {
            return (T)callback.InvokeAndTime(out ms, arg1, arg2, arg3);
        }

        public static T InvokeAndTime<T, T1, T2, T3, T4>(this Func<T1, T2, T3, T4, T> callback, T1 arg1, T2 arg2, T3 arg3, T4 arg4, out long ms)
        {
            return (T)callback.InvokeAndTime(out ms, arg1, arg2, arg3, arg4);
        }

        public static T InvokeAndTime<T, T1, T2, T3, T4, T5>(this Func<T1, T2, T3, T4, T5, T> callback, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, out long ms)
        {
            return (T)callback.InvokeAndTime(out ms, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// DynamicInvoke returns null for an Action, and that value is dropped.
        /// </summary>
        public static void InvokeAndTime(this Action callback, out long ms)
        {
            ((Delegate)callback).InvokeAndTime(out ms);
        }
        public static void InvokeAndTime<T1>(this Action<T1> callback, T1 arg1, out long ms)
        {
            callback.InvokeAndTime(out ms, arg1);
        }

        public static void InvokeAndTime<T1, T2>(this Action<T1, T2> callback, T1 arg1, T2 arg2, out long ms)
        {
            callback.InvokeAndTime(out ms, arg1, arg2);
        }

        public static void InvokeAndTime<T1, T2, T3>(this Action<T1, T2, T3> callback, T1 arg1, T2 arg2, T3 arg3, out long ms)
        {
            callback.InvokeAndTime(out ms, arg1, arg2, arg3);
        }

        public static void InvokeAndTime<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> callback, T1 arg1, T2 arg2, T3 arg3, T4 arg4, out long ms)
        {
            callback.InvokeAndTime(out ms, arg1, arg2, arg3, arg4);
        }

        public static void InvokeAndTime<T1, T2, T3, T4, T5>(this Action<T1, T2, T3, T4, T5> callback, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, out long ms)
        {
            callback.InvokeAndTime(out ms, arg1, arg2, arg3, arg4, arg5);
        }
    }
}
