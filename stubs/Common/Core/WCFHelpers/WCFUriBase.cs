// Stand-in for the maker's framework: the address of a WCF endpoint.
using System;

namespace Common.Core.WCFHelpers
{
    public class WCFUriBase
    {
        public WCFUriBase(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }
}
