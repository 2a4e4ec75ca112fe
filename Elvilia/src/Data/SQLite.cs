using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using NLog;
using NPoco;
using Elvilia.Data.Settings;

namespace Elvilia.Data
{
    /// <summary>
    /// The local database: a key/value store for settings records, plus NPoco access for tables
    /// such as the retry queue. The file lives in the application folder beside the salt.
    /// </summary>
    public class SQLite
    {
        public const string DatabaseFileName = "Elvilia.sqlite";
        private const string KeyValueTable = "KeyValueStore";

        private static SQLite _instance;
        private static readonly object InstanceLock = new object();

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private readonly string _connectionString;

        public static SQLite Instance
        {
            get
            {
                lock (InstanceLock)
                    return _instance ?? (_instance = new SQLite());
            }
        }

        public string DatabasePath { get; private set; }

        protected SQLite()
        {
            // The local directory is the program's own folder, for development against a database
            // other than the installed one.
            var folder = SettingsManager.UseLocalDbDirectory
                ? AppDomain.CurrentDomain.BaseDirectory
                : SettingsManager.FolderPath;
            Directory.CreateDirectory(folder);

            DatabasePath = Path.Combine(folder, DatabaseFileName);
            _connectionString = new SQLiteConnectionStringBuilder { DataSource = DatabasePath }.ConnectionString;

            using (var db = GetDatabase())
            {
                if (db != null)
                    db.Execute("CREATE TABLE IF NOT EXISTS " + KeyValueTable +
                               " (Id INTEGER PRIMARY KEY AUTOINCREMENT, Date DATETIME, Key TEXT UNIQUE NOT NULL, Value BLOB)");
            }
        }

        /// <summary>
        /// An open database, to be disposed by the caller; null when the file cannot be used.
        /// </summary>
        public Database GetDatabase()
        {
            try
            {
                return new Database(_connectionString, DatabaseType.SQLite, SQLiteFactory.Instance);
            }
            catch (Exception e)
            {
                Logger.Error("Could not open local database " + DatabasePath, e);
                return null;
            }
        }

        public Task Set(string key, string value)
        {
            return Set(key, value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Stores the value under the key, replacing what was there. Completes before returning, so
        /// callers that block on the task cannot deadlock on a UI thread.
        /// </summary>
        public Task Set(string key, byte[] value)
        {
            try
            {
                Run("INSERT OR REPLACE INTO " + KeyValueTable + " (Date, Key, Value) VALUES (@date, @key, @value)",
                    command =>
                    {
                        command.Parameters.AddWithValue("@date", DateTime.UtcNow);
                        command.Parameters.AddWithValue("@key", key);
                        command.Parameters.AddWithValue("@value", value);
                        return command.ExecuteNonQuery();
                    });
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                var failed = new TaskCompletionSource<bool>();
                failed.SetException(e);
                return failed.Task;
            }
        }

        /// <summary>
        /// The stored bytes (text values as UTF-8), or null when the key is missing.
        /// </summary>
        public Task<byte[]> Get(string key)
        {
            try
            {
                var value = Run("SELECT Value FROM " + KeyValueTable + " WHERE Key = @key",
                    command =>
                    {
                        command.Parameters.AddWithValue("@key", key);
                        return command.ExecuteScalar();
                    });
                var text = value as string;
                return Task.FromResult(text != null ? Encoding.UTF8.GetBytes(text) : value as byte[]);
            }
            catch (Exception e)
            {
                var failed = new TaskCompletionSource<byte[]>();
                failed.SetException(e);
                return failed.Task;
            }
        }

        private T Run<T>(string sql, Func<SQLiteCommand, T> execute)
        {
            using (var connection = new SQLiteConnection(_connectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                return execute(command);
            }
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS for an NPoco poco: its [TableName], its [PrimaryKey] (an
        /// INTEGER AUTOINCREMENT key when so marked) and its [Column] properties.
        /// </summary>
        public static string GetCreateTableSql(Type type)
        {
            var tableName = type.GetCustomAttribute<TableNameAttribute>().Value;
            var primaryKey = type.GetCustomAttribute<PrimaryKeyAttribute>();

            var columns = type.GetProperties()
                .Where(p => p.GetCustomAttribute<ColumnAttribute>() != null)
                .Select(p =>
                {
                    var column = p.GetCustomAttribute<ColumnAttribute>().Name ?? p.Name;
                    if (primaryKey != null && column == primaryKey.Value)
                        return column + " INTEGER PRIMARY KEY" + (primaryKey.AutoIncrement ? " AUTOINCREMENT" : "");
                    return column + " " + SqlType(p.PropertyType);
                });

            return string.Format("CREATE TABLE IF NOT EXISTS {0} ({1})", tableName, string.Join(", ", columns));
        }

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(int) || type == typeof(long) || type == typeof(bool) || type.IsEnum) return "INTEGER";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) return "REAL";
            if (type == typeof(byte[])) return "BLOB";
            if (type == typeof(DateTime)) return "DATETIME";
            return "TEXT";
        }
    }
}
