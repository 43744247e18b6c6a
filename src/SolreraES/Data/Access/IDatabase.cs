/*
 * Declares the data access that DatabaseFactory.Create hands out, where WhereClause lists become
 * parameterized SELECT text.
 */
using System.Collections.Generic;

namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// Reads tables and runs queries on the configured database.
    /// </summary>
    public interface IDatabase
    {
        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClause);
        IEnumerable<TableCatalog> GetTableCatalog(string tableName);
        List<Dictionary<string, object>> GetDataDictionaryByQuery(string query, ref string errorMessage);
        string ConstructSQLQueryWhereClause(List<WhereClause> whereClause, ref DbParameter[] parameters);
    }
}
