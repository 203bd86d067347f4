// Stand-in for Baidu's BCE SDK for .NET and the BOS service, which can't be had here: only what the project calls.
// Buckets, objects and open multipart uploads are kept in memory, shared by every BosClient in the process.
// A presigned URL is {endpoint}/{bucket}/{key}?expires={unix seconds}, and the stand-in serves it itself
// with an HttpListener on the endpoint, started once per endpoint; it signs nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BaiduBce.Services.Bos.Model;

namespace BaiduBce.Services.Bos
{
    public class BosClient
    {
        private static readonly SortedDictionary<string, SortedDictionary<string, BosObject>> Buckets =
            new SortedDictionary<string, SortedDictionary<string, BosObject>>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
        private static readonly HashSet<string> Listeners = new HashSet<string>();

        private readonly BceClientConfiguration config;

        public BosClient(BceClientConfiguration config)
        {
            this.config = config;
        }

        public CreateBucketResponse CreateBucket(string bucketName)
        {
            lock (Buckets)
            {
                if (DoesBucketExist(bucketName))
                {
                    // In this stub the error code appears only in the message text, whereas the
                    // SDK's BceServiceException also carries it in its own ErrorCode property.
                    throw new BceServiceException("BucketAlreadyExists: " + bucketName);
                }
                Buckets[bucketName] = new SortedDictionary<string, BosObject>(StringComparer.Ordinal);
                return new CreateBucketResponse { BceRequestId = Guid.NewGuid().ToString() };
            }
        }

        public bool DoesBucketExist(string bucketName)
        {
            if (string.IsNullOrEmpty(bucketName))
            {
                throw new BceClientException("bucketName should not be empty.");
            }
            lock (Buckets)
            {
                return Buckets.ContainsKey(bucketName);
            }
        }

        public void DeleteBucket(string bucketName)
        {
            lock (Buckets)
            {
                if (Bucket(bucketName).Count > 0)
                {
                    throw new BceServiceException("BucketNotEmpty: " + bucketName);
                }
                Buckets.Remove(bucketName);
            }
        }

        public ListBucketsResponse ListBuckets()
        {
            lock (Buckets)
            {
                return new ListBucketsResponse { Buckets = Buckets.Keys.Select(name => new BucketSummary { Name = name }).ToList() };
            }
        }

        public PutObjectResponse PutObject(string bucketName, string key, string data)
        {
            return PutObject(bucketName, key, data, new ObjectMetadata());
        }

        public PutObjectResponse PutObject(string bucketName, string key, string data, ObjectMetadata metadata)
        {
            return Store(bucketName, key, Encoding.UTF8.GetBytes(data), metadata);
        }

        public PutObjectResponse PutObject(string bucketName, string key, FileInfo file)
        {
            return PutObject(bucketName, key, File.ReadAllBytes(file.FullName));
        }

        public PutObjectResponse PutObject(string bucketName, string key, Stream input)
        {
            MemoryStream data = new MemoryStream();
            input.CopyTo(data);
            return PutObject(bucketName, key, data.ToArray());
        }

        public PutObjectResponse PutObject(string bucketName, string key, byte[] data)
        {
            return Store(bucketName, key, data, new ObjectMetadata());
        }

        public BosObject GetObject(string bucketName, string key)
        {
            return GetObject(new GetObjectRequest { BucketName = bucketName, Key = key });
        }

        public BosObject GetObject(GetObjectRequest request)
        {
            BosObject stored = Find(request.BucketName, request.Key);
            // The stub hands back a new read-only MemoryStream over the stored bytes, cut to the
            // requested range, where the SDK's ObjectContent is the body of the HTTP response from
            // the service.
            byte[] data = ((MemoryStream)stored.ObjectContent).ToArray();
            long start = request.Range == null ? 0 : request.Range[0];
            long end = request.Range == null ? data.Length - 1 : Math.Min(request.Range[1], data.Length - 1);
            return new BosObject
            {
                ObjectContent = new MemoryStream(data, (int)start, (int)(end - start + 1), false),
                ObjectMetadata = stored.ObjectMetadata
            };
        }

        public void GetObject(string bucketName, string key, FileInfo file)
        {
            File.WriteAllBytes(file.FullName, GetObjectContent(bucketName, key));
        }

