/*
 * Marks an enum field with an integer display order, which EnumExtension.GetOrder reads back
 * through reflection.
 */
using System;

namespace IxbeVex
{
    /// <summary>
    /// 允许在字段上添加展示顺序的 Attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayOrderAttribute : Attribute
    {
        public int Order { get; private set; }

        public DisplayOrderAttribute(int order)
        {
            Order = order;
        }
    }

  
}
