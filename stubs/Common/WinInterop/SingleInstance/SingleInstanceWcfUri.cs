// Stand-in for the maker's framework: the named-pipe address on which a single-instance program's
// first instance takes the arguments of later launches, one per program and process id.
using System;
using Common.Core.WCFHelpers;

namespace Common.WinInterop.SingleInstance
{
    public class SingleInstanceWcfUri : WCFUriBase
    {
        private SingleInstanceWcfUri(Uri uri)
            : base(uri)
        {
        }

        public static SingleInstanceWcfUri Create(string programName, string processId)
        {
            return new SingleInstanceWcfUri(new Uri(string.Format("net.pipe://localhost/{0}/SingleInstance/{1}", Uri.EscapeDataString(programName), processId)));
        }

        public static SingleInstanceWcfUri CreateWCFInstanceForLimitationPopup(string processId)
        {
            return Create("CyvoMex", processId);
        }
    }
}
