/*
 * Adds to a shared double or int atomically with a compare-and-swap loop, for fields that several
 * threads update without a lock.
 */
using System.Threading;


namespace TeltaZo
{
    public static class ParallelUti
    {
        public static void Add(ref double location,  double value)
        {
            double initialValue = location;
            SpinWait wait = new SpinWait();
            for (; ; ) 
            {
                double newValue = initialValue + value;
                // Writes only if location still holds initialValue; otherwise it returns the value
                // another thread wrote, which becomes the new base. E.g. reading 3 and adding 2
                // fails if location became 4, so the next try writes 6.
                double computedValue = Interlocked.CompareExchange(ref location, newValue, initialValue);
                if (computedValue == initialValue) 
                    return;
                initialValue = computedValue;
                // Pause before trying again.
                wait.SpinOnce(); 
            }
        }

        public static void Add(ref int location,  int value)
        {
            int initialValue = location;
            SpinWait wait = new SpinWait();
            for (; ; ) 
            {
                int newValue = initialValue + value;
                int computedValue = Interlocked.CompareExchange(ref location, newValue, initialValue);
                if (computedValue == initialValue) 
                    return;
                initialValue = computedValue;
                // Pause before trying again.
                wait.SpinOnce(); 
            }
        }

    }
}
