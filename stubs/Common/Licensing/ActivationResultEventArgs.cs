// Stand-in for the maker's licensing framework: the outcome of an activation request.
using System;

namespace Common.Licensing
{
    public class ActivationResultEventArgs : EventArgs
    {
        public bool IsEmptyActivationNumbe { get; set; }
        public bool IsActivationNumberInvalidFormat { get; set; }
        public bool IsServerReturnsEmptyLicense { get; set; }
        public bool IsInternalCryptographicsError { get; set; }
        public bool IsActiovationNumberCapacityExceeded { get; set; }
        public bool IsServerReturnsInvalidResponse { get; set; }
        public bool IsServerReturnsNotSigned { get; set; }
        public bool IsServerReturnsInvalidSignature { get; set; }
        public bool IsActivationNumberReject { get; set; }
        public bool IsInternalNetworkError { get; set; }
        public string ServerAddress { get; set; }
        public Exception Error { get; set; }
    }
}
