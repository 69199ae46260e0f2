// Stand-in for the maker's framework: HTTP requests.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public class InternetHelper
    {
        /// <summary>Posts a form body to the address; with async the call returns at once and a failure is dropped.</summary>
        public bool SendPOSTRequestAsync(string url, byte[] data, bool async)
        {
            System.Func<bool> post = () =>
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.UploadData(url, "POST", data);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            };
            if (!async)
                return post();
            Task.Run(post);
            return true;
        }
    }
}
