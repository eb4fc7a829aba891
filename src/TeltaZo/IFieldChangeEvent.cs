/*
 * Read-write data field that also exposes an OnChange event of type EventHandler.
 */
using System;

namespace TeltaZo
{
    public interface IFieldChangeEvent : IRWDataField
    {
        event EventHandler OnChange;
    }
}
