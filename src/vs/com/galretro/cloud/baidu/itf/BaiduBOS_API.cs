/*
 * Defines the WCF contract for BOS storage operations: parameterless sample operations that act on
 * configured names, and bucket operations that take a bucket name.
 */
using System.ServiceModel;

namespace vs.com.galretro.cloud.baidu.itf
{
    [ServiceContract(Name = "IBaiduBOS_API", Namespace = "http://www.galretro.com/cloud/baidu/bos")]
    public interface IBaiduBOS_API
    {
        [OperationContract]
        void MultiUploadSample();

        [OperationContract]
        void ListObjectsSample();

        [OperationContract]
        void GetObjectUrlSample();

        [OperationContract]
        void CopyObjectSample();

        [OperationContract]
        void PutObjectSample();

        [OperationContract]
        void GetObjectSample();

        [OperationContract]
        void sample1();

        /// <summary>
        /// In the implementation here, the int results are status codes: 1 for success or present,
        /// 0 for absent or not deleted, and -1 when an exception was caught.
        /// </summary>
        [OperationContract]
        int DeleteBucket(string bucketName);

        [OperationContract]
        int DoesBucketExist(string bucketName);

        [OperationContract]
        void ListBuckets();

        [OperationContract]
        int CreateBucket(string bucketName);

    }
}
