/*
 * Exposes a readable and writable default field name and a write-only default value.
 */
namespace TeltaZo
{
    public interface IHasDefault
    {
        string FieldNameDefaultValue { get; set; }
        object defaultFieldValue { set; }
    }
}
