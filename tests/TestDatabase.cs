/*
 * Gives the tests a database reached through the same SolreraDataAccess configuration section the
 * program reads, so rows the tests insert are the ones the jobs query. Reset replaces the database
 * file with a fresh build of schema.sql, and every write then goes through Execute, which opens
 * its own connection through the configured provider factory and binds values as parameters. Tests
 * run one at a time because they all share this one database.
 */
using SoldeVex.SolreraES.Data.Access;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldeVex.Mobile.Tests
{
    /// <summary>
    /// The database of the tests: built anew from db/schema.sql through the SQL Server stand-in,
    /// as the program's configuration reaches it, with the rows each test puts in.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// Past and Future are yyyyMMdd texts that bound a validity range covering today.
        /// </summary>
        public const string Past = "20000101";
        public const string Future = "99991231";

        private static readonly DataConfigSection Config = (DataConfigSection)ConfigurationManager.GetSection("SolreraDataAccess");

        /// <summary>
        /// Deletes the .sqlite file named after the configured database, so the next connection
        /// starts empty, then replays the schema script. File.Delete does not fail when the file is
        /// absent.
        /// </summary>
        public static void Reset()
        {
            File.Delete(Config.Database + ".sqlite");
            // schema.sql is read from the test run's base directory.
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), new Dictionary<string, object>());
        }

        public static void Insert(string table, object row)
        {
            // Property names of the anonymous object become column names, and their values become
            // parameters.
            Insert(table, row.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(row)));
        }

        public static void Insert(string table, IDictionary<string, object> row)
        {
            // Table and column names are bracket-quoted into the text, while values go through
            // @-named parameters, one per column.
            Execute("INSERT INTO [" + table + "] (" + string.Join(", ", row.Keys.Select(k => "[" + k + "]"))
                + ") VALUES (" + string.Join(", ", row.Keys.Select(k => "@" + k)) + ")", row);
        }

        public static void Execute(string sql, IDictionary<string, object> parameters)
        {
            using (DbConnection connection = DbProviderFactories.GetFactory(Config.Provider).CreateConnection())
            {
                // The connection string is built from the configured server and database names.
                connection.ConnectionString = "Data Source=" + Config.Server + ";Initial Catalog=" + Config.Database;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var parameter in parameters)
                    {
                        var bound = command.CreateParameter();
                        bound.ParameterName = "@" + parameter.Key;
                        // A null value becomes DBNull, so a column can be inserted as NULL.
                        bound.Value = parameter.Value ?? DBNull.Value;
                        command.Parameters.Add(bound);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
