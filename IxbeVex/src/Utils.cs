/*
 * Provides the reflective deep copier behind every Clone method, plus small helpers for bool/int
 * conversion and the current Unix time in seconds.
 */
using System.Collections;
using System.Reflection;

namespace IxbeVex.Utils
{
    /// <summary>
    /// 反射深拷贝：复制可读写的属性（字段不复制，如 stateMachine）。MyParent 不复制、仍指向原父对象，
    /// 由各 Clone 随后改设；其余互相引用（如报警-&gt;点位）按已拷贝对象复用，不会无限递归。
    /// 集合只建空实例，由各 Clone 重新填充子对象；没有无参构造的运行时对象不复制。
    /// </summary>
    public static class DeepCopy
    {
        public static object DeepCopyWithReflect(object obj)
        {
            // ReferenceEqualityComparer keys the memo by object identity. Two distinct objects
            // that compare equal are still copied separately, and a shared instance is copied only
            // once.
            return Copy(obj, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object Copy(object obj, Dictionary<object, object> done)
        {
            // Value types are returned as they are. When a struct is assigned to the copy's
            // property, any references inside the struct stay shared with the source.
            if (obj == null || obj is string || obj is Type || obj is Delegate || obj.GetType().IsValueType)
            {
                return obj;
            }
            if (done.TryGetValue(obj, out object copied))
            {
                return copied;
            }

            Type type = obj.GetType();
            if (obj is Array array)
            {
                // array.Clone gives a shallow copy of the right length and element type. Each slot
                // is then replaced with its deep copy. The new array is memoised first, so an
                // element that leads back to this array resolves to the copy.
                Array newArray = (Array)array.Clone();
                done[obj] = newArray;
                for (int i = 0; i < array.Length; i++)
                {
                    newArray.SetValue(Copy(array.GetValue(i), done), i);
                }
                return newArray;
            }

            // 没有无参构造的对象（如串口猫、MQTT 客户端等运行时对象）不复制，副本共用
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
            {
                return obj;
            }
            // 运行时类型不变：MyDevice 子类拷贝后仍是原子类
            object result = Activator.CreateInstance(type, true);
            // The result is memoised before its properties are filled, so a property chain that
            // returns to obj reuses result instead of recursing.
            done[obj] = result;
            if (obj is IEnumerable)
            {
                return result;
            }

            // Includes inherited public and protected properties. Private properties declared on a
            // base class are not returned for the derived type, so they keep their constructor
            // defaults in the copy.
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = p.GetValue(obj);
                p.SetValue(result, p.Name == nameof(MyObject.MyParent) ? value : Copy(value, done));
            }
            return result;
        }
    }

    public static class UtilsCommon
    {
        public static int bool2int(bool b)
        {
            return b ? 1 : 0;
        }

        /// <summary>
        /// Any non-zero value, including negative numbers such as -1, gives true.
        /// </summary>
        public static bool int2bool(int i)
        {
            return i != 0;
        }

        /// <summary>
        /// 当前时间的秒数（Unix 时间）
        /// </summary>
        public static long GetNowSeconds()
        {
            // Now and UtcNow give the same result here, because the Unix conversion removes the
            // offset.
            return DateTimeOffset.Now.ToUnixTimeSeconds();
        }
    }
}

// MyGroup.cs、MySysTagGroup.cs 引用此命名空间，但不取用其中任何类型
namespace IxbeVex.EntityProject
{
}
