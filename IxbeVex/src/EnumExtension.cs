/*
 * Reads attributes from the field behind an enum value. GetDescription returns the
 * DescriptionAttribute text, or the value's name when the attribute is absent. GetOrder returns
 * the DisplayOrderAttribute order, or a fallback that sorts last.
 */
using System;

namespace IxbeVex
{
    public static class EnumExtension
    {
        /// <summary>
        /// 获取描述
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetDescription(this Enum value)
        {
            // The field is looked up by ToString(), so this expects the value to be a single
            // declared member. A number with no declared name has no such field.
            object[] objArray = (object[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (objArray.Length == 0)
            {
                return value.ToString();
            }
            else
            {
                System.ComponentModel.DescriptionAttribute da = (System.ComponentModel.DescriptionAttribute)objArray[0];
                return da.Description;
            }
        }

        /// <summary>
        /// 获取排序序号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetOrder(this Enum value)
        {
            object[] objArray = (object[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DisplayOrderAttribute), false);
            if (objArray.Length == 0)
            {
                // int.MaxValue makes values without a DisplayOrder sort after every value that has
                // one.
                return int.MaxValue;
            }
            else
            {
                DisplayOrderAttribute da = (DisplayOrderAttribute)objArray[0];
                return da.Order;
            }
        }
    }
}
