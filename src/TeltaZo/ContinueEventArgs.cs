/*
 * Event arguments through which a handler can stop the operation that raised the event.
 */
using System;

namespace TeltaZo
{
    public class ContinueEventArgs : EventArgs
    {
        public bool Continue = true;
    }
}