        public byte[] GetObjectContent(string bucketName, string key)
        {
            return ((MemoryStream)Find(bucketName, key).ObjectContent).ToArray();
        }

        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
        {
            return Find(bucketName, key).ObjectMetadata;
        }

        public CopyObjectResponse CopyObject(string sourceBucketName, string sourceKey, string bucketName, string key)
        {
            return CopyObject(new CopyObjectRequest { SourceBucketName = sourceBucketName, SourceKey = sourceKey, BucketName = bucketName, Key = key });
        }

        public CopyObjectResponse CopyObject(CopyObjectRequest request)
        {
            BosObject source = Find(request.SourceBucketName, request.SourceKey);
            ObjectMetadata metadata = new ObjectMetadata
            {
                ContentType = source.ObjectMetadata.ContentType,
                UserMetadata = (request.NewObjectMetadata ?? source.ObjectMetadata).UserMetadata
            };
            Store(request.BucketName, request.Key, ((MemoryStream)source.ObjectContent).ToArray(), metadata);
            return new CopyObjectResponse();
        }

        public ListObjectsResponse ListObjects(string bucketName)
        {
            return ListObjects(new ListObjectsRequest { BucketName = bucketName });
        }

        public ListObjectsResponse ListObjects(ListObjectsRequest request)
        {
            ListObjectsResponse response = new ListObjectsResponse
            {
                BucketName = request.BucketName,
                Prefix = request.Prefix,
                Marker = request.Marker,
                MaxKeys = request.MaxKeys,
                Delimiter = request.Delimiter,
                Contents = new List<BosObjectSummary>(),
                CommonPrefixes = new List<ObjectPrefix>()
            };
            string prefix = request.Prefix ?? "";
            string last = request.Marker;
            lock (Buckets)
            {
                foreach (string key in Bucket(request.BucketName).Keys)
                {
                    if (!key.StartsWith(prefix, StringComparison.Ordinal) || string.CompareOrdinal(key, last) <= 0)
                    {
                        continue;
                    }
                    // Keys that share the part up to the first delimiter after the prefix are one common prefix.
                    int cut = string.IsNullOrEmpty(request.Delimiter) ? -1 : key.IndexOf(request.Delimiter, prefix.Length, StringComparison.Ordinal);
                    string entry = cut < 0 ? key : key.Substring(0, cut + request.Delimiter.Length);
                    if (entry == last)
                    {
                        continue;
                    }
                    if (response.Contents.Count + response.CommonPrefixes.Count == request.MaxKeys)
                    {
                        response.IsTruncated = true;
                        response.NextMarker = last;
                        break;
                    }
                    if (cut < 0)
                    {
                        response.Contents.Add(new BosObjectSummary { Key = key });
                    }
                    else
                    {
                        response.CommonPrefixes.Add(new ObjectPrefix { Prefix = entry });
                    }
                    last = entry;
                }
            }
            return response;
        }

        public ListObjectsResponse ListNextBatchOfObjects(ListObjectsResponse previous)
        {
            return ListObjects(new ListObjectsRequest
            {
                BucketName = previous.BucketName,
                Prefix = previous.Prefix,
                Marker = previous.NextMarker,
                MaxKeys = previous.MaxKeys,
                Delimiter = previous.Delimiter
            });
        }

        public InitiateMultipartUploadResponse InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            lock (Buckets)
            {
                Bucket(request.BucketName);
                string uploadId = Guid.NewGuid().ToString("N");
                Uploads[uploadId] = new Upload { BucketName = request.BucketName, Key = request.Key, UploadId = uploadId };
                return new InitiateMultipartUploadResponse { UploadId = uploadId };
            }
        }

        public ListMultipartUploadsResponse ListMultipartUploads(ListMultipartUploadsRequest request)
        {
            lock (Buckets)
            {
                Bucket(request.BucketName);
                return new ListMultipartUploadsResponse
                {
                    Uploads = Uploads.Values.Where(upload => upload.BucketName == request.BucketName)
                        .Select(upload => new MultipartUploadSummary { Key = upload.Key, UploadId = upload.UploadId }).ToList()
                };
            }
        }

