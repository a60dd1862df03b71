namespace LANBENEX.Framework.Core
{
    /// <summary>
    /// Cấu hình kết nối DB, do chương trình gọi thiết lập
    /// </summary>
    public static class DbConfig
    {
        public enum DbType
        {
            MYSQL,
            MySql = MYSQL,
            MSSQL
        }

        public static DbType ServerType { get; set; }
        public static string ServerName { get; set; }
        public static string DbName { get; set; }
        public static string Username { get; set; }
        public static string PassWord { get; set; }
        public static int DBPort { get; set; }
    }
}
