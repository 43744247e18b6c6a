/*
 * Rebuilds the sample database and prints what three jobs return. The SolreraDataAccess section
 * gives the database name and the provider. On one connection, schema.sql and then sample-data.sql
 * each run as a single command. That connection is disposed before the jobs are called, so every
 * result comes from the freshly loaded rows.
 */
using SoldeVex.Mobile.Element;
using SoldeVex.SolreraES.Common;
using SoldeVex.SolreraES.Data.Access;
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;

namespace SoldeVex.Mobile.Example
{
    /// <summary>
    /// Builds the database from db/schema.sql and sample-data.sql through the SQL Server stand-in,
    /// calls a few jobs as the mobile API would, and prints what they return.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var config = (DataConfigSection)ConfigurationManager.GetSection("SolreraDataAccess");
            // Removing the file named Database plus .sqlite first makes the schema script run on
            // an empty database; File.Delete does nothing when no such file exists.
            File.Delete(config.Database + ".sqlite");
            using (DbConnection connection = DbProviderFactories.GetFactory(config.Provider).CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + config.Server + ";Initial Catalog=" + config.Database;
                connection.Open();
                // The order matters: the sample rows need the tables that schema.sql creates.
                foreach (string script in new[] { "schema.sql", "sample-data.sql" })
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        // Each script is read from the folder of the executable, not from the
                        // current folder, and is sent whole as the text of one command.
                        command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script));
                        command.ExecuteNonQuery();
                    }
                }
            }

            Console.WriteLine("Profile of ann: " + JSONHelper.objectToJson(GetData.Instance.GetEmployeeData("ann")));
            Console.WriteLine("ESS menu: " + GetData.Instance.GetMobileMenu("EN", "ESS", "ann", "JSON").data);
            // The argument is one entry in the Name[i]Value form that StoreData builds for a
            // token.
            Console.WriteLine("Inbox of tok-ann: " + JSONHelper.objectToJson(LoadDataSet.Instance.PDSWFINBOX0002M("Token[0]tok-ann")));
        }
    }
}
