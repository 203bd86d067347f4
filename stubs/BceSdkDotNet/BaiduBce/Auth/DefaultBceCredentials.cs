// Stand-in for Baidu's BCE SDK for .NET and the BOS service, which can't be had here: only what the project calls.
namespace BaiduBce.Auth
{
    public class DefaultBceCredentials
    {
        public DefaultBceCredentials(string accessKeyId, string secretAccessKey)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
        }

        public string AccessKeyId { get; private set; }

        public string SecretAccessKey { get; private set; }
    }
}
