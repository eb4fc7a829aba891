/*
 * Declares a suspend method and a resume method for changed events, meant to be called as a pair.
 */
namespace TeltaZo
{
    public interface ICanSuspendChangeEvent
    {
        void SuspendChangedEvent();
        void ResumeChangedEvent();
    }
}
