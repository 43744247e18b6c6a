using System.Configuration;

namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// The SolreraDataAccess section of the configuration file: which database to reach, and the
    /// ADO.NET provider (its invariant name in DbProviderFactories) that reaches it.
    /// </summary>
    public class DataConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("DatabaseType", DefaultValue = DatabaseType.SQLServer)]
        public DatabaseType DatabaseType
        {
            get { return (DatabaseType)this["DatabaseType"]; }
        }

        [ConfigurationProperty("Server")]
        public string Server
        {
            get { return (string)this["Server"]; }
        }

        [ConfigurationProperty("Database")]
        public string Database
        {
            get { return (string)this["Database"]; }
        }

        [ConfigurationProperty("User")]
        public string User
        {
            get { return (string)this["User"]; }
        }

        [ConfigurationProperty("Password")]
        public string Password
        {
            get { return (string)this["Password"]; }
        }

        [ConfigurationProperty("Provider", DefaultValue = "System.Data.SqlClient")]
        public string Provider
        {
            get { return (string)this["Provider"]; }
        }
    }
}
