/*
 * Persists a batch of RequestData in the RetryQueue table through NPoco, with the payload
 * encrypted. The array constructor serializes the requests to JSON and protects them with Windows
 * DPAPI plus a random salt. GetRequestData reverses those steps with the stored Salt. NPoco
 * rebuilds rows through the parameterless constructor, so loading a row leaves JobData as stored.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using NPoco;

namespace Elvilia.Data.Models.Net
{
    [TableName(TableName)]
    [PrimaryKey("Id", AutoIncrement = true)]
    public class RetryJob
    {
        public const string TableName = "RetryQueue";

        public RetryJob()
        {
        }

        /// <summary>
        /// One position argument required because this is where we hash/encrypt the request data.
        /// Persistence layer will use parameterless default constructor and ignore encryption methods.
        /// </summary>
        /// <param name="requestData"></param>
        public RetryJob(RequestData[] requestData)
        {
            // These 16 random bytes are the DPAPI optional entropy. Keeping them as Base64 in Salt
            // is what lets GetRequestData supply the same entropy again.
            var salt = new byte[16];
            new RNGCryptoServiceProvider().GetBytes(salt);
            Salt = Convert.ToBase64String(salt);

            var dataJson = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(requestData));
            // CurrentUser scope ties the ciphertext to the Windows user who created the job.
            var data = ProtectedData.Protect(dataJson, salt, DataProtectionScope.CurrentUser);
            JobData = Convert.ToBase64String(data);
        }

        [Column] public int Id { get; set; }

        [Column] public string JobData { get; set; }

        [Column] public string Salt { get; set; }

        /// <summary>
        /// Zero for a newly built job.
        /// </summary>
        [Column] public int FailedAttempts { get; set; }

        public virtual RequestData[] GetRequestData()
        {
            // Needs both Salt and JobData. Unprotect throws a CryptographicException when the
            // entropy or the user differs from the one used to protect.
            var additionalEntropy = Convert.FromBase64String(Salt);
            var encryptedData = Convert.FromBase64String(JobData);
            var dataJson = ProtectedData.Unprotect(encryptedData, additionalEntropy, DataProtectionScope.CurrentUser);
            return JsonConvert.DeserializeObject<RequestData[]>(Encoding.UTF8.GetString(dataJson));
        }
    }
}
