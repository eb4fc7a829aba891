/*
 * Extends IRField with read-only table and field names for database binding.
 */
namespace TeltaZo
{
    public interface IRDataField : IRField
    {
        string TableName { get; }
        string FieldName { get; }
    }
}
