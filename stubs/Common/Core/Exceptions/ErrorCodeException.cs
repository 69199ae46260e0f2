// Stand-in for the maker's framework: an exception that carries a numeric error code.
using System;

namespace Common.Core.Exceptions
{
    public class ErrorCodeException : Exception
    {
        public ErrorCodeException(int errorCode, string message = null)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
