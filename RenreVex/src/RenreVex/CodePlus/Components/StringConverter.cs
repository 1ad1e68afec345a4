/*
 * Converts values to and from text. StringConverter<T> delegates both directions to a pair of
 * functions. The collection converters split text into element strings, convert each one with an
 * element converter, and build an array or a List<T> according to their ConvertibleType. In the
 * other direction they convert each element and join the results, using '|' as the default
 * separator.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace RenreVex.CodePlus.Components
{
    public abstract class StringConverter
    {
        public abstract Type ConvertibleType { get; }

        public abstract object ConvertFromString(string text);

        public abstract string ConvertToString(object obj);
    }

    public class StringConverter<T> : StringConverter
    {
        protected Func<string, T> ConvertFromStringHandler { get; set; }
        protected Func<T, string> ConvertToStringHandler { get; set; }

        public override Type ConvertibleType => typeof(T);
        /// <summary>
        /// Lets subclasses assign the handlers later through the protected setters.
        /// </summary>
        protected StringConverter() { }

        public StringConverter(Func<string, T> convertFromStringHandler, Func<T, string> convertToStringHandler)
        {
            ConvertFromStringHandler = convertFromStringHandler;
            ConvertToStringHandler = convertToStringHandler;
        }

        public override object ConvertFromString(string text)
        {
            return ConvertFromStringHandler(text);
        }

        public override string ConvertToString(object obj)
        {
            // The object is cast to T, so a value of another type throws InvalidCastException.
            return ConvertToStringHandler((T)obj);
        }
    }

    public class ListStringConverter : CollectionStringConverter
    {
        public override Type ConvertibleType { get; }

        public ListStringConverter(StringConverter elementConverter, Func<string, string[]> splitElementsString = null, Func<string[], string> mergeElementStrings = null) : base(elementConverter, splitElementsString, mergeElementStrings)
        {
            var list_t = typeof(List<>);
            // List<E>, where E is the element converter's type; this is how the base class chooses
            // its list branch.
            ConvertibleType = list_t.MakeGenericType(elementConverter.ConvertibleType);
        }
    }

    public class ArrayStringConverter : CollectionStringConverter
    {
        public override Type ConvertibleType { get; }

        public ArrayStringConverter(StringConverter elementConverter, Func<string, string[]> splitElementsString = null, Func<string[], string> mergeElementStrings = null) : base(elementConverter, splitElementsString, mergeElementStrings)
        {
            // E[] for element type E, so the base class takes its array branch.
            ConvertibleType = elementConverter.ConvertibleType.MakeArrayType();
        }
    }

    public abstract class CollectionStringConverter : StringConverter
    {
        private readonly StringConverter elementConverter;

        /// <summary>
        /// With the default delegates, element strings must not contain '|', because there is no
        /// escaping and such text would split into extra elements.
        /// </summary>
        protected Func<string, string[]> SplitElementsString { get; set; } = str => str.Split('|');
        protected Func<string[], string> MergeElementStrings { get; set; } = arr => string.Join("|", arr);

        public CollectionStringConverter(StringConverter elementConverter, Func<string, string[]> splitElementsString = null, Func<string[], string> mergeElementStrings = null)
        {
            this.elementConverter = elementConverter;
            // Property initializers run before this body, so a null argument keeps the default
            // delegate.
            SplitElementsString = splitElementsString ?? SplitElementsString;
            MergeElementStrings = mergeElementStrings ?? MergeElementStrings;
        }

        public override object ConvertFromString(string text)
        {
            // Null or empty text gives null, not an empty collection.
            if (string.IsNullOrEmpty(text)) return null;
            string[] arr = SplitElementsString(text);
            var t = elementConverter.ConvertibleType;
            if (ConvertibleType.IsArray)
            {
                // With an int element converter, "1|2|3" yields an int array {1, 2, 3}; SetValue
                // throws if a converted value does not fit t.
                var array = Array.CreateInstance(t, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object val = elementConverter.ConvertFromString(arr[i]);
                    array.SetValue(val, i);
                }
                return array;
            }
            else if (ConvertibleType.IsGenericType && ConvertibleType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t));
                foreach (var item in arr)
                {
                    var val = elementConverter.ConvertFromString(item);
                    list.Add(val);
                }
                return list;
            }
            else
            {
                // Any other ConvertibleType set by a subclass yields null.
                return null;
            }
        }

        public override string ConvertToString(object obj)
        {
            List<string> strList = new List<string>();

            if (obj is IList list)
            {
                foreach (var item in list)
                {
                    string val = elementConverter.ConvertToString(item);
                    strList.Add(val);
                }
            }
            else if (obj is Array arr)
            {
                foreach (var item in arr)
                {
                    var val = elementConverter.ConvertToString(item);
                    strList.Add(val);
                }
            }
            else { return string.Empty; }
            // With the default delegates, an empty collection becomes "", which ConvertFromString
            // turns back into null.
            return MergeElementStrings(strList.ToArray());
        }
    }
}
