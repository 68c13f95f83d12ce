// Stand-in for System.Data.SqlClient, for the tests only: the types the programs call, over SQLite
// (Microsoft.Data.Sqlite), with the T-SQL forms the programs use ([dbo]. and TOP n) turned into SQLite.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlConnection(string connectionString)
        {
            // The string goes to SQLite unchanged, so it must use SQLite keywords; SQL Server
            // keywords that a real SqlConnection takes are not understood here.
            Inner = new SqliteConnection(connectionString);
        }

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }

        public object Value { get; }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public void AddRange(SqlParameter[] values) => Items.AddRange(values);
    }

    public sealed class SqlCommand : IDisposable
    {
        private static readonly Regex Top = new Regex(@"\bTOP\s*\(?\s*(@\w+|\d+)\s*\)?", RegexOptions.IgnoreCase);
        private readonly string sql;
        internal readonly SqlConnection Connection;

        public SqlCommand(string sql, SqlConnection connection)
        {
            this.sql = sql;
            Connection = connection;
        }

        /// <summary>
        /// Stored but never read in this stub, so no timeout applies; a real SqlCommand gives up
        /// after this many seconds, 30 by default.
        /// </summary>
        public int CommandTimeout { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Build())
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = Build())
            {
                return command.ExecuteScalar();
            }
        }

        internal SqliteCommand Build()
        {
            string text = Regex.Replace(sql, @"\[dbo\]\.", "", RegexOptions.IgnoreCase);
            Match top = Top.Match(text);
            if (top.Success)
            {
                text = Top.Replace(text, "", 1).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            }
            SqliteCommand command = Connection.Inner.CreateCommand();
            command.CommandText = text;
            foreach (SqlParameter parameter in Parameters.Items)
            {
                // A null Value becomes SQL NULL here; real SqlClient treats a null Value as not
                // supplied and needs DBNull.Value for NULL.
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        public void Dispose()
        {
        }
    }

    public sealed class SqlDataAdapter : IDisposable
    {
        private readonly SqlCommand command;

        public SqlDataAdapter(SqlCommand command)
        {
            this.command = command;
        }

        public int Fill(DataSet dataSet)
        {
            DataTable table = new DataTable();
            int rows = Fill(table);
            dataSet.Tables.Add(table);
            return rows;
        }

        /// <summary>
        /// Opens the connection when it is closed and closes it again, as SqlDataAdapter does.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            bool opened = command.Connection.Inner.State != ConnectionState.Open;
            if (opened)
            {
                command.Connection.Open();
            }
            try
            {
                using (SqliteCommand sqlite = command.Build())
                using (SqliteDataReader reader = sqlite.ExecuteReader())
                {
                    int before = dataTable.Rows.Count;
                    dataTable.Load(reader);
                    return dataTable.Rows.Count - before;
                }
            }
            finally
            {
                if (opened)
                {
                    command.Connection.Close();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
