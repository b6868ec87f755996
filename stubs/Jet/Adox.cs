// Jet engine stand-in (ADOX and ADODB part), on SQLite through Mono.Data.Sqlite. Compiled into the
// library only off Windows, where it takes the place of the COM ADOX/ADODB interop. Catalog.Create
// makes an empty database file at the connection string's Data Source; Tables.Append creates the
// table there with Jet's column types (Text as VARCHAR(n), n = 255 when no size is given, Memo as
// TEXT, both compared without regard to case; Long Integer as INT; Yes/No as BOOLEAN) and its
// primary key. Only the members the library calls are here; the database password is not applied.
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using Mono.Data.Sqlite;

namespace ADODB
{
    internal class Connection
    {
        internal string mPath;

        public void Open(string connectionString, string userID, string password, int options)
        {
            mPath = JetEngine.openPath(connectionString);
        }

        public void Close()
        {
            mPath = null;
        }
    }
}

namespace ADOX
{
    internal enum DataTypeEnum
    {
        adInteger = 3,
        adBoolean = 11,
        adVarWChar = 202,
        adLongVarWChar = 203
    }

    internal enum KeyTypeEnum
    {
        adKeyPrimary = 1
    }

    internal class Column
    {
        public string Name { get; set; }
        public DataTypeEnum Type { get; set; }
        public int DefinedSize { get; set; }

        internal string sqlDefinition()
        {
            string name = "[" + Name + "]";
            switch (Type)
            {
                case DataTypeEnum.adInteger:
                    return name + " INT";
                case DataTypeEnum.adBoolean:
                    return name + " BOOLEAN";
                case DataTypeEnum.adLongVarWChar:
                    return name + " TEXT COLLATE NOCASE";
                default:
                    int size = DefinedSize > 0 ? DefinedSize : 255;
                    return name + " VARCHAR(" + size + ") COLLATE NOCASE CHECK(length(" + name + ") <= " + size + ")";
            }
        }
    }

    internal class Columns
    {
        internal readonly List<Column> mList = new List<Column>();

        public void Append(object item, DataTypeEnum type, int definedSize)
        {
            string name = item is Column ? ((Column)item).Name : (string)item;
            mList.Add(new Column { Name = name, Type = type, DefinedSize = definedSize });
        }
    }

    internal class Keys
    {
        internal readonly List<string> mList = new List<string>();

        public void Append(object key, KeyTypeEnum type, object column, string relatedTable, string relatedColumn)
        {
            string name = column is Column ? ((Column)column).Name : (string)column;
            mList.Add("constraint [" + key + "] primary key ([" + name + "])");
        }
    }

    internal class Table
    {
        public string Name { get; set; }
        public Columns Columns { get; } = new Columns();
        public Keys Keys { get; } = new Keys();
    }

    internal class Tables
    {
        private readonly Catalog mCatalog;

        internal Tables(Catalog catalog)
        {
            mCatalog = catalog;
        }

        public void Append(object item)
        {
            Table table = (Table)item;
            List<string> parts = table.Columns.mList.ConvertAll(column => column.sqlDefinition());
            parts.AddRange(table.Keys.mList);
            ADODB.Connection conn = (ADODB.Connection)mCatalog.ActiveConnection;
            using (SqliteConnection sqlite = JetEngine.connect(conn == null ? null : conn.mPath))
            using (SqliteCommand cmd = new SqliteCommand("create table [" + table.Name + "] (" + string.Join(", ", parts) + ")", sqlite))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }

    internal class Catalog
    {
        public object ActiveConnection { get; set; }
        public Tables Tables { get; }

        public Catalog()
        {
            Tables = new Tables(this);
        }

        public void Create(string connectionString)
        {
            string path = JetEngine.dataSource(connectionString);
            if (File.Exists(path))
            {
                throw new IOException("Database already exists: " + path);
            }
            SqliteConnection.CreateFile(path);
        }
    }
}
