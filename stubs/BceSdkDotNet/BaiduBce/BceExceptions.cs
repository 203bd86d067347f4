// Stand-in for Baidu's BCE SDK for .NET and the BOS service, which can't be had here: only what the project calls.
using System;

namespace BaiduBce
{
    public class BceBaseException : Exception
    {
        public BceBaseException(string message) : base(message)
        {
        }
    }

    public class BceClientException : BceBaseException
    {
        public BceClientException(string message) : base(message)
        {
        }
    }

    public class BceServiceException : BceBaseException
    {
        public BceServiceException(string message) : base(message)
        {
        }
    }
}
