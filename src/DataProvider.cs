using System;
using System.Data;
using System.Data.SqlClient;

namespace MES.InterfaceOpen
{
    /// <summary>
    /// The SQL Server settings: server (with its port after a comma), user and password.
    /// </summary>
    public interface IWriteSQLConfigValue
    {
        string Server { get; }
        string UserID { get; }
        string Password { get; }
    }

    /// <summary>
    /// The SQL Server settings kept in the SQLServer section of the INI file.
    /// </summary>
    public class IniFileWriter : IWriteSQLConfigValue
    {
        private const string SECTION = "SQLServer";
        private IniFileRW _Ini;

        public IniFileWriter(string iniPath)
        {
            _Ini = new IniFileRW(iniPath);
        }

        public string Server { get { return _Ini.IniReadValue(SECTION, "Server"); } }
        public string UserID { get { return _Ini.IniReadValue(SECTION, "UserID"); } }
        public string Password { get { return _Ini.IniReadValue(SECTION, "Password"); } }
    }

    /// <summary>
    /// Holds the SQL Server settings and makes the connection string for a database.
    /// </summary>
    public class SqlConfiguration
    {
        private static IWriteSQLConfigValue _Config = null;

        public static void SetSQLConfig(IWriteSQLConfigValue config)
        {
            _Config = config;
        }

        public static string GetConnectionString(string dbName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = _Config.Server;
            builder.InitialCatalog = dbName;
            builder.UserID = _Config.UserID;
            builder.Password = _Config.Password;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens a connection to the system database; false when it can't.
        /// </summary>
        public static bool TestConnection()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(GetConnectionString(Globals.DEF_SYSTEM_DB)))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Runs commands through SqlClient on a connection to the named database.
    /// </summary>
    public class DataProvider
    {
        private static DataProvider _Instance = new DataProvider();

        public static DataProvider Instance
        {
            get { return _Instance; }
        }

        public DataTable GetTable(string dbName, string sql, string tableName)
        {
            return GetTable(dbName, new SqlCommand(sql), tableName);
        }

        /// <summary>
        /// Output parameters and the return value are on the command when this returns.
        /// </summary>
        public DataTable GetTable(string dbName, SqlCommand cmd, string tableName)
        {
            using (SqlConnection conn = new SqlConnection(SqlConfiguration.GetConnectionString(dbName)))
            {
                cmd.Connection = conn;
                DataTable dt = new DataTable(tableName);
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Returns the number of rows affected.
        /// </summary>
        public int ExecuteNoQuery(string dbName, SqlCommand cmd)
        {
            using (SqlConnection conn = new SqlConnection(SqlConfiguration.GetConnectionString(dbName)))
            {
                conn.Open();
                cmd.Connection = conn;
                return cmd.ExecuteNonQuery();
            }
        }
    }

    public class SqlBuilder
    {
        public static SqlCommandBase BuildSqlCommandBase(string sql)
        {
            return new SqlCommandBase(new SqlCommand(sql));
        }

        public static SqlProcedure BuildSqlProcedure(string name)
        {
            SqlCommand cmd = new SqlCommand(name);
            cmd.CommandType = CommandType.StoredProcedure;
            return new SqlProcedure(cmd);
        }
    }
}
