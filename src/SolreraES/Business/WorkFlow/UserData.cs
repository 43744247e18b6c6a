using SoldeVex.SolreraES.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Business.WorkFlow
{
    /// <summary>
    /// A signed-in user of the mobile application.
    /// </summary>
    public class UserData
    {
        public string UserName { get; set; }

        /// <summary>
        /// The user whose login token that is (SUSERTOKEN); null for an unknown token.
        /// </summary>
        public static UserData GetByToken(string token)
        {
            var whereClause = new List<WhereClause>
            {
                new WhereClause { FieldName = "Token", Operator = WhereClauseOperator.Equal, TargetValue = token }
            };
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("SUSERTOKEN", whereClause).FirstOrDefault();
            return row == null ? null : new UserData { UserName = row["UserName"].ToString() };
        }
    }
}
