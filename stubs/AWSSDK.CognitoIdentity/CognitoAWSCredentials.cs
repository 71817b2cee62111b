// Stand-in for the AWSSDK.CognitoIdentity package (not served here): instead of signing in to an
// identity pool, it hands out fixed local credentials, which the local storage server accepts.
using System;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        const string AccessKey = "local-access-key";
        const string SecretKey = "local-secret-key";

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            if (string.IsNullOrEmpty(identityPoolId))
            {
                throw new ArgumentNullException(nameof(identityPoolId));
            }
            if (region == null)
            {
                throw new ArgumentNullException(nameof(region));
            }
        }

        public override ImmutableCredentials GetCredentials()
        {
            return new ImmutableCredentials(AccessKey, SecretKey, null);
        }
    }
}
