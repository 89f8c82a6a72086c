// Stand-in for System.Data.OleDb, which Mono does not implement: the connection, command,
// parameter and data adapter hand the work on to SQLite through Mono.Data.Sqlite. Only the
// connection string's Data Source is passed on (a missing database file is an error, as for
// OLE DB), and "?" markers take the parameters in the order they were added.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection sqliteConnection;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public void Open()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            object dataSource;
            if (!builder.TryGetValue("Data Source", out dataSource))
                throw new ArgumentException("The connection string names no Data Source.");
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = dataSource.ToString();
            sqlite.FailIfMissing = true;
            sqliteConnection = new SqliteConnection(sqlite.ConnectionString);
            sqliteConnection.Open();
        }

        public void Close()
        {
            if (sqliteConnection != null) sqliteConnection.Close();
        }
    }

    public class OleDbParameter
    {
        // OLE DB binds by position, so the name is not kept.
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class OleDbCommand
    {
        public OleDbCommand()
        {
            Parameters = new List<OleDbParameter>();
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public List<OleDbParameter> Parameters { get; private set; }

        internal SqliteCommand ToSqlite()
        {
            SqliteCommand command = new SqliteCommand(CommandText, Connection.sqliteConnection);
            foreach (OleDbParameter parameter in Parameters)
            {
                SqliteParameter positional = new SqliteParameter();
                positional.Value = parameter.Value;
                command.Parameters.Add(positional);
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            using (SqliteCommand command = selectCommand.ToSqlite())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
            {
                return adapter.Fill(dataSet);
            }
        }
    }
}
