// Stand-in for Baidu's BCE SDK for .NET and the BOS service, which can't be had here: only what the project calls.
using BaiduBce.Auth;

namespace BaiduBce
{
    public class BceClientConfiguration
    {
        public DefaultBceCredentials Credentials { get; set; }

        public string Endpoint { get; set; }
    }
}
