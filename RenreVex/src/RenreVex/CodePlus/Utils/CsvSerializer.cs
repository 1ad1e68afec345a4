/*
 * Converts objects to CSV lines and back by reflection over readable, writable properties, which
 * can be renamed with CsvColumn or skipped with CsvIgnore. Values become text through a registry
 * of StringConverter entries keyed by exact type. The static registry holds defaults that each
 * instance copies and may extend. Property access goes through compiled getter and setter
 * delegates cached per PropertyInfo across all instances. Rows are processed with ordered PLINQ,
 * so the output order matches the input order.
 */
using RenreVex.CodePlus.Components;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

namespace RenreVex.CodePlus.Utils
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CsvIgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class CsvColumnAttribute(string columnName) : Attribute
    {
        public string ColumnName { get; } = columnName;
    }

    public class CsvSerializer
    {
        #region 静态字段
        /// <summary>
        /// Both caches are static and concurrent because parallel rows from any instance fill them.
        /// </summary>
        private static readonly ConcurrentDictionary<PropertyInfo, Action<object?, object?>> _settersCache = [];
        private static readonly ConcurrentDictionary<PropertyInfo, Func<object?, object?>> _gettersCache = [];
        #endregion

        #region 属性
        protected static Dictionary<Type, StringConverter> _DefaultConverters { get; }
        public Dictionary<Type, StringConverter> Converters { get; }
        public List<Type> FilterableDataTypes { get; }
        #endregion

        #region 静态构造函数
        static CsvSerializer()
        {
            _DefaultConverters = [];
            // Point, PointF, Size and SizeF are stored as two numbers joined by an underscore, for
            // example Point(3,4) as "3_4".
            List<StringConverter> sc = [
                new StringConverter<string>(str => str, v => v),
                new StringConverter<byte>(byte.Parse, v => v.ToString()),
                new StringConverter<int>(int.Parse, v => v.ToString()),
                new StringConverter<uint>(uint.Parse, v => v.ToString()),
                new StringConverter<short>(short.Parse, v => v.ToString()),
                new StringConverter<ushort>(ushort.Parse, v => v.ToString()),
                new StringConverter<double>(double.Parse, v => v.ToString()),
                new StringConverter<float>(float.Parse, v => v.ToString()),
                new StringConverter<long>(long.Parse, v => v.ToString()),
                new StringConverter<ulong>(ulong.Parse, v => v.ToString()),
                new StringConverter<bool>(bool.Parse, v => v.ToString()),
                new StringConverter<char>(str=>str.First(), v => v.ToString()),
                new StringConverter<byte[]>(Convert.FromBase64String, Convert.ToBase64String),
                new StringConverter<System.Drawing.Point>(str => { string[] tmpArr = str.Split('_'); return new System.Drawing.Point(int.Parse(tmpArr[0]), int.Parse(tmpArr[1])); }, p => $"{p.X}_{p.Y}"),
                new StringConverter<System.Drawing.PointF>(str => { string[] tmpArr = str.Split('_'); return new System.Drawing.PointF(float.Parse(tmpArr[0]), float.Parse(tmpArr[1])); }, p => $"{p.X}_{p.Y}"),
                new StringConverter<System.Drawing.Size>(str => { string[] tmpArr = str.Split('_'); return new System.Drawing.Size(int.Parse(tmpArr[0]), int.Parse(tmpArr[1])); }, s => $"{s.Width}_{s.Height}"),
                new StringConverter<System.Drawing.SizeF>(str => { string[] tmpArr = str.Split('_'); return new System.Drawing.SizeF(float.Parse(tmpArr[0]), float.Parse(tmpArr[1])); }, s => $"{s.Width}_{s.Height}")
            ];

            // 自动注册基础类型
            ArrayStringConverter[] arr_cvts = [.. sc.Select(x => new ArrayStringConverter(x))];
            // An array converter is built from each base converter.
            sc.AddRange(arr_cvts);
            // Built from sc after the arrays were added, so list converters also wrap each array
            // converter.
            ListStringConverter[] lst_cvts = [.. sc.Select(x => new ListStringConverter(x))];
            sc.AddRange(lst_cvts);
            // When two converters claim the same type, the first one in sc keeps it.
            foreach (StringConverter converter in sc)
                if (!_DefaultConverters.ContainsKey(converter.ConvertibleType))
                    _DefaultConverters[converter.ConvertibleType] = converter;
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Each instance copies the defaults, so changes to its Converters do not affect other
        /// instances.
        /// </summary>
        public CsvSerializer()
        {
            FilterableDataTypes = [];
            Converters = [];
            foreach (var item in _DefaultConverters)
                Converters[item.Key] = item.Value;
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Splits at every comma; quotes get no special meaning.
        /// </summary>
        private static string[] ParseCsvLine(string line) => line.Split(',');

        /// <summary>
        /// Turns one CSV field into a value of the property's type.
        /// </summary>
        private object? ConvertStringToType(string? value, Type targetType)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty field gives the default: 0 for int, and null for int? because boxing an
                // empty Nullable yields null; reference types such as string get null.
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }

            // Nullable types use the converter of their underlying type, so "5" for an int?
            // property goes through the int converter.
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            // An unregistered type throws KeyNotFoundException here; the caller wraps it in a
            // FormatException.
            StringConverter sc = Converters[type];
            return sc.ConvertFromString(value);
        }

        private StringConverter GetConverter(Type type)
        {
            if (Converters.TryGetValue(type, out var converter)) return converter;
            throw new InvalidOperationException($"找不到类型{type.Name}的转换器");
        }

        private static Func<object?, object?> CreateGetter(PropertyInfo prop)
        {
            // Builds and compiles o => (object)((DeclaringType)o).Property, so value-type results
            // are boxed.
            var objParam = Expression.Parameter(typeof(object));
            var converted = Expression.Convert(objParam, prop.DeclaringType!);
            var call = Expression.Call(converted, prop.GetMethod!);

            return Expression.Lambda<Func<object?, object?>>(
                Expression.Convert(call, typeof(object)),
                objParam
            ).Compile();
        }


        private static Action<object?, object?> CreateSetter(PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object));
            var valueParam = Expression.Parameter(typeof(object));

            var convertedObj = Expression.Convert(objParam, prop.DeclaringType!);
            // The value is unboxed or cast to the property type; ConvertStringToType gives value
            // types a default rather than null.
            var convertedValue = Expression.Convert(valueParam, prop.PropertyType);
            var call = Expression.Call(convertedObj, prop.SetMethod!, convertedValue);

            return Expression.Lambda<Action<object?, object?>>(call, objParam, valueParam).Compile();
        }
        #endregion
        #region 公共方法
        /// <summary>
        /// Writes a header line and then one line per item.
        /// </summary>
        public string[] ConvertToCsvLines<T>(IEnumerable<T> items)
        {
            var type = typeof(T);
            // The query stays lazy, so the same filter runs once for the header and again for each
            // row.
            var props = type.GetProperties()
                .Where(p => !p.IsDefined(typeof(CsvIgnoreAttribute))
                         && !FilterableDataTypes.Contains(p.PropertyType)
                         && p.CanWrite && p.CanRead);

            string headers = string.Join(",", props.Select(p =>
                p.GetCustomAttribute<CsvColumnAttribute>()?.ColumnName ?? p.Name));

            List<string> res = [headers];
            // AsOrdered keeps each line at its item's position even though items are converted in
            // parallel.
            ParallelQuery<string> bodys = items.AsParallel().AsOrdered().Select(item =>
            {
                var values = props.Select(p =>
                {
                    var propType = p.PropertyType;

                    // 提取值
                    object? rawValue = _gettersCache.GetOrAdd(p, CreateGetter)(item);

                    // A null value becomes an empty field, which ConvertFromCsvLines reads back as
                    // null or default; an empty string therefore also reads back as null.
                    if (rawValue == null) return string.Empty;

                    // 从缓存获取转换器
                    if (Converters.TryGetValue(propType, out var converter))
                    {
                        // Converters are looked up by the exact property type, so an int? property
                        // does not use the int converter and falls back to ToString.
                        return converter.ConvertToString(rawValue);
                    }

                    // 兜底方案
                    return rawValue.ToString();
                });
                return string.Join(",", values);
            });
            res.AddRange(bodys);
            return [.. res];
        }


        /// <summary>
        /// Needs a type T with a parameterless constructor, and lines[0] must be the header.
        /// </summary>
        public T[] ConvertFromCsvLines<T>(string[] lines)
        {
            if (lines == null || lines.Length == 0) return [];

            // Unlike writing, reading ignores FilterableDataTypes.
            var type = typeof(T);
            // 步骤1：解析CSV表头
            string[] headers = ParseCsvLine(lines[0]);

            // 获取类型属性并缓存
            var props = type.GetProperties()
                .Where(p => !p.IsDefined(typeof(CsvIgnoreAttribute))
                        && p.CanWrite && p.CanRead)
                        .ToDictionary(p => p.GetCustomAttribute<CsvColumnAttribute>()?.ColumnName ?? p.Name, p => p, StringComparer.OrdinalIgnoreCase);

            // 创建列映射表（CSV列头到类型属性的映射）
            var propMap = new List<PropertyInfo?>();
            // Columns are matched by position: propMap[i] holds the property for field i, or null
            // when the header matches no property.
            foreach (var header in headers)
            {
                props.TryGetValue(header, out var prop);
                propMap.Add(prop);
            }

            // 步骤2：处理数据行
            var results = lines.Skip(1)
                .AsParallel().AsOrdered()
                .Select(line =>
                {
                    string[] fields = ParseCsvLine(line);
                    T item = Activator.CreateInstance<T>();

                    // 按列映射顺序赋值
                    for (int i = 0; i < propMap.Count; i++)
                    {
                        var prop = propMap[i];
                        // Columns without a matching property are skipped.
                        if (prop == null) continue;
                        string strValue = fields[i];
                        var targetType = prop.PropertyType;
                        try
                        {
                            object? value = ConvertStringToType(strValue, targetType);

                            _settersCache.GetOrAdd(prop, CreateSetter)(item, value);
                        }
                        catch (Exception ex)
                        {
                            // Any conversion or setter failure is reported with the property name
                            // and raw text.
                            throw new FormatException($"字段[{prop.Name}]转换失败 (值:'{strValue}')", ex);
                        }
                    }
                    return item;
                });
            try
            {
                return results.ToArray();
            }
            catch (Exception ex)
            {
                // PLINQ wraps a row's exception in an AggregateException; the inner one, usually
                // the FormatException above, is thrown instead.
                throw ex.InnerException ?? ex;
            }
        }
        #endregion
    }
}
