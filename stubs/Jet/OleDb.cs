// Jet engine stand-in (System.Data.OleDb part), on SQLite through Mono.Data.Sqlite. Compiled into
// the library only off Windows, where it takes the place of System.Data's OleDb types (Mono's throw
// NotImplementedException). It keeps Jet's behaviour where the library relies on it: the Data Source
// of a Jet connection string names the file, which Open requires to exist; "delete * from" deletes;
// @names are placeholders bound by position in textual order, surplus parameters are ignored and a
// null or Int64 value (Jet has no 64-bit integer) is refused; True/False are literals; [bracketed]
// names, case-insensitive text (from the tables' COLLATE NOCASE) and ExecuteScalar's first column of
// the first row come from SQLite itself; values and DataTable columns take their types from the
// declared column types (INT as Int32, BOOLEAN as bool, text as string). Each command runs on its own short SQLite connection.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class JetEngine
    {
        private static readonly Regex mDeleteAll = new Regex(@"^\s*delete\s+\*\s+from\b", RegexOptions.IgnoreCase);
        private static readonly Regex mToken = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|@\w+|\b(?:true|false)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// The Data Source of a Jet connection string, with Windows separators made native.
        /// </summary>
        public static string dataSource(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(eq + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
                }
            }
            throw new ArgumentException("No Data Source in the connection string");
        }

        public static string openPath(string connectionString)
        {
            string path = dataSource(connectionString);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            }
            return path;
        }

        public static SqliteConnection connect(string path)
        {
            if (path == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            SqliteConnection conn = new SqliteConnection("Data Source=" + path);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Jet SQL to SQLite: "delete * from" loses its "*", each @name outside quotes and brackets
        /// becomes a positional "?", and True/False become 1/0.
        /// </summary>
        public static string translate(string sql, out int placeholders)
        {
            int count = 0;
            string result = mToken.Replace(mDeleteAll.Replace(sql, "delete from"), match =>
            {
                string token = match.Value;
                if (token[0] == '@')
                {
                    count++;
                    return "?";
                }
                if (token[0] == '\'' || token[0] == '[')
                {
                    return token;
                }
                return token.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
            });
            placeholders = count;
            return result;
        }
    }

    internal static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    internal class OleDbConnection : IDisposable
    {
        private readonly string mConnectionString;
        internal string mPath;

        public OleDbConnection(string connectionString)
        {
            mConnectionString = connectionString;
        }

        public void Open()
        {
            if (mPath != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            mPath = JetEngine.openPath(mConnectionString);
        }

        public void Close()
        {
            mPath = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Tables only: rows of TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE ("TABLE",
        /// "VIEW", or "SYSTEM TABLE" for SQLite's own), filtered by the non-null restrictions.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables)
            {
                throw new ArgumentException("Only OleDbSchemaGuid.Tables is supported");
            }
            DataTable result = new DataTable("Tables");
            foreach (string column in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
            {
                result.Columns.Add(column);
            }
            string sql = "select null, null, name, case when name like 'sqlite%' then 'SYSTEM TABLE' else upper(type) end"
                + " from sqlite_master where type in ('table', 'view')";
            using (SqliteConnection conn = JetEngine.connect(mPath))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[4];
                    reader.GetValues(row);
                    bool match = true;
                    for (int i = 0; restrictions != null && i < restrictions.Length && i < row.Length; i++)
                    {
                        match &= restrictions[i] == null || restrictions[i].Equals(row[i]);
                    }
                    if (match)
                    {
                        result.Rows.Add(row);
                    }
                }
            }
            return result;
        }
    }

    internal class OleDbParameterCollection
    {
        internal readonly List<object> mValues = new List<object>();

        /// <summary>
        /// The name is not kept: Jet binds by position.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            mValues.Add(value);
        }
    }

    internal class OleDbCommand
    {
        private readonly string mSql;
        internal readonly OleDbConnection mConnection;

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand(string sql, OleDbConnection connection)
        {
            mSql = sql;
            mConnection = connection;
        }

        /// <summary>
        /// Rows changed, or -1 for a statement that returns rows.
        /// </summary>
        public int ExecuteNonQuery()
        {
            return execute(reader => reader.FieldCount > 0 ? -1 : reader.RecordsAffected);
        }

        public object ExecuteScalar()
        {
            return execute(reader => reader.Read() ? reader.GetValue(0) : null);
        }

        internal T execute<T>(Func<SqliteDataReader, T> read)
        {
            int placeholders;
            string sql = JetEngine.translate(mSql, out placeholders);
            using (SqliteConnection conn = JetEngine.connect(mConnection.mPath))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                for (int i = 0; i < placeholders; i++)
                {
                    if (i >= Parameters.mValues.Count || Parameters.mValues[i] == null)
                    {
                        throw new InvalidOperationException("No value given for one or more required parameters.");
                    }
                    if (Parameters.mValues[i] is long)
                    {
                        throw new InvalidOperationException("Jet 4.0 has no type for an Int64 parameter.");
                    }
                    cmd.Parameters.Add(new SqliteParameter { Value = Parameters.mValues[i] });
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    return read(reader);
                }
            }
        }
    }

    internal class OleDbDataAdapter
    {
        private readonly OleDbCommand mCommand;

        public OleDbDataAdapter(string sql, OleDbConnection connection)
        {
            mCommand = new OleDbCommand(sql, connection);
        }

        /// <summary>
        /// Like DbDataAdapter, opens a closed connection for the fill only and returns the rows
        /// added to the named table.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            OleDbConnection conn = mCommand.mConnection;
            bool wasClosed = conn.mPath == null;
            if (wasClosed)
            {
                conn.Open();
            }
            try
            {
                return mCommand.execute(reader =>
                {
                    DataTable table = dataSet.Tables[srcTable] ?? dataSet.Tables.Add(srcTable);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!table.Columns.Contains(reader.GetName(i)))
                        {
                            table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        }
                    }
                    int rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        DataRow row = table.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        table.Rows.Add(row);
                    }
                    return rows;
                });
            }
            finally
            {
                if (wasClosed)
                {
                    conn.Close();
                }
            }
        }
    }
}
