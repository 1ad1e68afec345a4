/*
 * Copies an Array into a List<T>, casting each element in enumeration order; an element that is
 * not a T throws InvalidCastException.
 */
using System.Collections.Generic;
using System.Linq;

namespace System

{

    public static class ArrayExtensions

    {
        public static List<T> ToList<T>(this Array array)
        {
            return array.Cast<T>().ToList();
        }
    }
}
