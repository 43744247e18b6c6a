using SoldeVex.SolreraES.Common;
using SoldeVex.SolreraES.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Business.Development
{
    /// <summary>
    /// Reads the menus of the mobile application (SMENUMOBILE).
    /// </summary>
    public class DevelopmentMenu
    {
        private static DevelopmentMenu instance = null;
        public static DevelopmentMenu Instance
        {
            get
            {
                if (instance == null)
                    instance = new DevelopmentMenu();
                return instance;
            }
        }

        /// <summary>
        /// The active menus of menuType (ESS or MSS) in langId, by Sequence, as JSON text.
        /// </summary>
        public string GetMobileMenu(string langId, string menuType, string userName)
        {
            var whereClause = new List<WhereClause>
            {
                new WhereClause { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" },
                new WhereClause { FieldName = "MenuType", Operator = WhereClauseOperator.Equal, TargetValue = menuType },
                new WhereClause { FieldName = "LangId", Operator = WhereClauseOperator.Equal, TargetValue = langId }
            };
            var menu = DatabaseFactory.Create().GetData("SMENUMOBILE", whereClause).OrderBy(row => row["Sequence"]);
            return JSONHelper.objectToJson(menu.ToList());
        }
    }
}
