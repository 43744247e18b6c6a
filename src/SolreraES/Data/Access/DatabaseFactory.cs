using System.Configuration;

namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// Gives the IDatabase of the database that the SolreraDataAccess section names.
    /// </summary>
    public static class DatabaseFactory
    {
        public static IDatabase Create()
        {
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            return new SqlServerDatabase(new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password));
        }
    }
}
