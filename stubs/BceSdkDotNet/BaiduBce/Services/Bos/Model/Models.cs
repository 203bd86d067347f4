// Stand-in for Baidu's BCE SDK for .NET and the BOS service, which can't be had here: only what the project calls.
using System.Collections.Generic;
using System.IO;

namespace BaiduBce.Services.Bos.Model
{
    public class BucketRequest
    {
        public string BucketName { get; set; }
    }

    public class ObjectRequest : BucketRequest
    {
        public string Key { get; set; }
    }

    public class UploadRequest : ObjectRequest
    {
        public string UploadId { get; set; }
    }

    public class CreateBucketResponse
    {
        public string BceRequestId { get; set; }
    }

    public class ListBucketsResponse
    {
        public List<BucketSummary> Buckets { get; set; }
    }

    public class BucketSummary
    {
        public string Name { get; set; }
    }

    public class ObjectMetadata
    {
        public ObjectMetadata()
        {
            UserMetadata = new Dictionary<string, string>();
        }

        public long ContentLength { get; set; }

        public string ContentType { get; set; }

        public string ETag { get; set; }

        public IDictionary<string, string> UserMetadata { get; set; }
    }

    public class PutObjectResponse
    {
        public string ETAG { get; set; }
    }

    public class BosObject
    {
        public Stream ObjectContent { get; set; }

        public ObjectMetadata ObjectMetadata { get; set; }
    }

    public class GetObjectRequest : ObjectRequest
    {
        internal long[] Range { get; private set; }

        public void SetRange(long start, long end)
        {
            Range = new long[] { start, end };
        }
    }

    public class CopyObjectRequest : ObjectRequest
    {
        public string SourceBucketName { get; set; }

        public string SourceKey { get; set; }

        public ObjectMetadata NewObjectMetadata { get; set; }
    }

    public class CopyObjectResponse
    {
    }

    public class ListObjectsRequest : BucketRequest
    {
        public ListObjectsRequest()
        {
            MaxKeys = 1000;
        }

        public string Prefix { get; set; }

        public string Marker { get; set; }

        public int MaxKeys { get; set; }

        public string Delimiter { get; set; }
    }

    public class ListObjectsResponse : ListObjectsRequest
    {
        public List<BosObjectSummary> Contents { get; set; }

        public List<ObjectPrefix> CommonPrefixes { get; set; }

        public bool IsTruncated { get; set; }

        public string NextMarker { get; set; }
    }

    public class BosObjectSummary
    {
        public string Key { get; set; }
    }

    public class ObjectPrefix
    {
        public string Prefix { get; set; }
    }

    public class InitiateMultipartUploadRequest : ObjectRequest
    {
    }

    public class InitiateMultipartUploadResponse
    {
        public string UploadId { get; set; }
    }

    public class ListMultipartUploadsRequest : BucketRequest
    {
    }

    public class ListMultipartUploadsResponse
    {
        public List<MultipartUploadSummary> Uploads { get; set; }
    }

    public class MultipartUploadSummary : UploadRequest
    {
    }

    public class UploadPartRequest : UploadRequest
    {
        public Stream InputStream { get; set; }

        public long PartSize { get; set; }

        public int PartNumber { get; set; }
    }

    public class PartETag
    {
        public string ETag { get; set; }

        public int PartNumber { get; set; }
    }

    public class UploadPartResponse : PartETag
    {
    }

    public class PartSummary : PartETag
    {
    }

    public class ListPartsRequest : UploadRequest
    {
    }

    public class ListPartsResponse
    {
        public List<PartSummary> Parts { get; set; }
    }

    public class CompleteMultipartUploadRequest : UploadRequest
    {
        public List<PartETag> PartETags { get; set; }
    }

    public class CompleteMultipartUploadResponse
    {
        public string ETag { get; set; }
    }
}
