/*
 * End-to-end tests that run the sample programs under Mono, each in a fresh temp directory seeded
 * with input, then check what the programs printed or wrote to Redis and table storage. Each test
 * tags its data with a GUID so leftovers from earlier runs never match its assertions. RunMain
 * turns a nonzero exit into an assertion failure whose message carries the program's error output,
 * and the failure tests inspect that message. Tests run one at a time because they share the same
 * Redis keys, set and table.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.WindowsAzure.Storage.Table;
using SharedStorage;
using StackExchange.Redis;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own id.
    /// </summary>
    private readonly string id = Guid.NewGuid().ToString("N");

    // Runs a program under Mono in a new working directory that prepare fills, and returns what it printed; throws if it fails.
    private static string RunMain(string program, Action<string> prepare)
    {
        var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        prepare(directory);
        var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program + ".exe"))
        {
            WorkingDirectory = directory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (var process = Process.Start(start))
        {
            // Closing input makes any console read in the program hit end of stream instead of
            // waiting forever.
            process.StandardInput.Close();
            // Output is drained before WaitForExit so a full pipe buffer cannot stall the child
            // while the test waits on it.
            var printed = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The standard error text goes into the assertion message, which is what the failure
            // tests search for WRONGTYPE or StorageException.
            Assert.True(process.ExitCode == 0, program + " failed: " + process.StandardError.ReadToEnd());
            return printed;
        }
    }

    [Fact]
    public void StorageClientsReachTheLocalAccount()
    {
        // Creating first makes the Exists checks independent of whether an earlier run already
        // made these resources.
        StorageConst.GetBlobClient.GetContainerReference(StorageConst.ContainerName).CreateIfNotExists();
        StorageConst.GetQueueClient.GetQueueReference(StorageConst.QueueName).CreateIfNotExists();
        StorageConst.GetTableClient.GetTableReference(StorageConst.TableName).CreateIfNotExists();
        Assert.True(StorageConst.GetBlobClient.GetContainerReference(StorageConst.ContainerName).Exists());
        Assert.True(StorageConst.GetQueueClient.GetQueueReference(StorageConst.QueueName).Exists());
        Assert.True(StorageConst.GetTableClient.GetTableReference(StorageConst.TableName).Exists());
    }

    [Fact]
    public void ReverseIndexingWritesEachPersonIntoTheHashOfTheFirstLetter()
    {
        // Ala and Adam both start with A and Bogdan with B, so two people land in one hash and one
        // in another.
        RunMain("ReverseIndexing", directory => File.WriteAllText(Path.Combine(directory, "Database.json"),
            "[{\"Key\":\"Ala " + id + "\",\"Value\":\"ala@" + id + "\"},{\"Key\":\"Adam " + id + "\",\"Value\":\"adam@" + id + "\"}," +
            "{\"Key\":\"Bogdan " + id + "\",\"Value\":\"bogdan@" + id + "\"}]"));

        var database = ConnectionMultiplexer.Connect(StorageConst.RedisConnectionStringLocalhost).GetDatabase();
        Assert.Equal("ala@" + id, database.HashGet("A", "Ala " + id));
        Assert.Equal("adam@" + id, database.HashGet("A", "Adam " + id));
        Assert.Equal("bogdan@" + id, database.HashGet("B", "Bogdan " + id));
        Assert.False(database.HashExists("B", "Ala " + id));
        var letters = database.SetMembers(StorageConst.RedisSet).Select(letter => (string)letter).ToList();
        // Range('A', 25) yields codes 65 to 89, so the letters A through Y must all be in the set.
        Assert.All(Enumerable.Range('A', 25), letter => Assert.Contains(((char)letter).ToString(), letters));
    }

    [Fact]
    public void ReverseIndexingFailsWhenAHashCannotBeWritten()
    {
        var database = ConnectionMultiplexer.Connect(StorageConst.RedisConnectionStringLocalhost).GetDatabase();
        // Storing a plain string under the hash name for Ł makes the program's hash write fail
        // with a WRONGTYPE error.
        database.StringSet("Ł", "not a hash");
        try
        {
            var failure = Assert.ThrowsAny<Exception>(() => RunMain("ReverseIndexing", directory => File.WriteAllText(Path.Combine(directory, "Database.json"),
                "[{\"Key\":\"Łucja " + id + "\",\"Value\":\"lucja@" + id + "\"}]")));
            Assert.Contains("WRONGTYPE", failure.Message);
        }
        finally
        {
            // The key is removed even on failure so later runs can write the Ł hash.
            database.KeyDelete("Ł");
        }
    }

    [Fact]
    public void TableExampleInsertsOneEntityPerSalePartitionedByEmail()
    {
        // Jon has two sales (quantities 1 and 3), Eugene has 1 plus 100 from the recursive insert,
        // giving 101, and Ruben has none.
        var sales =
            "CREATE TABLE DimCustomer (CustomerKey INTEGER, FirstName TEXT, LastName TEXT, BirthDate TEXT, EmailAddress TEXT);" +
            "CREATE TABLE FactInternetSales (CustomerKey INTEGER, OrderQuantity INTEGER, UnitPrice REAL, SalesAmount REAL);" +
            $"INSERT INTO DimCustomer VALUES (1, 'Jon', 'Yang', '1966-04-08', 'jon@{id}'), (2, 'Eugene', 'Huang', '1965-05-14', 'eugene@{id}'), (3, 'Ruben', 'Torres', '1965-08-12', 'ruben@{id}');" +
            "INSERT INTO FactInternetSales VALUES (1, 1, 3399.5, 3399.5), (1, 3, 10.25, 30.75), (2, 2, 34.5, 69);" +
            "WITH RECURSIVE sale(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM sale WHERE n < 100) INSERT INTO FactInternetSales SELECT 2, n, 1, n FROM sale;";
        RunMain("TableExample", directory =>
        {
            // SqlConnection opens "<Database>.db" from the working directory, so this file name
            // must match the program's Database setting.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(directory, "AdventureWorksDW2008R2_TP.db")))
            {
                connection.Open();
                new SqliteCommand(sales, connection).ExecuteNonQuery();
            }
        });

        var table = StorageConst.GetTableClient.GetTableReference(StorageConst.TableName);
        Func<string, DynamicTableEntity[]> partition = email => table.ExecuteQuery(new TableQuery<DynamicTableEntity>()
            .Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, email))).ToArray();
        // RowKeys are random GUIDs, so entities come back in no fixed order and are sorted by
        // quantity before being compared.
        var jon = partition("jon@" + id).OrderBy(sale => sale.Properties["OrderQuantity"].Int32Value).ToArray();
        Assert.Equal(2, jon.Length);
        Assert.Equal(new[] { 1, 3 }, jon.Select(sale => sale.Properties["OrderQuantity"].Int32Value.Value));
        Assert.Equal(new[] { 3399.5, 10.25 }, jon.Select(sale => sale.Properties["UnitPrice"].DoubleValue.Value));
        Assert.Equal(new[] { 3399.5, 30.75 }, jon.Select(sale => sale.Properties["SalesAmmount"].DoubleValue.Value));
        Assert.All(jon, sale => Assert.Equal("Jon Yang", sale.Properties["FirstName"].StringValue + " " + sale.Properties["LastName"].StringValue));
        // After sorting, index 0 is the quantity-1 sale.
        Assert.Equal("1966-04-08", jon[0].Properties["BirthDate"].StringValue);
        Assert.Equal(101, partition("eugene@" + id).Length);
        // A customer with no sales produces no entities.
        Assert.Empty(partition("ruben@" + id));
    }

    [Fact]
    public void TableStorageExamplePrintsThePeopleOfWarsawAndBielskoBiala()
    {
        // Each row is first, middle and last name, city, zip, phone, card and national ID. The 100
        // extra Warsaw rows take the file past 100 rows, the most one table batch may hold, so
        // Jan99 being printed shows rows beyond that count get through.
        var printed = RunMain("TableStorageEample", directory => File.WriteAllText(Path.Combine(directory, "names.csv"),
            $"Jan,Maria,Kowalski{id},Warszawa,00-001,221111111,4111111111111111,80010112345\n" +
            $"Ewa,,Nowak{id},Warszawa,00-950,222222222,4222222222222,85020223456\n" +
            $"Piotr,Jan,Zielinski{id},Bielsko-Biała,43-300,333333333,5500000000000004,90030334567\n" +
            $"Zofia,Anna,Wojcik{id},Kraków,30-001,124444444,340000000000009,75040445678\n" +
            string.Concat(Enumerable.Range(0, 100).Select(n => $"Jan{n},,Kowalski{id},Warszawa,00-001,221111111,4111111111111111,80010112345\n"))));

        Assert.Contains($"Jan Kowalski{id}", printed);
        Assert.Contains($"Ewa Nowak{id}", printed);
        Assert.Contains($"Piotr Zielinski{id}", printed);
        // Kraków is neither Warsaw nor Bielsko-Biała, so Wojcik must be left out.
        Assert.DoesNotContain($"Wojcik{id}", printed);
        Assert.Contains($"Jan99 Kowalski{id}", printed);
    }

    [Fact]
    public void TableStorageExampleFailsWhenABatchIsRefused()
    {
        // Table storage rejects a slash in key values, so this row is expected to make a batch
        // fail and the program exit with a StorageException.
        var failure = Assert.ThrowsAny<Exception>(() => RunMain("TableStorageEample", directory => File.WriteAllText(Path.Combine(directory, "names.csv"),
            $"Jan,,Kowalski{id},Warszawa/Wola,01-001,221111111,4111111111111111,80010112345\n")));
        Assert.Contains("StorageException", failure.Message);
    }
}
