using System;
using System.Linq;

using Common.Licensing;
using Common.WinInterop;

namespace App
{
    /// <summary>
    /// Process-wide transfer quota: stored usage plus bytes reserved by operations still in
    /// progress must stay within limit.
    /// </summary>
    public class RateLimiter
    {
        long limit;
        bool isLoaded;
        ulong reserved;

        RateLimiter()
        {
            ((ConfigSource)LicenseContext.Instance).Reloaded += OnReloaded;
            ((ConfigSource)LicenseContext.Instance).SettingChanged += OnSettingChanged;
        }

        static readonly RateLimiter instance = new RateLimiter();
        public static RateLimiter Instance { get { return instance; } }
        bool isLimited = true;

        void OnSettingChanged(ConfigSource source, SettingChangedArgs args)
        {
            // Changes only mark the settings stale; they are reloaded on the next call that needs
            // them.
            lock(this)
            {
                isLoaded = false;
            }
        }

        void OnReloaded()
        {
            lock(this)
            {
                isLoaded = false;
            }
        }

        public bool TryAcquire(uint size, out long remaining)
        {
            lock (this)
            {
                EnsureLoaded();

                bool rv;

                if (isLimited)
                {
                    // Example: limit 1,073,741,824, usage 1,073,000,000, reserved 500,000 gives
                    // remaining 241,824. The value is negative once usage is past the limit.
                    remaining = limit - (long)(SettingsStore.Instance.GetUsage() + reserved);

                    ulong u = SettingsStore.Instance.GetUsage() + reserved +
                        size;

                    rv = u <= (ulong)limit;
                    if (rv)
                        reserved += size;
                    else
                        OnRefilled(size);
                }
                else
                {
                    // -1 tells callers there is no limit, so the chunking path in
                    // BufferStreamHandler is skipped.
                    remaining = -1L;
                    rv = true;
                }

                return rv;
            }
        }

        public bool CanAcquire(uint size)
        {
            lock (this)
            {
                EnsureLoaded();

                if (isLimited)
                {
                    ulong u = SettingsStore.Instance.GetUsage() + reserved +
                        size;

                    return u <= (ulong)limit;
                }
                else
                {
                    return true;
                }
            }
        }

        void EnsureLoaded()
        {
            // Monitor locks are reentrant, so callers already holding this lock do not block here.
            lock(this)
            {
                if (isLoaded)
                    return;

                Load();
            }
        }

        void Load()
        {
            lock (this)
            {
                // Without a license the drive is always limited.
                isLimited = ((ConfigSource)LicenseContext.Instance).IsLicensed(false) ? 
                    LicenseContext.Instance.IsLimited(false) :
                    true;

                limit = isLimited ?
                    ComputeLimit() : -1L;

                isLoaded = true;
            }
        }

        public long GetNextTick()
        {
            lock (this)
            {
                EnsureLoaded();
                return limit;
            }
        }

        long ComputeLimit()
        {
            string edition = ((ConfigSource)LicenseContext.Instance).GetEdition(false).ToLower();
            return ResolveLimit(edition);
        }

        long ResolveLimit(string edition)
        {
            if (FeatureGate.IsAllowed)
                return PathChecker.Matches(edition) ? 0x0000000080000000L : 0x0000000040000000L;
            else
                return FeatureGate.ResolveFlags(edition);
        }

        public void Release(uint released, uint used)
        {
            lock (this)
            {
                // Math.Min stops the unsigned reserved count from wrapping when more is released
                // than is held.
                reserved -= Math.Min(released, reserved);
                SettingsStore.Instance.AddUsage(used);
                // Consumed handlers run while this lock is held and receive the new usage total.
                OnConsumed(SettingsStore.Instance.GetUsage());
            }
        }

        public void Reduce(uint released)
        {
            lock (this)
            {
                reserved -= Math.Min(released, reserved);
            }
        }

        void OnConsumed(ulong usage)
        {
            // Copying the delegate first means a handler removed meanwhile cannot cause a null
            // call.
            Action<ulong> d = Consumed;
            if (d != null)
                d(usage);
        }

        public event Action<ulong> Consumed;

        void OnRefilled(uint size)
        {
            Action<uint> d = Refilled;
            if (d != null)
                d(size);
        }

        public event Action<uint> Refilled;
    }
}
