/*
 * Finds the position an employee holds today: the PHRPA0002 rows for the employee are filtered to
 * those whose StartDate to EndDate span contains today, and the Position of the first one is
 * returned, or empty text when there is none.
 */
using SoldeVex.SolreraES.Core.Util;
using SoldeVex.SolreraES.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Business.WorkFlow
{
    public class WorkFlowInbox
    {
        /// <summary>
        /// The employee's Position on today's organizational assignment (PHRPA0002); "" when none.
        /// </summary>
        public string GetPositionOfEmp(string empId)
        {
            // Today is compared as yyyyMMdd text, which sorts in date order only when StartDate
            // and EndDate are stored in the same eight-character form.
            string today = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            var whereClause = new List<WhereClause>
            {
                new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = empId },
                new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LesserThanOrEqual, TargetValue = today },
                new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = today }
            };
            // If several assignments cover today, only the first row the query returns counts.
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("PHRPA0002", whereClause).FirstOrDefault();
            return row == null ? string.Empty : row["Position"].ToString();
        }
    }
}
