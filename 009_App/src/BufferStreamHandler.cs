using System;
using App.FileSystem;

using Common.Core;
using Common.WinInterop;

namespace App
{
    /// <summary>
    /// Counts the drive's reads and writes against the transfer quota. The 004 chain names its
    /// steps by other operations: CanDelete/HandleDelete run for ReadFile, CanMove/HandleMove for
    /// WriteFile, CanGetVolume for SetEndOfFile and CanCleanup for SetAllocationSize.
    /// </summary>
    public class BufferStreamHandler : FileOperationFactory
    {
        /// <summary>
        /// Each step runs for a read, not a delete. It reserves the full buffer length against the
        /// quota before the read is allowed.
        /// </summary>
        protected override bool CanDelete(DeleteOperation request)
        {
            long remaining;
            bool rv = RateLimiter.Instance.TryAcquire((uint)request.Request.Buffer.Length, out remaining);
            // The full buffer does not fit, but some quota is left and fits in a uint. The quota
            // that is left is then charged even though the read is refused.
            if (!rv && remaining > 0L && remaining <= (long)0x00000000ffffffffL)
            {
                uint chunk = (uint)remaining;
                // Each failed try refreshes remaining, so the chunk shrinks to whatever still
                // fits.
                while (!RateLimiter.Instance.TryAcquire(chunk, out remaining) && remaining > 0L)
                    chunk = (uint)remaining;
                // Releasing with equal amounts drops the chunk's reservation and records the same
                // amount as usage.
                if (chunk > 0)
                    RateLimiter.Instance.Release(chunk, chunk);
            }
            return rv;
        }

        protected override void HandleDelete(DeleteOperation request, FlagPairCheck result)
        {
            // When Evaluate returns zero, the full reservation is freed and only ReadBytes counts
            // as usage. Any other result frees it without recording usage.
            if (result.Evaluate() == 0)
                RateLimiter.Instance.Release((uint)request.Request.Buffer.Length, request.Request.ReadBytes);
            else
                RateLimiter.Instance.Reduce((uint)request.Request.Buffer.Length);
        }

        protected override bool CanMove(EnumerateRequest request)
        {
            long remaining;
            bool rv = RateLimiter.Instance.TryAcquire((uint)request.Request.Buffer.Length, out remaining);
            if (!rv && remaining > 0L && remaining <= (long)0x00000000ffffffffL)
            {
                uint chunk = (uint)remaining;
                while (!RateLimiter.Instance.TryAcquire(chunk, out remaining) && remaining > 0L)
                    chunk = (uint)remaining;
                if (chunk > 0)
                    RateLimiter.Instance.Release(chunk, chunk);
            }
            return rv;
        }

        protected override void HandleMove(EnumerateRequest request, ActiveFlagPairCheck result)
        {
            // Same rule as for reads, but WrittenBytes is charged.
            if (result.Evaluate() == 0)
                RateLimiter.Instance.Release((uint)request.Request.Buffer.Length, request.Request.WrittenBytes);
            else
                RateLimiter.Instance.Reduce((uint)request.Request.Buffer.Length);
        }

        protected override bool CanGetVolume(GetVolumeOperation request)
        {
            // CanAcquire only checks the quota and reserves nothing, so nothing needs releasing
            // afterwards.
            return RateLimiter.Instance.CanAcquire((uint)request.Request.Length);
        }

        protected override bool CanCleanup(CleanupOperation request)
        {
            return RateLimiter.Instance.CanAcquire((uint)request.Request.Length);
        }
    }
}
