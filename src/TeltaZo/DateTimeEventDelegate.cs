/*
 * Event handler signature that takes a sender and DateTimeEventArgs and returns nothing.
 */
namespace TeltaZo
{
    public delegate void DateTimeEventDelegate(object sender, DateTimeEventArgs e);
}
