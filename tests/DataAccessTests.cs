/*
 * Checks three parts of the data access layer. It parses a comma-separated filter string into
 * equality where-clauses and turns where-clauses into parameterised SQL WHERE text. It also
 * expects a query that fails to come back as an empty row list plus an error message.
 */
using SoldeVex.SolreraES.Data.Access;
using SoldeVex.SolreraES.Data.Element;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SoldeVex.Mobile.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void DictionaryDataReadsEntriesAndSkipsTheOneARemovedTokenLeaves()
        {
            // LoadDataSet strips "Token[0]abc" from the params and leaves its comma behind.
            List<WhereClause> clauses = DictionaryData.Instance.GetWhereClauseByString(",BizProcID[1]LEAVE,Subject[2]Trip [May]");

            // Each entry has the form Field[index]Value. The bracketed index is dropped, the empty
            // entry before the leading comma yields no clause, and brackets later in a value, as
            // in the subject, stay part of that value.
            Assert.Equal(new[] { "BizProcID=LEAVE", "Subject=Trip [May]" },
                clauses.Select(c => c.FieldName + "=" + c.TargetValue));
            // Every clause parsed from this string gets the Equal operator.
            Assert.All(clauses, c => Assert.Equal(WhereClauseOperator.Equal, c.Operator));
        }

        [Fact]
        public void WhereTextNamesEachFieldWithItsOperatorAndAParameter()
        {
            IDatabase db = DatabaseFactory.Create();
            // Starts empty; the method takes it by ref and replaces it with one parameter per
            // clause, so the checks below read the result from this variable.
            DbParameter[] parameters = new DbParameter[0];

            string where = db.ConstructSQLQueryWhereClause(new List<WhereClause>
            {
                new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = "E1" },
                new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LesserThanOrEqual, TargetValue = "20260101" },
                new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = "20261231" }
            }, ref parameters);

            // Field names are bracketed, clauses are joined with AND, and placeholders are
            // numbered @p0, @p1, @p2 in clause order, matching the names and values checked next.
            Assert.Equal(" WHERE [EmployeeID] = @p0 AND [StartDate] <= @p1 AND [EndDate] >= @p2", where);
            Assert.Equal(new object[] { "E1", "20260101", "20261231" }, parameters.Select(p => p.Value));
            Assert.Equal(new[] { "@p0", "@p1", "@p2" }, parameters.Select(p => p.Name));
        }

        [Fact]
        public void NoClausesGiveNoWhereText()
        {
            DbParameter[] parameters = new DbParameter[0];

            // An empty clause list gives an empty string rather than a bare WHERE, and leaves the
            // parameter array empty.
            Assert.Equal("", DatabaseFactory.Create().ConstructSQLQueryWhereClause(new List<WhereClause>(), ref parameters));
            Assert.Empty(parameters);
        }

        [Fact]
        public void AFailingQueryGivesNoRowsAndItsMessage()
        {
            // Rebuilds the schema from scratch, so the queried table is absent and the query
            // fails.
            TestDatabase.Reset();
            string message = "";

            // The message is passed by ref and receives the error text, which names the missing
            // table.
            List<Dictionary<string, object>> rows = DatabaseFactory.Create().GetDataDictionaryByQuery("SELECT Name FROM NOTATABLE", ref message);

            Assert.Empty(rows);
            Assert.Contains("NOTATABLE", message);
        }
    }
}
