/*
 * Stand-in for System.Data.SqlClient: no SQL Server can be had on this machine, so these classes
 * hand the work to Microsoft.Data.Sqlite. A connection string names an SQLite database file
 * ("Data Source=shop.db"). Only the members that the project calls are here.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString) : base(connectionString) { }
    }

    public class SqlCommand : SqliteCommand
    {
        public SqlCommand(string commandText, SqlConnection connection) : base(commandText, connection) { }
    }

    public class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
