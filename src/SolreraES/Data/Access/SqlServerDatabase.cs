using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// The IDatabase of a SQL Server database: it builds T-SQL with bracketed names and @p0, @p1,
    /// ... placeholders, and runs it through DbAccess.
    /// </summary>
    public class SqlServerDatabase : IDatabase
    {
        private readonly DbAccess dbAccess;

        public SqlServerDatabase(DbAccess dbAccess)
        {
            this.dbAccess = dbAccess;
        }

        /// <summary>
        /// The rows of tableName that meet every clause.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClause)
        {
            DbParameter[] parameters = new DbParameter[0];
            string sql = "SELECT * FROM " + QuoteName(tableName) + ConstructSQLQueryWhereClause(whereClause, ref parameters);
            string errorMessage = string.Empty;
            return dbAccess.ExecuteToDictionary(parameters, ref parameters, sql, ref errorMessage);
        }

        /// <summary>
        /// The entries of the table catalog (STABLECATALOG) for tableName.
        /// </summary>
        public IEnumerable<TableCatalog> GetTableCatalog(string tableName)
        {
            var whereClause = new List<WhereClause>
            {
                new WhereClause { FieldName = "TableName", Operator = WhereClauseOperator.Equal, TargetValue = tableName }
            };
            return GetData("STABLECATALOG", whereClause).Select(row => new TableCatalog
            {
                TableType = row["TableType"].ToString(),
                StoreTable = row["StoreTable"].ToString()
            }).ToList();
        }

        public List<Dictionary<string, object>> GetDataDictionaryByQuery(string query, ref string errorMessage)
        {
            DbParameter[] parameters = new DbParameter[0];
            return dbAccess.ExecuteToDictionary(parameters, ref parameters, query, ref errorMessage);
        }

        /// <summary>
        /// " WHERE [Field] = @p0 AND ..." for the clauses, with their values in parameters; empty
        /// text and no parameters when there are no clauses.
        /// </summary>
        public string ConstructSQLQueryWhereClause(List<WhereClause> whereClause, ref DbParameter[] parameters)
        {
            var conditions = new List<string>();
            var values = new List<DbParameter>();
            foreach (WhereClause clause in whereClause)
            {
                string name = "@p" + values.Count;
                conditions.Add(QuoteName(clause.FieldName) + " " + OperatorText(clause.Operator) + " " + name);
                values.Add(new DbParameter(name, clause.TargetValue));
            }
            parameters = values.ToArray();
            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
        }

        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string OperatorText(WhereClauseOperator whereOperator)
        {
            switch (whereOperator)
            {
                case WhereClauseOperator.LesserThanOrEqual:
                    return "<=";
                case WhereClauseOperator.GreaterThanOrEqual:
                    return ">=";
                default:
                    return "=";
            }
        }
    }
}
