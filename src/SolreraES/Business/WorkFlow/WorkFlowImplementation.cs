/*
 * Maps a signed-in user to the user id and employee id kept in SUSERGENERALDATA, for callers of
 * the IWorkFlow contract.
 */
using SoldeVex.SolreraES.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Business.WorkFlow
{
    public class WorkFlowImplementation : IWorkFlow
    {
        /// <summary>
        /// The user's id and employee id from SUSERGENERALDATA; both blank when there is no such
        /// user.
        /// </summary>
        public UserLogin GetUserLogin(UserData user)
        {
            // Both fields start blank, so a null user and an unknown name both give empty strings
            // rather than nulls.
            var login = new UserLogin { user_id = string.Empty, emp_id = string.Empty };
            if (user == null)
                return login;
            var whereClause = new List<WhereClause>
            {
                new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = user.UserName }
            };
            // Only the first matching row is read; further rows with the same UserName are
            // ignored.
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("SUSERGENERALDATA", whereClause).FirstOrDefault();
            if (row != null)
            {
                login.user_id = row["UserName"].ToString();
                login.emp_id = row["EmployeeID"].ToString();
            }
            return login;
        }
    }
}
