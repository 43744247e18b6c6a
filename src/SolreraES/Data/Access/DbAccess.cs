using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;

namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// Runs SQL on the configured database. The connection comes from DbProviderFactories, with
    /// the provider that the SolreraDataAccess section names.
    /// </summary>
    public class DbAccess
    {
        private readonly string provider;
        private readonly string connectionString;

        public DbAccess(DatabaseType databaseType, string server, string database, string user, string password)
        {
            provider = ((DataConfigSection)ConfigurationManager.GetSection("SolreraDataAccess")).Provider;
            var builder = new DbConnectionStringBuilder();
            builder["Data Source"] = server;
            builder["Initial Catalog"] = database;
            builder["User ID"] = user;
            builder["Password"] = password;
            connectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Runs sql with parameterIn bound and gives the rows of its first result set, each as
        /// column name to value (NULL stays DBNull.Value). On failure the message goes into
        /// errorMessage and the list is empty.
        /// </summary>
        public List<Dictionary<string, object>> ExecuteToDictionary(DbParameter[] parameterIn, ref DbParameter[] parameterOut, string sql, ref string errorMessage)
        {
            var rows = new List<Dictionary<string, object>>();
            try
            {
                using (DbConnection connection = DbProviderFactories.GetFactory(provider).CreateConnection())
                {
                    connection.ConnectionString = connectionString;
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        foreach (DbParameter parameter in parameterIn)
                        {
                            System.Data.Common.DbParameter bound = command.CreateParameter();
                            bound.ParameterName = parameter.Name;
                            bound.Value = parameter.Value ?? DBNull.Value;
                            command.Parameters.Add(bound);
                        }
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++)
                                    row[reader.GetName(i)] = reader.GetValue(i);
                                rows.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                rows.Clear();
            }
            return rows;
        }
    }
}
