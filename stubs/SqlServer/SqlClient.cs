// Stand-in for SQL Server, which can't be had here: the members of System.Data.SqlClient that TableExample calls.
// Each query runs for real on SQLite, in the file "<Database>.db" in the working directory.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public SqlConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Only Database is read; server, credentials and other keywords are ignored, unlike
            // SqlClient.
            Connection = new SqliteConnection("Data Source=" + builder["Database"] + ".db");
        }

        public void Open() => Connection.Open();

        public void Dispose() => Connection.Dispose();
    }

    public class SqlCommand
    {
        private readonly SqliteCommand command;

        public SqlCommand(string commandText, SqlConnection connection)
        {
            command = new SqliteCommand(commandText, connection.Connection);
        }

        public SqlDataReader ExecuteReader() => new SqlDataReader(command.ExecuteReader());
    }

    public class SqlDataReader
    {
        private readonly SqliteDataReader reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read() => reader.Read();

        public object this[int i] => reader[i];
    }
}
