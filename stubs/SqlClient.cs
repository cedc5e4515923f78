// Stand-in for System.Data.SqlClient, as no SQL Server can be had here: only the members that the project
// calls, handing the work to Microsoft.Data.Sqlite ("Data Source=shop.db" names a database file).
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
