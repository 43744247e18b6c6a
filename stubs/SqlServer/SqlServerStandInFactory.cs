// Stand-in for SQL Server: the ADO.NET provider factory, registered in DbProviderFactories under
// the invariant name "SqlServerStandIn". It runs the program's T-SQL on SQLite.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }
    }
}
