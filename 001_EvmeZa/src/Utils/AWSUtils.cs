/*
 * Lazily builds one shared Cognito credential object and one S3 client from it, then uses that
 * client to check, create and delete buckets. The S3Client getter reads Credentials, so the
 * credentials always exist before the client does. CreateBucket and DeleteBucket fall back to
 * TTHttp.BUCKET_NAME when the caller passes null or an empty string.
 */
using Amazon.CognitoIdentity;
using Amazon.S3;
using System;
using System.Threading.Tasks;
using EvmeZa.General;

namespace EvmeZa.Utils
{
    public class AWSUtils
    {
        static CognitoAWSCredentials cognitoCredentials;
        static IAmazonS3 s3Client;
        const string COGNITO_POOL_ID = "YOUR_COGNITO_IDENTITY_POOL_ID";

        public static CognitoAWSCredentials Credentials
        {
            get
            {
                // Created on first read and reused for every later call.
                if (cognitoCredentials == null)
                {
                    cognitoCredentials = new CognitoAWSCredentials(COGNITO_POOL_ID, Amazon.RegionEndpoint.USEast1);
                }
                return cognitoCredentials;
            }
        }

        public static IAmazonS3 S3Client
        {
            get
            {
                if (s3Client == null)
                {
                    // Path-style addressing puts the bucket name in the URL path of the configured
                    // ServiceURL instead of in the host name; the signing region is set apart from
                    // the endpoint.
                    s3Client = new AmazonS3Client(Credentials, new AmazonS3Config { ServiceURL = TTHttp.DOMAIN_S3, ForcePathStyle = true, AuthenticationRegion = "ap-southeast-1" });
                }
                return s3Client;
            }
        }
        public static async Task<bool> BucketExist()
        {
            try
            {
                // Any exception, such as a network failure, is logged and reported as false, so
                // callers cannot tell a missing bucket from a failed check.
                return await S3Client.DoesS3BucketExistAsync(TTHttp.BUCKET_NAME.ToLowerInvariant());
            }
            catch (Exception e)
            {

                Console.WriteLine(e.StackTrace);
                return false;
            }
        }
        public static async Task CreateBucket(string bucketPath=null)
        {
            // Exceptions from PutBucketAsync are not caught here and reach the caller.
            var pathBucket = String.IsNullOrEmpty(bucketPath) ? TTHttp.BUCKET_NAME : bucketPath;
            await S3Client.PutBucketAsync(new Amazon.S3.Model.PutBucketRequest
            {
                BucketName = pathBucket,
                BucketRegion = S3Region.APS1
            });
        }
        public static async Task DeleteBucket(string bucketPath = null)
        {
            var pathBucket= String.IsNullOrEmpty(bucketPath) ? TTHttp.BUCKET_NAME : bucketPath;
            await S3Client.DeleteBucketAsync(new Amazon.S3.Model.DeleteBucketRequest
            {
                BucketName = pathBucket,
                BucketRegion = S3Region.APS1
            });
        }
    }
}
