/*
 * Field with a control name, a value type, a write-only DataValue and a Clear method.
 */
using System;

namespace TeltaZo
{
    public  interface IRField
    {
        string ControlName { get; }
        Type FieldType { get; }
        object DataValue { set; }
        void Clear();
    }
}