        public UploadPartResponse UploadPart(UploadPartRequest request)
        {
            byte[] data = new BinaryReader(request.InputStream).ReadBytes((int)request.PartSize);
            lock (Buckets)
            {
                FindUpload(request.UploadId).Parts[request.PartNumber] = data;
            }
            return new UploadPartResponse { ETag = Md5(data), PartNumber = request.PartNumber };
        }

        public ListPartsResponse ListParts(ListPartsRequest request)
        {
            lock (Buckets)
            {
                return new ListPartsResponse
                {
                    Parts = FindUpload(request.UploadId).Parts.Select(part => new PartSummary { PartNumber = part.Key, ETag = Md5(part.Value) }).ToList()
                };
            }
        }

        public CompleteMultipartUploadResponse CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            lock (Buckets)
            {
                Upload upload = FindUpload(request.UploadId);
                MemoryStream data = new MemoryStream();
                foreach (PartETag part in request.PartETags.OrderBy(part => part.PartNumber))
                {
                    byte[] bytes;
                    if (!upload.Parts.TryGetValue(part.PartNumber, out bytes) || Md5(bytes) != part.ETag)
                    {
                        throw new BceServiceException("InvalidPart: " + part.PartNumber);
                    }
                    data.Write(bytes, 0, bytes.Length);
                }
                Uploads.Remove(request.UploadId);
                return new CompleteMultipartUploadResponse { ETag = Store(upload.BucketName, upload.Key, data.ToArray(), new ObjectMetadata()).ETAG };
            }
        }

        public Uri GeneratePresignedUrl(string bucketName, string key, int expirationInSeconds)
        {
            string endpoint = config.Endpoint.TrimEnd('/');
            lock (Listeners)
            {
                if (Listeners.Add(endpoint))
                {
                    HttpListener listener = new HttpListener();
                    listener.Prefixes.Add(endpoint + "/");
                    listener.Start();
                    new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
                }
            }
            long expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expirationInSeconds;
            return new Uri(endpoint + "/" + Uri.EscapeDataString(bucketName) + "/" + Uri.EscapeUriString(key) + "?expires=" + expires);
        }

        private void Serve(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(1));
            int slash = path.IndexOf('/');
            long expires;
            byte[] body = new byte[0];
            context.Response.StatusCode = 200;
            if (!long.TryParse(context.Request.QueryString["expires"], out expires) || expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                context.Response.StatusCode = 403;
            }
            else
            {
                try
                {
                    body = GetObjectContent(path.Substring(0, Math.Max(slash, 0)), path.Substring(slash + 1));
                }
                catch (BceBaseException)
                {
                    context.Response.StatusCode = 404;
                }
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private PutObjectResponse Store(string bucketName, string key, byte[] data, ObjectMetadata metadata)
        {
            ObjectMetadata stored = new ObjectMetadata
            {
                ContentLength = data.Length,
                ContentType = metadata.ContentType,
                ETag = Md5(data),
                UserMetadata = new Dictionary<string, string>(metadata.UserMetadata)
            };
            lock (Buckets)
            {
                Bucket(bucketName)[key] = new BosObject { ObjectContent = new MemoryStream(data, false), ObjectMetadata = stored };
            }
            return new PutObjectResponse { ETAG = stored.ETag };
        }

        private SortedDictionary<string, BosObject> Bucket(string bucketName)
        {
            if (!DoesBucketExist(bucketName))
            {
                throw new BceServiceException("NoSuchBucket: " + bucketName);
            }
            return Buckets[bucketName];
        }

        private BosObject Find(string bucketName, string key)
        {
            BosObject found;
            lock (Buckets)
            {
                if (!Bucket(bucketName).TryGetValue(key, out found))
                {
                    throw new BceServiceException("NoSuchKey: " + key);
                }
            }
            return found;
        }

        private Upload FindUpload(string uploadId)
        {
            Upload upload;
            if (!Uploads.TryGetValue(uploadId ?? "", out upload))
            {
                throw new BceServiceException("NoSuchUpload: " + uploadId);
            }
            return upload;
        }

        private static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }

        private class Upload : UploadRequest
        {
            public readonly SortedDictionary<int, byte[]> Parts = new SortedDictionary<int, byte[]>();
        }
    }
}
