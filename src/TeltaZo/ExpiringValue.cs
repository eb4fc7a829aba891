/*
 * Holds a value that stays valid only until expiringTime has passed since the last keep-alive.
 * Reads refresh that timer when autoKeepAlive is set, and writes always refresh it. After expiry,
 * the getter disposes the stored object and returns nullValue instead.
 */
using System;

namespace TeltaZo
{
    public class ExpiringValue<T>
    {
        T nullValue;
        T storedValue;
        DateTime lastKeepLive;
        TimeSpan expiringTime;
        bool autoKeepAlive;
        public ExpiringValue(T nullValue = default(T), TimeSpan expiringTime = default(TimeSpan), bool autoKeepAlive = true)
        {
            // A zero span, which is also the default, becomes 10 seconds.
            if (expiringTime == TimeSpan.Zero)
                expiringTime = TimeSpan.FromSeconds(10);
            storedValue = nullValue;
            this.nullValue = nullValue;
            this.expiringTime = expiringTime;
            this.autoKeepAlive = autoKeepAlive;
            // MinValue makes this instance start out expired, so reads return nullValue until a
            // value is set.
            lastKeepLive = DateTime.MinValue;
        }

        public ExpiringValue(T value, T nullValue, TimeSpan expiringTime = default(TimeSpan), bool autoKeepAlive = true)
        {
            if (expiringTime == TimeSpan.Zero)
                expiringTime = TimeSpan.FromSeconds(10);
            this.storedValue = value;
            this.nullValue = nullValue;
            this.expiringTime = expiringTime;
            this.autoKeepAlive = autoKeepAlive;
            this.lastKeepLive = DateTime.Now;
        }
        /// <summary>
        /// !isValid.
        /// </summary>
        /// <returns>Whether the value is invalid or not.</returns>
        public bool IsNull() => !isValid;

        /// <summary>
        /// The check is inclusive: after a keep-alive at time t with a 10-second span, the value is
        /// still valid at exactly t+10s.
        /// </summary>
        public bool isValid => lastKeepLive + expiringTime >= DateTime.Now;

        /// <summary>
        /// Delay the expiration of the variable.
        /// </summary>
        public void KeepLive() => lastKeepLive = DateTime.Now;

        /// <summary>
        /// Make this variable invalid immediately.
        /// </summary>
        public void ForceExpire()
        {
            DisposeStoredValue();
            lastKeepLive = DateTime.MinValue;
        }
        /// <summary>
        /// Disposes only a non-null stored object that differs from nullValue and implements
        /// IDisposable, then resets it to nullValue.
        /// </summary>
        void DisposeStoredValue()
        {
            // Dispose previous object.
            if (!storedValue?.Equals(nullValue)??false)
                (storedValue as IDisposable)?.Dispose();
            storedValue = nullValue;
        }
        public T value
        {
            get
            {
                if (!isValid) {
                    // Value expired
                        DisposeStoredValue();
                    return nullValue;
                }
                if (autoKeepAlive)
                    KeepLive();
                return storedValue;
            }

            set
            {
                KeepLive();
                storedValue = value;
            }
        }
        /// <summary>
        /// Goes through the getter, so converting also refreshes or expires the value.
        /// </summary>
        public static implicit operator T(ExpiringValue<T> ev) => ev.value;
    }
}
