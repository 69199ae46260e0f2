using System;

using Common.Core;
using Common.WinInterop;

namespace App
{
    public class BufferStreamHandler : StreamHandler
    {
        protected override bool OnBeforeRead(ReadRequest request)
        {
            long remaining;
            bool rv = RateLimiter.Instance.TryAcquire((uint)request.Args.Buffer.Length, out remaining);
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

        protected override void OnAfterRead(ReadRequest request, ReadResult result)
        {
            if (result.GetStatus() == 0)
                RateLimiter.Instance.Release((uint)request.Args.Buffer.Length, request.Args.ReadBytes);
            else
                RateLimiter.Instance.Reduce((uint)request.Args.Buffer.Length);
        }

        protected override bool OnBeforeWrite(WriteRequest request)
        {
            long remaining;
            bool rv = RateLimiter.Instance.TryAcquire((uint)request.Args.Buffer.Length, out remaining);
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

        protected override void OnAfterWrite(WriteRequest request, WriteResult result)
        {
            if (result.GetStatus() == 0)
                RateLimiter.Instance.Release((uint)request.Args.Buffer.Length, request.Args.WrittenBytes);
            else
                RateLimiter.Instance.Reduce((uint)request.Args.Buffer.Length);
        }

        protected override bool OnBeforeSetLength(SetLengthRequest request)
        {
            return RateLimiter.Instance.CanAcquire((uint)request.Args.Length);
        }

        protected override bool OnBeforeSetAllocation(AllocationRequest request)
        {
            return RateLimiter.Instance.CanAcquire((uint)request.Args.Length);
        }
    }
}
