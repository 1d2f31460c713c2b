/*
 * Holds shared storage and Redis settings and hands out blob, table and queue clients built from
 * one account parsed from the development-storage string.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Table;

namespace SharedStorage
{
    public static class StorageConst
    {
        /// <summary>
        /// Referencing a later const is fine because consts are compile-time values; a malformed
        /// string makes Parse throw on the class's first use.
        /// </summary>
        private static CloudStorageAccount account = CloudStorageAccount.Parse(StorageConnectionStringLocalhost);

        public const string StorageConnectionString = "DefaultEndpointsProtocol=https;AccountName=examplestorageaccount;AccountKey=<storage-account-key>;";
        public const string StorageConnectionStringLocalhost = "UseDevelopmentStorage=true";
        public const string ContainerName = "firststorage";
        public const string TableName = "firsttable";
        public const string QueueName = "firstqueue";


        public const string RedisConnectionString = "cache-host.example,ssl=true,password=<redis-password>";
        public const string RedisConnectionStringLocalhost = "localhost";

        public const string RedisSet = "Hashes";

        /// <summary>
        /// Each read builds a new client from the shared account, not a cached one.
        /// </summary>
        public static CloudBlobClient GetBlobClient => account.CreateCloudBlobClient();
        public static CloudTableClient GetTableClient => account.CreateCloudTableClient();
        public static CloudQueueClient GetQueueClient => account.CreateCloudQueueClient();
    }
}
