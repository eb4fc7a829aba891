/*
 * Marks a numeric field with a unit value, exposed through unitType, and optionally a number of
 * decimal places stored alongside it.
 */
using System;

namespace TeltaZo
{
    /// <summary>
    /// 用于标记某个数值类型的字段是带单位的
    /// </summary>
    public class ScaleAttribute : Attribute, IScaleAttribute
    {
        object _type;
        int? decimals;
        /// <summary>
        /// 该数值类型字段的单位
        /// </summary>
        public object unitType { get { return _type; } }

        /// <summary>
        /// 实例化对象
        /// </summary>
        /// <param name="type">该数值类型字段的单位</param>
        public ScaleAttribute(Object type)
        {
            // The cast makes any argument that is not an enum value throw InvalidCastException
            // when the attribute is built; null passes through.
            this._type = (Enum)type; 
        }
        /// <summary>
        /// 实例化对象
        /// </summary>
        /// <param name="type">该数值类型字段的单位</param>
        /// <param name="decimals">小数位数</param>
        public ScaleAttribute(Object type, int decimals): this(type) 
        {
            this.decimals = decimals;
        }
    }
}
