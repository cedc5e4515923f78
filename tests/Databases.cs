using System.Data.SqlClient;

/// <summary>Fresh database files made from sql/schema.sql; the public one is set as PublicConnectionString.</summary>
public static class Databases
{
    public static readonly string Public = Make();

    static Databases() => Environment.SetEnvironmentVariable("PublicConnectionString", Public);

    public static string Make()
    {
        string con = $"Data Source={Path.Combine(Path.GetTempPath(), $"newsstore-{Guid.NewGuid():N}.db")}";
        Run(con, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        return con;
    }

    public static void Run(string con, string sql)
    {
        using var connection = new SqlConnection(con);
        connection.Open();
        new SqlCommand(sql, connection).ExecuteNonQuery();
    }
}
