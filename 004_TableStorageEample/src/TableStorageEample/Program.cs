/*
 * Reads people from a CSV file, groups them by the city column used as partition key, and inserts
 * them into an Azure table in batches, then runs three queries against it. Main fixes the order:
 * the list must be filled before grouping, and every batch task must finish before the queries
 * run. The methods share state through static fields: the person list, its grouping and the list
 * of pending upload tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace TableStorageExample
{
    class Program
    {

        /// <summary>
        /// Filled by GetPersons and read lazily through groupedByCity.
        /// </summary>
        static readonly List<Person> peopleList = new List<Person>();
        /// <summary>
        /// Holds one task per batch so WaitForTasks can wait for all uploads.
        /// </summary>
        private static List<Task> listOfTasks = new List<Task>();
        static readonly CloudTableClient client = SharedStorage.StorageConst.GetTableClient;
        static readonly CloudTable table = client.GetTableReference("SampleTable");
        /// <summary>
        /// GroupBy is deferred, so the grouping is only computed when UploadToCloudTableBatch
        /// enumerates it.
        /// </summary>
        static IEnumerable<IGrouping<string, Person>> groupedByCity;

        static void Main(string[] args)
        {
            #region basic queries
            table.CreateIfNotExists();
            GetPersons();
            GroupPersonByCity();
            UploadToCloudTableBatch();
            WaitForTasks();
            List<Person> warsaw = GetByCity("Warszawa");
            foreach (Person p in warsaw)
            {
                Console.WriteLine(p.FirstName+" "+p.LastName);
            }

            List<PersonMin> warsawSimple = GetSubQuery();
            foreach (PersonMin p in warsawSimple)
            {
                Console.WriteLine(p.FirstName + " " + p.LastName);
            }

            GetInPages();
            Console.ReadKey();
#endregion

        }

        private static void WaitForTasks()
        {
            // Spins until every batch task has completed; the following WhenAll then rethrows the
            // first batch failure.
            while (!Task.WhenAll(listOfTasks).IsCompleted)
            {
                //do nothing
            }
            Task.WhenAll(listOfTasks).GetAwaiter().GetResult();
        }
        private static void UploadToCloudTableBatch()
        {
            // A table batch may hold only one partition key and at most 100 operations, so each
            // city is cut into slices: a city of 250 people gives slices starting at 0, 100 and
            // 200 holding 100, 100 and 50 entities.
            foreach (var city in groupedByCity)
            for (var start = 0; start < city.Count(); start += 100)
            {
                var batchOperation = new TableBatchOperation();
                foreach (var p in city.Skip(start).Take(100))
                {
                    batchOperation.Add(TableOperation.Insert(p));
                }
                // GetResult inside the continuation rethrows a failed batch, so the stored task
                // faults as well and WaitForTasks surfaces it.
                listOfTasks.Add(table.ExecuteBatchAsync(batchOperation).ContinueWith(result =>
                {
                    result.GetAwaiter().GetResult();
                    Console.WriteLine("Partition Key {0} completed", city.Key);
                }));
            }
        }

        private static void GroupPersonByCity()
        {
            groupedByCity =
                peopleList.GroupBy(person => person.PartitionKey);
        }

        private static void GetPersons()
        {
            using (var reader = new StreamReader( "names.csv" ))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    peopleList.Add(GetPerson(line));
                }
            }
        }

        /// <summary>
        /// Columns are read by position: first, middle and last name, city, zip, phone, card and
        /// ID; a row with fewer than eight fields throws.
        /// </summary>
        private static Person GetPerson(string csvRow)
        {
            var columns = csvRow.Split(',');
            return new Person
            {
                FirstName = columns[0],
                LastName = columns[2],
                MiddleName = columns[1],
                PartitionKey = columns[3],
                ZipCode = columns[4],
                Telephone = columns[5],
                CredidCard = columns[6],
                NationalId = columns[7]
            };
        }

        static List<Person> GetByCity(string city)
        {
            TableQuery<Person> query = new TableQuery<Person>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, city));
            return table.ExecuteQuery(query).ToList();
        }

        static List<PersonMin> GetSubQuery()
        {
            // Select asks the service for just two properties, and the resolver builds each
            // PersonMin from the partition key and those values.
            TableQuery<DynamicTableEntity> query = new TableQuery<DynamicTableEntity>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, "Bielsko-Biała")).Select(new string[] { "FirstName", "LastName" });
            EntityResolver<PersonMin> resolver = (pk, rk, ts, props, etag) => new PersonMin { City = pk, FirstName = props["FirstName"].StringValue, LastName = props["LastName"].StringValue };
            return table.ExecuteQuery(query, resolver).ToList();
        }

        static void GetInPages()
        {
            TableQuery<Person> query = new TableQuery<Person>();

            TableContinuationToken token = null;
            do
            {
                // Each call returns one segment; the loop stops when the service sends no
                // continuation token, and the rows are not kept.
                TableQuerySegment<Person> resultSegment = table.ExecuteQuerySegmented(query, token);
                token = resultSegment.ContinuationToken;
            } while (token != null);

        }
    }
}
