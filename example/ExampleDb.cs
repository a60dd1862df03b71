using LANBENEX.Framework.Core;
using LANBENEX.Framework.Data.DataContext;

namespace Example
{
    /// <summary>
    /// The calling program's settings and the example's two tables
    /// </summary>
    public static class ExampleDb
    {
        /// <summary>
        /// Points DbConfig at the MariaDB that .ci/mariadb starts, and makes the tables when missing
        /// </summary>
        public static void Setup()
        {
            DbConfig.ServerType = DbConfig.DbType.MySql;
            DbConfig.ServerName = "127.0.0.1";
            DbConfig.DBPort = 3306;
            DbConfig.DbName = "lanbenex";
            DbConfig.Username = "lanbenex";
            DbConfig.PassWord = "lanbenex";
            Execute("CREATE TABLE IF NOT EXISTS items (Id INT AUTO_INCREMENT PRIMARY KEY, Code VARCHAR(20) NOT NULL UNIQUE, Name VARCHAR(100), Qty INT NULL)");
            Execute("CREATE TABLE IF NOT EXISTS order_lines (Id INT AUTO_INCREMENT PRIMARY KEY, ItemCode VARCHAR(20) NOT NULL, Qty INT NOT NULL)");
        }

        /// <summary>
        /// Runs one statement with its parameters given as name, value, name, value...
        /// </summary>
        public static SqlQueryBuilder Execute(string sql, params object[] nameValuePairs)
        {
            var query = new SqlQueryBuilder();
            query.AddQuery(sql);
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                query.Parameters.Add((string)nameValuePairs[i], nameValuePairs[i + 1]);
            }
            DataAccessHelper.ExecuteNoneQuery(query);
            return query;
        }
    }
}
