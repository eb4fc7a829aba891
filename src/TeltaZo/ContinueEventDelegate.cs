/*
 * Event handler signature that takes a sender and ContinueEventArgs and returns nothing.
 */
namespace TeltaZo
{
    public delegate void ContinueEventDelegate(object sender, ContinueEventArgs e);
}
