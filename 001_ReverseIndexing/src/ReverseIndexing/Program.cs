/*
 * Loads person records from a JSON file, groups them by the first character of each key, and
 * writes each record as a field of a Redis hash named after that character. The writes start
 * asynchronously and collect in a shared task list, which WaitForTasks blocks on before the
 * letters are added to a Redis set. A SQL loader can build the same list while skipping duplicate
 * keys.
 */
using Newtonsoft.Json;
using SharedStorage;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ReverseIndexing
{
    class Program
    {
        /// <summary>
        /// GetFromFile replaces this list wholesale, while AddToList only appends to it.
        /// </summary>
        private static List<PersonRedis> listOfModels = new List<PersonRedis>();
        /// <summary>
        /// UploadToRedis must finish adding tasks before WaitForTasks runs, because WaitForTasks
        /// reads this list.
        /// </summary>
        private static List<Task> listOfTasks = new List<Task>();
        private static int counter = 0;

        static void Main(string[] args)
        {
            ConnectionMultiplexer multiplexer = ConnectionMultiplexer.Connect(StorageConst.RedisConnectionStringLocalhost);
            IDatabase database = multiplexer.GetDatabase();
            
            GetFromFile();

            // The grouping is lazy and runs when UploadToRedis enumerates it. A key "Anna Nowak"
            // lands in group 'A', and an empty key throws an index exception.
            var list =
                from property in listOfModels
                group property by property.Key[0];

            UploadToRedis(list, database);
            WaitForTasks();

            // Adds one-letter strings from 'A' while i is below 'Z'. A Redis set ignores repeats,
            // so reruns add nothing.
            for (var i = 'A'; i < 'Z'; i++)
                database.SetAdd(StorageConst.RedisSet, i.ToString());

            var firstHash = database.SetMembers(StorageConst.RedisSet).OrderBy(prop => prop.ToString()[0]).First();

            Console.ReadKey();
        }

        private static void WaitForTasks()
        {
            // Polls and prints on every pass until all uploads finish. GetResult then rethrows any
            // failed task.
            while(!Task.WhenAll(listOfTasks).IsCompleted)
            {
                Console.WriteLine("Czekam na koniec zadań");
            }
            Task.WhenAll(listOfTasks).GetAwaiter().GetResult();
        }

        private static void UploadToRedis(IEnumerable<IGrouping<char, PersonRedis>> list, IDatabase database)
        {
            foreach (var items in list)
            {
                // The continuation rethrows a failed write before printing the value.
                foreach (var values in items)                
                    listOfTasks.Add(database.HashSetAsync(items.Key.ToString(), values.Key, values.Value).ContinueWith(result => { result.GetAwaiter().GetResult(); Console.WriteLine(values.Value); }));
            }
        }

        private static void GetFromFile()
        {
            using (StreamReader reader = new StreamReader("Database.json"))
            {
                listOfModels = JsonConvert.DeserializeObject<List<PersonRedis>>(reader.ReadToEnd());
            }
        }

        private static void GetFromDb()
        {          
            using(SqlConnection connection = new SqlConnection("Server=sql-server.example;Database=AdventureWorksDW2008R2_TP;Integrated Security = SSPI"))
            {
                connection.Open();

                // Column 1, the full name, becomes the key, and column 0, the email, becomes the
                // value.
                SqlCommand command = new SqlCommand("SELECT EmailAddress,CONCAT(FirstName,' ',LastName) as [KEY] FROM DimCustomer JOIN FactInternetSales ON DimCustomer.CustomerKey = FactInternetSales.CustomerKey ORDER BY [Key]", connection);

                SqlDataReader reader = command.ExecuteReader();
                
                while(reader.Read())
                {
                    PersonRedis person = new PersonRedis()
                    {
                        Key = reader[1].ToString(),
                        Value = (string)reader[0]
                    };

                    AddToList(person);
                }                
            }          
        }

        private static void AddToList(PersonRedis nosqlModel)
        {
            // A linear search keeps the first record for each key, so later rows with the same
            // name are dropped.
            if(listOfModels.Find(property => property.Key == nosqlModel.Key) == null)
            {
                listOfModels.Add(nosqlModel);
            }          
        }
    }
}
