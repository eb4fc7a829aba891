/*
 * Extends IRWDataField with a parameterless Changed method that signals a change.
 */
namespace TeltaZo
{
    public interface IFieldChanged : IRWDataField
    {
        void Changed();
    }
}
