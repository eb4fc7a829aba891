/*
 * A data field that can be both read and written.
 */
namespace TeltaZo
{
    public interface IRWDataField : IRWField, IRDataField
    {
    }
}
