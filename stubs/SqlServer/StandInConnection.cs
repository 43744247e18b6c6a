// Stand-in for SQL Server: a connection to the database "Initial Catalog=NAME", which is the SQLite
// file NAME.sqlite in the current folder. User and password are taken and not checked.
using Mono.Data.Sqlite;
using System;
using System.Data;
using System.Data.Common;
using System.IO;

namespace SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        static StandInConnection()
        {
            SqlServerFunctions.Register();
        }

        public override string ConnectionString { get; set; }

        internal SqliteConnection Sqlite { get; private set; }

        public override string Database
        {
            get { return Setting("Initial Catalog"); }
        }

        public override string DataSource
        {
            get { return Setting("Data Source"); }
        }

        public override string ServerVersion
        {
            get { return "SQLite " + SqliteConnection.SQLiteVersion; }
        }

        public override ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        public override void Open()
        {
            Sqlite = new SqliteConnection("Data Source=" + Path.GetFullPath(Database + ".sqlite"));
            Sqlite.Open();
            using (SqliteCommand command = Sqlite.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS StandInProcedure (Name TEXT PRIMARY KEY COLLATE NOCASE, Definition TEXT)";
                command.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            if (Sqlite != null)
                Sqlite.Dispose();
            Sqlite = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            // SqlConnection can switch databases on an open connection; this stub throws instead.
            throw new NotSupportedException("The SQL Server stand-in opens one database a connection.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // SqlConnection supports transactions; here every call to BeginTransaction throws.
            throw new NotSupportedException("The SQL Server stand-in has no transactions.");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private string Setting(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object value;
            return builder.TryGetValue(key, out value) ? value.ToString() : string.Empty;
        }
    }
}
