/*
 * Implements the storage contract against BOS through the Bce SDK, printing every result to the
 * console. Each public operation first builds a fresh BosClient through createBOSClient, which on
 * its first call pulls a configuration object from the Spring application context and caches it in
 * IDCIC. Bucket names, object keys, credentials and the endpoint all come from that object's
 * GlobalParamMap. Most sample methods create the configured bucket if it is absent, write fixed
 * objects, then read, list, copy or upload them in parts. DeleteBucket, DoesBucketExist and
 * CreateBucket return integer status codes and swallow exceptions, while ListBuckets and sample1
 * rethrow them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BaiduBce;
using BaiduBce.Auth;
using BaiduBce.Services.Bos;
using BaiduBce.Services.Bos.Model;

using System.Text;
using System.Net;

using vs.com.galretro.cloud.baidu.itf;

using Spring.Context;
using Spring.Context.Support;
using Spring.Objects.Factory;

using vs.com.dalbero.evdalor.telrerel.dci.ped.itf;

using System.ServiceModel;


namespace vs.com.galretro.cloud.baidu.service
{
    public class BOSServiceImpl : IBaiduBOS_API
    {     
        /// <summary>
        /// Null until the first createBOSClient call fills it; later calls reuse it. Methods read
        /// bucket names from it only after calling createBOSClient, so that call must stay first in
        /// each method.
        /// </summary>
        private IDCIConfiguration IDCIC { get; set; }

		#region MultiUploadSample
		/// <summary>
		/// Uploads data/input/sample.txt under a fixed key with the three-phase multipart protocol:
		/// initiate to get an upload ID, upload each part under that ID, then complete with the
		/// collected part ETags. The listing calls in between only print state.
		/// </summary>
		public void MultiUploadSample()
        {
            BosClient client = createBOSClient();
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            if (!client.DoesBucketExist(bucketName))
            {
                client.CreateBucket(bucketName);
            }

            string key = "MultiUploadSample-key1";

            // 第一步，初始化Multipart Upload，获取uploadId
            InitiateMultipartUploadRequest initRequest = new InitiateMultipartUploadRequest
            {
                BucketName = bucketName,
                Key = key,
            };
            // The UploadId in this response ties every later part, list and complete call to this
            // one upload.
            InitiateMultipartUploadResponse initResponse = client.InitiateMultipartUpload(initRequest);
            // 查看服务器对uploadId的记录信息
            ListMultipartUploadsRequest listRequest = new ListMultipartUploadsRequest
            {
                BucketName = bucketName,
            };
            // Lists every unfinished multipart upload in the bucket, so uploads left uncompleted
            // by earlier runs are printed too.
            ListMultipartUploadsResponse listResponse = client.ListMultipartUploads(listRequest);
            foreach (MultipartUploadSummary upload in listResponse.Uploads)
            {
                Console.WriteLine("Key: " + upload.Key + " UploadId: " + upload.UploadId);
            }

            // 第二步，获取文件，分块上传
            long partSize = 1024 * 1024 * 5;
            FileInfo fileToUpload = new FileInfo(@"data/input/sample.txt");
            // Ceiling division: partSize is 5,242,880 bytes, so a 12 MiB file gives 2 full parts
            // plus a remainder, hence 3 parts. An empty file gives 0 parts, and the loop below
            // never runs.
            int partCount = (int)(fileToUpload.Length / partSize);
            if (fileToUpload.Length % partSize != 0)
            {
                partCount++;
            }
            List<PartETag> partETags = new List<PartETag>();
            for (int i = 0; i < partCount; i++)
            {
                // The file is reopened for each part and positioned by Seek, so each stream serves
                // exactly one part and is disposed after that part's upload.
                using (Stream fileStream = fileToUpload.OpenRead())
                {
                    // 依次获取文件偏移量和分块大小
                    long skipBytes = partSize * i;
                    fileStream.Seek(skipBytes, SeekOrigin.Begin);
                    // Only the last part can be short: in the 12 MiB example, part 3 starts at 10
                    // MiB and its size is min(5 MiB, 2 MiB) = 2 MiB.
                    long size = Math.Min(partSize, fileToUpload.Length - skipBytes);

                    // 创建UploadPartRequest，上传分块
                    UploadPartRequest uploadRequest = new UploadPartRequest();
                    uploadRequest.BucketName = bucketName;
                    uploadRequest.Key = key;
                    uploadRequest.UploadId = initResponse.UploadId;
                    uploadRequest.InputStream = fileStream;
                    uploadRequest.PartSize = size;
                    // Part numbers are 1-based, so loop index i maps to part i + 1, and the same
                    // number is recorded in the matching PartETag.
                    uploadRequest.PartNumber = i + 1;
                    UploadPartResponse uploadResponse = client.UploadPart(uploadRequest);
                    // Each ETag and part number is kept because CompleteMultipartUpload needs the
                    // full list to assemble the object.
                    partETags.Add(new PartETag
                    {
                        ETag = uploadResponse.ETag,
                        PartNumber = uploadResponse.PartNumber
                    });
                }
            }

            // 第三步，查看已上传的Part
            ListPartsRequest listPartsRequest = new ListPartsRequest
            {
                BucketName = bucketName,
                Key = key,
                UploadId = initResponse.UploadId,
            };
            ListPartsResponse listPartsResponse = client.ListParts(listPartsRequest);
            foreach (PartSummary part in listPartsResponse.Parts)
            {
                Console.WriteLine("PartNumber: " + part.PartNumber + " ETag: " + part.ETag);
            }

            // 第四步，完成multipart上传
            CompleteMultipartUploadRequest completeRequest = new CompleteMultipartUploadRequest
            {
                BucketName = bucketName,
                Key = key,
                UploadId = initResponse.UploadId,
                PartETags = partETags,
            };
            // The request carries every uploaded part's ETag and number. The printed ETag belongs
            // to the assembled object.
            CompleteMultipartUploadResponse completeMultipartUploadResponse = client.CompleteMultipartUpload(completeRequest);
            Console.WriteLine(completeMultipartUploadResponse.ETag);
        }
		#endregion



		#region --
        /// <summary>
        /// Writes five small objects, one of them the directory-like key fun/, then lists the
        /// bucket four ways: everything, paged two at a time, by prefix, and by prefix with a
        /// delimiter.
        /// </summary>
        public void ListObjectsSample()
        {
            BosClient client = createBOSClient();
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            if (!client.DoesBucketExist(bucketName))
            {
                client.CreateBucket(bucketName);
            }

            client.PutObject(bucketName, "bos.jpg", "測試ListObjectsSample測試");
            client.PutObject(bucketName, "fun/", "測試ListObjectsSample測試");
            client.PutObject(bucketName, "fun/test.jpg", "測試ListObjectsSample測試");
            client.PutObject(bucketName, "fun/movie/001.avi", "測試ListObjectsSample測試");
            client.PutObject(bucketName, "fun/movie/007.avi", "測試ListObjectsSample測試");

            // 1. 列出所有的对象，此时prefix, marker为空, maxKeys为 1000
            ListObjectsRequest request = new ListObjectsRequest { BucketName = bucketName, };
            ListObjectsResponse response = client.ListObjects(request);

            Console.WriteLine("Objects:");
            foreach (BosObjectSummary s in response.Contents)
            {
                Console.WriteLine("ObjectKey: " + s.Key);
            }

            // 2.1 通过prefix, marker, maxKeys进行过滤，此时prefix为空, maxKeys 为2
            request.MaxKeys = 2;
            response = client.ListObjects(request);

            Console.WriteLine("Objects:");
            // If the bucket held only these five keys, the pages would hold 2, 2 and 1 keys. The
            // loop prints the two truncated pages and exits on the last page before printing it,
            // which is why the foreach after the loop is needed.
            while (response.IsTruncated)
            {
                foreach (BosObjectSummary s in response.Contents)
                {
                    Console.WriteLine("ObjectKey: " + s.Key);
                }
                response = client.ListNextBatchOfObjects(response);
            }

            //2.2 列出bucket内部分的对象信息，调用ListNextBatchOfObjects来获取剩下的对象信息
            foreach (BosObjectSummary s in response.Contents)
            {
                Console.WriteLine("ObjectKey: " + s.Key);
            }

            //3 通过prefix, marker, maxKeys进行过滤，此时prefix为"fun/", maxKeys 为1000
            request.MaxKeys = 1000;
            // Among the objects written above, this matches fun/, fun/test.jpg, fun/movie/001.avi
            // and fun/movie/007.avi, but not bos.jpg.
            request.Prefix = "fun/";
            response = client.ListObjects(request);

            Console.WriteLine("Objects:");
            foreach (BosObjectSummary s in response.Contents)
            {
                Console.WriteLine("ObjectKey: " + s.Key);
            }

            // 4. 通过prefix, marker, maxKeys， delimiter进行过滤，此时prefix为"fun/", maxKeys 为1000, delimiter为"/"
            request.Delimiter = "/";
            response = client.ListObjects(request);

            Console.WriteLine("Objects:");
            foreach (BosObjectSummary s in response.Contents)
            {
                Console.WriteLine("ObjectKey: " + s.Key);
            }

            Console.WriteLine("\nCommonPrefixs:");
            foreach (ObjectPrefix s in response.CommonPrefixes)
            {
                Console.WriteLine(s.Prefix);
            }
        }
		#endregion



		#region --
        /// <summary>
        /// Stores a small object, then reads it back over plain HTTP through a presigned URL, so
        /// the WebClient needs no BOS credentials of its own.
        /// </summary>
        public void GetObjectUrlSample()
        {
            BosClient client = createBOSClient();
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            if (!client.DoesBucketExist(bucketName))
            {
                client.CreateBucket(bucketName);
            }

            string objectKey = "GetObjectUrlSample-key1";
            client.PutObject(bucketName, objectKey, "測試GetObjectUrlSample測試");

            // The signature embedded in the URL authorizes the read. The URL expires after 60
            // seconds, so it is used at once below.
            string url = client.GeneratePresignedUrl(bucketName, objectKey, 60).ToString();

            // 打开文件流,处理文件数据
            using (WebClient wc = new WebClient())
            using (Stream result = wc.OpenRead(url))
            using (StreamReader reader = new StreamReader(result))
            {
                // 遍历文件内容并打印到控制台
                string line = reader.ReadToEnd();
                System.Console.WriteLine(line);
            }
        }
		#endregion



		#region --
        /// <summary>
        /// Writes a source object and copies it twice within the same bucket. It then reads back
        /// the first copy's content and the second copy's user metadata to show that each copy took
        /// effect.
        /// </summary>
        public void CopyObjectSample()
        {
            BosClient client = createBOSClient();
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            if (!client.DoesBucketExist(bucketName))
            {
                client.CreateBucket(bucketName);
            }

            string sourceKey = "CopyObjectSample-key1";
            client.PutObject(bucketName, sourceKey, "測試CopyObjectSample測試");
        
            //1 复制一个对象
            string destKey = "CopyObjectSample-key2";
            client.CopyObject(bucketName, sourceKey, bucketName, destKey);
            // GetObjectContent returns raw bytes, so the text is decoded as UTF-8 before printing.
            Console.WriteLine(System.Text.Encoding.UTF8.GetString(client.GetObjectContent(bucketName, destKey)));

            //2 自定义用户元数据的方式复制一个对象
            destKey = "CopyObjectSample-key3";
            CopyObjectRequest request = new CopyObjectRequest
            {
                SourceBucketName = bucketName,
                SourceKey = sourceKey,
                BucketName = bucketName,
                Key = destKey,
                NewObjectMetadata = new ObjectMetadata
                {
                    UserMetadata = new Dictionary<string, string>
                    {
                        { "usermetakey", "usermetavalue" }
                    }
                },
            };
            // Because NewObjectMetadata is supplied, the copy carries the usermetakey entry, which
            // the next line reads back by the same key.
            client.CopyObject(request);

            Console.WriteLine(client.GetObjectMetadata(bucketName, destKey).UserMetadata["usermetakey"]);
        }
		#endregion



		#region --
        /// <summary>
        /// Uploads content through four PutObject overloads (file, stream, bytes, string) under
        /// separate keys, prints each ETag, then overwrites the string key with explicit metadata.
        /// </summary>
        public void PutObjectSample()
        {
            BosClient client = createBOSClient();
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            string key_file = "PutObjectSample-file";
            string key_stream = "PutObjectSample-stream";
            string key_string = "PutObjectSample-string";
            string key_byte = "PutObjectSample-byte";
            if (!client.DoesBucketExist(bucketName))
            {
                client.CreateBucket(bucketName);
            }

            PutObjectResponse response_file = client.PutObject(bucketName, key_file, new FileInfo(@"data/input/sample.txt"));
            PutObjectResponse response_stream = client.PutObject(bucketName, key_stream, new FileInfo(@"data/input/sample.txt").OpenRead());
            PutObjectResponse response_byte = client.PutObject(bucketName, key_byte, System.Text.Encoding.Default.GetBytes(@"sampledata"));
            PutObjectResponse response_string = client.PutObject(bucketName, key_string, "sampledata");

            Console.WriteLine(response_file.ETAG);
            Console.WriteLine(response_stream.ETAG);
            Console.WriteLine(response_byte.ETAG);
            Console.WriteLine(response_string.ETAG);

            //1. 使用特定用户元数据上传文件
            ObjectMetadata metadata = new ObjectMetadata
            {
                ContentLength = @"sampledata".Length,
                ContentType = "application/json",

            };
            // UserMetadata is indexed without being assigned, so this depends on ObjectMetadata
            // providing a non-null dictionary by default.
            metadata.UserMetadata["name"] = @"my-data";

            // This uses the same key as the earlier string upload, so it replaces that object. The
            // declared ContentLength of 10 matches the 10 ASCII characters of sampledata.
            response_string = client.PutObject(bucketName, key_string, @"sampledata", metadata);
            Console.WriteLine(response_string.ETAG);
        }
		#endregion



		#region --
        /// <summary>
        /// Stores one object and reads it back five ways: as a full stream, as a byte range, as a
        /// byte array, into a local file, and as metadata only.
        /// </summary>
        public void GetObjectSample()
        {
            BosClient client = createBOSClient();
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            string objectKey = "GetObjectSample-key1";
            if (!client.DoesBucketExist(bucketName))
            {
                client.CreateBucket(bucketName);
            }

            client.PutObject(bucketName, objectKey, "測試GetObjectSample測試");

            //1 获得对象的stream
            BosObject ret = client.GetObject(bucketName, objectKey);
            Stream objStream = ret.ObjectContent;
            string result = new StreamReader(objStream).ReadToEnd();
            System.Console.WriteLine(result);

            //2 获取对象（范围前6个字节）
            GetObjectRequest request = new GetObjectRequest
            {
                BucketName = bucketName,
                Key = objectKey
            };
            // Range bounds are inclusive, so 0 to 5 asks for 6 bytes. Because those bytes are
            // decoded as text, a range that ends inside a multi-byte character prints a partial
            // character.
            request.SetRange(0, 5);
            ret = client.GetObject(request);
            objStream = ret.ObjectContent;
            result = new StreamReader(objStream).ReadToEnd();
            System.Console.WriteLine(result);

            //3 获得对象内容（byte[]）
            byte[] objContent = client.GetObjectContent(bucketName, objectKey);
            result = System.Text.Encoding.UTF8.GetString(objContent);
            System.Console.WriteLine(result);

            //4 获得对象并保存到文件
            FileInfo objAsFile = new FileInfo(@"data/output/GetObjectSample.txt");
            // Downloads straight into the output file, which is then read back from disk to show
            // what was written.
            client.GetObject(bucketName, objectKey, objAsFile);
            result = File.ReadAllText(objAsFile.FullName);
            System.Console.WriteLine(result);

            //5 获得对象元数据（ObjectMetadata）
            ObjectMetadata metadata = client.GetObjectMetadata(bucketName, objectKey);
            // ContentLength comes from the metadata request alone, without downloading the object
            // body.
            System.Console.WriteLine(metadata.ContentLength.ToString());
        }
		#endregion



		#region --
        /// <summary>
        /// Runs a fixed sequence against the configured bucket and objectKey: create the bucket,
        /// upload sample.txt, list the bucket, and download the object to data/output/sample.txt.
        /// Every exception is rethrown unchanged.
        /// </summary>
        public void sample1()
        {
            BosClient client = createBOSClient();            
            string bucketName = IDCIC.GlobalParamMap["baidu.bos.bucketName"] as string;
            string objectKey = IDCIC.GlobalParamMap["baidu.bos.objectKey"] as string;
            try
            {
                //1 CreateBucket
                client.CreateBucket(bucketName);

                //2 PutObject from file
                FileInfo file = new FileInfo(@"data/input/sample.txt");
                PutObjectResponse putObjectResponseFromFile = client.PutObject(bucketName, objectKey, file);
                System.Console.WriteLine(putObjectResponseFromFile.ETAG);

                //3 ListObjects
                ListObjectsResponse listObjectsResponse = client.ListObjects(bucketName);
                foreach (BosObjectSummary s in listObjectsResponse.Contents)
                {
                    System.Console.WriteLine("ObjectKey: " + s.Key);
                }

                //4 GetObject
                BosObject bosObject = client.GetObject(bucketName, objectKey);
                ObjectMetadata objectMetadata = bosObject.ObjectMetadata;
                Stream objectStream = bosObject.ObjectContent;
                FileStream fileStream = new FileInfo(@"data/output/sample.txt").Create();
                byte[] buffer = new byte[2048];
                int byteRead = 0;
                // Read returns 0 only at the end of the stream and may return fewer than 2048
                // bytes before that, so each pass writes only byteRead bytes.
                while ((byteRead = objectStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, byteRead);
                }
                objectStream.Close();
                fileStream.Close();
                // ETag and ContentLength come from the metadata returned with the GetObject
                // response, not from a separate request.
                System.Console.WriteLine(objectMetadata.ETag);
                System.Console.WriteLine(objectMetadata.ContentLength);
            }
            catch (BceServiceException)
            {
                throw;
            }
            catch (BceClientException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
		#endregion



		#region --
        /// <summary>
        /// Returns 1 when the bucket existed and is gone afterwards, and 0 when it was not found
        /// beforehand or still exists afterwards. It returns -1 when an exception was thrown, since
        /// every exception is caught and dropped.
        /// </summary>
        public int DeleteBucket(string bucketName)
        {
            BosClient client = createBOSClient();
            try
            {
                // Any value but 1 stops here, including -1 from a failed existence check, so that
                // case reports 0 rather than -1.
                if (this.DoesBucketExist(bucketName) != 1)
                {
                    System.Console.WriteLine("Bucket not existed or found !");
                    return 0;
                }

                client.DeleteBucket(bucketName);

                // Re-checks through DoesBucketExist, which builds its own client. A -1 from this
                // check also lands in the else branch and returns 0.
                if (this.DoesBucketExist(bucketName) == 0)
                {
                    System.Console.WriteLine("Bucket is deleted.");
                    return 1;
                }
                else
                {
                    System.Console.WriteLine("Bucket is failed to delete.");
                    return 0;
                }
            }
            catch (BceServiceException)
            {
            }
            catch (BceClientException)
            {
            }
            catch (Exception)
            {
            }

            return -1;
        }



        /// <summary>
        /// Maps the SDK's boolean to 1 or 0 and any exception to -1, so callers must check for -1
        /// to tell a failure apart from absence.
        /// </summary>
        public int DoesBucketExist(string bucketName)
        {
            BosClient client = createBOSClient();
            try
            {
                bool exist = client.DoesBucketExist(bucketName);
                if (exist)
                {
                    System.Console.WriteLine("Bucket exists");
                    return 1;
                }
                else
                {
                    System.Console.WriteLine("Bucket not exists");
                    return 0;
                }
            }
            catch (BceServiceException)
            {
            }
            catch (BceClientException)
            {
            }
            catch (Exception)
            {
            }

            return -1;
        }



        /// <summary>
        /// Prints each bucket name. Unlike the other bucket methods, it lets exceptions propagate
        /// to the caller.
        /// </summary>
        public void ListBuckets()
        {
            BosClient client = createBOSClient();
            try
            {
                List<BucketSummary> buckets = client.ListBuckets().Buckets;
                foreach (BucketSummary bucket in buckets)
                {
                    System.Console.WriteLine(bucket.Name);
                }
            }
            catch (BceServiceException)
            {
                throw;
            }
            catch (BceClientException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Returns 1 on success and -1 on any exception. It never returns 0.
        /// </summary>
        public int CreateBucket(string bucketName)
        {
            BosClient client = createBOSClient();
            try
            {
                CreateBucketResponse response = client.CreateBucket(bucketName);
                System.Console.WriteLine("bucket is created: name = {0}, request-id = {1}",
                    bucketName, response.BceRequestId);
                return 1;
            }
            catch (BceServiceException)
            {
            }
            catch (BceClientException)
            {
            }
            catch (BceBaseException)
            {
            }
            catch (Exception)
            {
            }

            return -1;
        }
		#endregion



		/// <summary>
		/// Builds a new client on every call. On first use it loads the configuration from the
		/// Spring context object LocalModule and caches it in IDCIC. Each argument left null or
		/// empty falls back to the matching GlobalParamMap entry, so the callers here, which pass
		/// none, get the configured credentials and endpoint.
		/// </summary>
		private BosClient createBOSClient(string sAccessKeyId = null, string sSecretAccessKey = null, string sBOSRegion = null, string sBOSEndpoint = null)
		{
			if (IDCIC == null)
			{
				IApplicationContext ctx = ContextRegistry.GetContext();
				// The as cast yields null if LocalModule is not an IDCITask, and the ConfigInfo
				// access on the next line then throws NullReferenceException.
				var localModule = ctx.GetObject("LocalModule") as IDCITask;
				IDCIC = localModule.ConfigInfo;
			}

			if (string.IsNullOrEmpty(sAccessKeyId)) sAccessKeyId = IDCIC.GlobalParamMap["baidu.login.accessKeyId"] as string;
			if (string.IsNullOrEmpty(sSecretAccessKey)) sSecretAccessKey = IDCIC.GlobalParamMap["baidu.login.secretAccessKey"] as string;
			if (string.IsNullOrEmpty(sBOSRegion)) sBOSRegion = IDCIC.GlobalParamMap["baidu.bos.region"] as string;
			if (string.IsNullOrEmpty(sBOSEndpoint)) sBOSEndpoint = IDCIC.GlobalParamMap["baidu.bos.endpoint"] as string;

			BceClientConfiguration config = new BceClientConfiguration();
			config.Credentials = new DefaultBceCredentials(sAccessKeyId, sSecretAccessKey);
			config.Endpoint = sBOSEndpoint;
			return new BosClient(config);

		}

    }
}
