/*
 * Reads customer sales rows from a SQL Server database, turns each into a Model entity keyed by
 * the customer's email address, and writes them to an Azure table in batches. Main gets the table,
 * creating it if absent, fills a list through GetFromDb, then passes the list, one shared
 * TableBatchOperation and the table to UploadToTableStorage. The batch object is reused for every
 * chunk, so it is cleared after each execute.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using SharedStorage;

namespace TableExample
{
    class Program
    {
        static void Main(string[] args)
        {
            CloudTableClient tableClient = StorageConst.GetTableClient;
            CloudTable table = tableClient.GetTableReference(StorageConst.TableName);
            table.CreateIfNotExists();
            TableBatchOperation batchOperation=new TableBatchOperation();
            List<Model> batchInsert = new List<Model>();
            GetFromDb(ref batchInsert);
            UploadToTableStorage(batchInsert,batchOperation,table);
           // Waits for a key so the console output stays visible.
           Console.ReadKey();
        }

        private static void UploadToTableStorage(List<Model> batchInsert, TableBatchOperation batchOperation,CloudTable table)
        {

            
                // Rows are grouped by PartitionKey because an Azure table batch may only hold one
                // partition, and each group is sent in chunks of 100, the batch operation limit;
                // 250 rows for one email go as 100, 100 and 50.
                var allPartition = batchInsert.GroupBy(model => model.PartitionKey);
            foreach (var partition in allPartition)
            for (var start = 0; start < partition.Count(); start += 100)
            {
                foreach (var items in partition.Skip(start).Take(100))
                {
                    TableOperation insert = TableOperation.Insert(items);
                    batchOperation.Add(insert);
                }
                table.ExecuteBatch(batchOperation);
                // Without this the reused batch would resend the earlier inserts with the next
                // chunk.
                batchOperation.Clear();
                Console.WriteLine("Inserted");
            }
        }

        private static void GetFromDb(ref List<Model> batchInsert)
        {
            using (
                SqlConnection sqlConnection = new SqlConnection("Server=sqlhost.example;Database=AdventureWorksDW2008R2_TP;Integrated Security = SSPI")
                )
            {
                sqlConnection.Open();
                SqlCommand cmd =
                    new SqlCommand(
                        "SELECT  EmailAddress,FirstName,LastName,BirthDate,OrderQuantity,UnitPrice,SalesAmount FROM DimCustomer JOIN FactInternetSales ON DimCustomer.CustomerKey = FactInternetSales.CustomerKey",
                        sqlConnection);
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    Model addModel = new Model();
                    // The email is the partition key; the direct cast needs a non-null string
                    // value.
                    addModel.PartitionKey = (string)reader[0];
                    addModel.FirstName = reader[1].ToString();
                    addModel.LastName = reader[2].ToString();
                    addModel.BirthDate = reader[3].ToString();
                    addModel.OrderQuantity = int.Parse(reader[4].ToString());
                    // Columns are read by their SELECT position (4 quantity, 5 unit price, 6 sales
                    // amount) and parsed from text in the current culture.
                    addModel.SalesAmmount = double.Parse(reader[6].ToString());
                    addModel.UnitPrice = double.Parse(reader[5].ToString());
                    batchInsert.Add(addModel);

                }
            }
        }
    }
}
