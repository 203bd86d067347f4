/*
 * Runs the BOS service in this process over WCF and checks each sample operation by what it prints
 * to the console and by what it leaves in the in-memory BOS store. xUnit creates the fixture once
 * for the test class and passes it to every test. The assertions read the store through their own
 * BosClient, which sees the stub's static buckets shared by every BosClient in the process.
 * Buckets persist across tests, so each test uses its own bucket names, because creating an
 * existing bucket fails.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using BaiduBce;
using BaiduBce.Services.Bos;
using BaiduBce.Services.Bos.Model;
using Spring.Context.Support;
using vs.com.dalbero.evdalor.telrerel.dci.ped.itf;
using vs.com.galretro.cloud.baidu.itf;
using vs.com.galretro.cloud.baidu.service;
using Xunit;

namespace BaiduBOS.Tests
{
    // Opens the service host from src/App.config, as the program does, and calls it over basicHttpBinding.
    public class ServiceHostFixture : IDisposable
    {
        public ServiceHostFixture()
        {
            // Built from only the service type, the host takes its endpoints from the
            // configuration file.
            Host = new ServiceHost(typeof(BOSServiceImpl));
            Host.Open();
            // The channel uses a default BasicHttpBinding, so the first configured endpoint must
            // accept that binding.
            Api = new ChannelFactory<IBaiduBOS_API>(new BasicHttpBinding(), Host.Description.Endpoints[0].Address).CreateChannel();
        }

        public ServiceHost Host { get; private set; }

        public IBaiduBOS_API Api { get; private set; }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class BOSServiceTests : IClassFixture<ServiceHostFixture>
    {
        /// <summary>
        /// This is the bucket the tests read from, and it is also the value that PrintedOnBucket
        /// writes back afterwards.
        /// </summary>
        private static readonly string Bucket = ConfigurationManager.AppSettings["baidu.bos.bucketName"];
        /// <summary>
        /// No credentials are set, because the stub client never reads them.
        /// </summary>
        private static readonly BosClient Client = new BosClient(new BceClientConfiguration { Endpoint = ConfigurationManager.AppSettings["baidu.bos.endpoint"] });
        /// <summary>
        /// The path is relative, so it resolves against the test run's working directory, and
        /// MultiUploadSample overwrites this file for the length of its run.
        /// </summary>
        private const string Input = "data/input/sample.txt";
        private readonly IBaiduBOS_API api;

        public BOSServiceTests(ServiceHostFixture fixture)
        {
            api = fixture.Api;
        }

        // Runs a call and gives back the lines that the service printed meanwhile.
        private static string[] Printed(Action call)
        {
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            // The service runs in this same process, so swapping Console.Out captures what it
            // prints while handling the call.
            Console.SetOut(printed);
            try
            {
                call();
            }
            finally
            {
                // Restoring the writer in finally keeps a failing call from leaving later output
                // captured.
                Console.SetOut(console);
            }
            // For example, "a\r\nb\r\n" becomes "a\nb" and splits into ["a", "b"], and empty
            // output gives no lines rather than one empty line. Blank lines in the middle are
            // kept.
            string text = printed.ToString().Replace("\r", "").TrimEnd('\n');
            return text.Length == 0 ? new string[0] : text.Split('\n');
        }

        // Points the program's setting baidu.bos.bucketName at another bucket while the call runs.
        private static string[] PrintedOnBucket(string bucketName, Action call)
        {
            // The context caches one instance of each object, so this is the same map on every
            // call.
            IDictionary settings = ((IDCITask)ContextRegistry.GetContext().GetObject("LocalModule")).ConfigInfo.GlobalParamMap;
            settings["baidu.bos.bucketName"] = bucketName;
            try
            {
                return Printed(call);
            }
            finally
            {
                // Putting the value back in finally matters because Sample1's test expects its
                // second run to throw.
                settings["baidu.bos.bucketName"] = Bucket;
            }
        }

        [Fact]
        public void CreateBucketCreatesItAndPrintsTheRequestId()
        {
            // The service returns 1 on success, and the one printed line must end in a non-blank
            // request id.
            string[] lines = Printed(() => Assert.Equal(1, api.CreateBucket("create-test")));
            Assert.Matches(@"^bucket is created: name = create-test, request-id = \S+$", Assert.Single(lines));
            Assert.True(Client.DoesBucketExist("create-test"));
        }

        [Fact]
        public void DoesBucketExistTellsAnExistingBucketFromAMissingOne()
        {
            Client.CreateBucket("exists-test");
            // Per this test, the service returns 1 with one message for a bucket that exists and 0
            // with another message for a missing bucket.
            Assert.Equal(new[] { "Bucket exists" }, Printed(() => Assert.Equal(1, api.DoesBucketExist("exists-test"))));
            Assert.Equal(new[] { "Bucket not exists" }, Printed(() => Assert.Equal(0, api.DoesBucketExist("missing-test"))));
        }

        [Fact]
        public void ListBucketsPrintsEachBucket()
        {
            Client.CreateBucket("list-buckets-test");
            string[] lines = Printed(api.ListBuckets);
            // The printed lines must equal the client's listing exactly and in the same order,
            // which in the stub is ordinal name order.
            Assert.Equal(Client.ListBuckets().Buckets.Select(bucket => bucket.Name), lines);
            Assert.Contains("list-buckets-test", lines);
        }

        [Fact]
        public void DeleteBucketDeletesIt()
        {
            Client.CreateBucket("delete-test");
            string[] lines = Printed(() => Assert.Equal(1, api.DeleteBucket("delete-test")));
            // Only the last line is checked, so the service may print other lines before it.
            Assert.Equal("Bucket is deleted.", lines.Last());
            Assert.False(Client.DoesBucketExist("delete-test"));
        }

        [Fact]
        public void BucketCallsReportAnExistingBucketAMissingOneAndAnEmptyName()
        {
            Client.CreateBucket("twice-test");
            // Creating a name that already exists returns -1.
            Assert.Equal(-1, api.CreateBucket("twice-test"));
            // Deleting a bucket that was never created returns 0, with this message as the last
            // line printed.
            Assert.Equal("Bucket not existed or found !", Printed(() => Assert.Equal(0, api.DeleteBucket("never-created"))).Last());
            // An empty name returns -1, which is the case where the stub's DoesBucketExist throws
            // BceClientException.
            Assert.Equal(-1, api.DoesBucketExist(""));
        }

        [Fact]
        public void PutObjectSampleStoresEachKindOfInput()
        {
            string[] lines = Printed(api.PutObjectSample);
            // There are five lines, and the fifth is the ETag of the string object, which is
            // compared below.
            Assert.Equal(5, lines.Length);
            // Both the file upload and the stream upload must store the sample file byte for byte.
            Assert.Equal(File.ReadAllBytes(Input), Client.GetObjectContent(Bucket, "PutObjectSample-file"));
            Assert.Equal(File.ReadAllBytes(Input), Client.GetObjectContent(Bucket, "PutObjectSample-stream"));
            Assert.Equal("sampledata", Encoding.UTF8.GetString(Client.GetObjectContent(Bucket, "PutObjectSample-byte")));
            Assert.Equal("sampledata", Encoding.UTF8.GetString(Client.GetObjectContent(Bucket, "PutObjectSample-string")));
            ObjectMetadata metadata = Client.GetObjectMetadata(Bucket, "PutObjectSample-string");
            Assert.Equal("application/json", metadata.ContentType);
            Assert.Equal("my-data", metadata.UserMetadata["name"]);
            // The stub's ETag is the lowercase hex MD5 of the stored bytes, so the printed line
            // must match the string object's ETag exactly.
            Assert.Equal(metadata.ETag, lines[4]);
        }

        [Fact]
        public void GetObjectSampleReadsTheObjectEachWay()
        {
            string text = "測試GetObjectSample測試";
            // Deleting the output file first means the last assertion only passes if the service
            // wrote the file during this run.
            File.Delete("data/output/GetObjectSample.txt");
            // In UTF-8, 測試 is 6 bytes, GetObjectSample is 15 and 測試 is 6 again, so 6 + 15 + 6 =
            // 27, the last line. The second line, 測試, is those first 6 bytes alone.
            Assert.Equal(new[] { text, "測試", text, text, "27" }, Printed(api.GetObjectSample));
            Assert.Equal(text, File.ReadAllText("data/output/GetObjectSample.txt"));
        }

        [Fact]
        public void CopyObjectSampleCopiesWithNewUserMetadata()
        {
            // The second line is the user metadata value read from the copy, which the stub takes
            // from NewObjectMetadata when the request has one.
            Assert.Equal(new[] { "測試CopyObjectSample測試", "usermetavalue" }, Printed(api.CopyObjectSample));
        }

        [Fact]
        public void ListObjectsSampleListsAllThenPagesThenByPrefixAndDelimiter()
        {
            string[] all = { "ObjectKey: bos.jpg", "ObjectKey: fun/", "ObjectKey: fun/movie/001.avi", "ObjectKey: fun/movie/007.avi", "ObjectKey: fun/test.jpg" };
            // There are four listings: the full list, the same five keys again, a listing that
            // starts after bos.jpg, and one with prefix fun/ and delimiter /. In the last, the key
            // fun/ has no / after the prefix and is listed as an object. fun/movie/001.avi is cut
            // after its next / to give the common prefix fun/movie/. fun/movie/007.avi gives that
            // same prefix and is skipped, and fun/test.jpg is listed as an object.
            string[] expected = new[] { "Objects:" }.Concat(all).Concat(new[] { "Objects:" }).Concat(all)
                .Concat(new[] { "Objects:" }).Concat(all.Skip(1))
                .Concat(new[] { "Objects:", "ObjectKey: fun/", "ObjectKey: fun/test.jpg", "", "CommonPrefixs:", "fun/movie/" }).ToArray();
            Assert.Equal(expected, PrintedOnBucket("list-objects-test", api.ListObjectsSample));
        }

        [Fact]
        public void GetObjectUrlSampleReadsThePresignedUrl()
        {
            // The content comes back through the presigned URL, which in this setup the stub's own
            // HttpListener answers, so the endpoint setting must be a prefix that HttpListener can
            // bind.
            Assert.Equal(new[] { "測試GetObjectUrlSample測試" }, Printed(api.GetObjectUrlSample));
        }

        [Fact]
        public void MultiUploadSampleJoinsThePartsInOrder()
        {
            byte[] original = File.ReadAllBytes(Input);
            // This writes 11 * 1024 * 1024 = 11534336 random bytes over the sample file, which the
            // test expects to arrive as three parts. Seed 7 makes the data the same on every run.
            byte[] large = new byte[11 * 1024 * 1024];
            new Random(7).NextBytes(large);
            File.WriteAllBytes(Input, large);
            try
            {
                string[] lines = Printed(api.MultiUploadSample);
                Assert.StartsWith("Key: MultiUploadSample-key1 UploadId: ", lines[0]);
                // Substring(0, 13) keeps just "PartNumber: n", whose 13 characters are 11 for
                // "PartNumber:", one space and one digit.
                Assert.Equal(new[] { "PartNumber: 1", "PartNumber: 2", "PartNumber: 3" }, lines.Skip(1).Take(3).Select(line => line.Substring(0, 13)));
                // Matching the full content proves the parts were joined in part-number order.
                Assert.Equal(large, Client.GetObjectContent(Bucket, "MultiUploadSample-key1"));
                Assert.Equal(Client.GetObjectMetadata(Bucket, "MultiUploadSample-key1").ETag, lines[4]);
            }
            finally
            {
                // The original sample file is put back even on failure, because other tests
                // compare against it.
                File.WriteAllBytes(Input, original);
            }
        }

        [Fact]
        public void Sample1RunsOnANewBucketAndFailsOnAnExistingOne()
        {
            string objectKey = ConfigurationManager.AppSettings["baidu.bos.objectKey"];
            // The output file is prefilled with other content, so the comparison below only passes
            // if the service rewrote it.
            File.WriteAllText("data/output/sample.txt", new string('x', 1000));
            string[] lines = PrintedOnBucket("sample1-test", api.sample1);
            string etag = Client.GetObjectMetadata("sample1-test", objectKey).ETag;
            // The expected lines are the ETag, the object listing, the ETag again, and the sample
            // file's length in bytes.
            Assert.Equal(new[] { etag, "ObjectKey: " + objectKey, etag, new FileInfo(Input).Length.ToString() }, lines);
            Assert.Equal(File.ReadAllBytes(Input), File.ReadAllBytes("data/output/sample.txt"));
            // A second run on the same bucket, which now exists, must fail at the client as a
            // FaultException.
            Assert.Throws<FaultException>(() => PrintedOnBucket("sample1-test", api.sample1));
        }
    }
}
