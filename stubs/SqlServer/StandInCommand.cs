// Stand-in for SQL Server: a command runs its T-SQL text, split into batches at GO lines, on the
// connection's SQLite database; the reader gives each result set of the batches in order.
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        private readonly SqliteCommand parameterHolder = new SqliteCommand();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameterHolder.Parameters; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        public override int ExecuteNonQuery()
        {
            Run();
            // Always returns -1 here, whereas SqlCommand returns the number of rows affected by
            // INSERT, UPDATE and DELETE.
            return -1;
        }

        public override object ExecuteScalar()
        {
            DataTable first = Run().FirstOrDefault();
            return first == null || first.Rows.Count == 0 ? null : first.Rows[0][0];
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            List<DataTable> results = Run();
            if (results.Count == 0)
                results.Add(new DataTable());
            return new DataTableReader(results.ToArray());
        }

        private List<DataTable> Run()
        {
            var results = new List<DataTable>();
            var parameters = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            foreach (SqliteParameter parameter in parameterHolder.Parameters)
                parameters["@" + parameter.ParameterName.TrimStart('@')] = new Variable(null, parameter.Value);
            SqliteConnection sqlite = ((StandInConnection)Connection).Sqlite;
            // GO lines split the text into batches here; SqlClient passes GO on to the server,
            // which rejects it as a syntax error.
            foreach (string batch in Regex.Split(CommandText, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                TSqlBatch.Run(sqlite, batch, new Dictionary<string, Variable>(parameters, StringComparer.OrdinalIgnoreCase), results);
            return results;
        }
    }
}
