/*
 * Runs an action on a value and returns that same value, for chained setup.
 */
namespace System

{

    public static class ObjectExtensions
    {
        public static T With<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
