using SoldeVex.SolreraES.Data.Access;
using System;
using System.Collections.Generic;

namespace SoldeVex.SolreraES.Data.Element
{
    /// <summary>
    /// Reads the filters that the mobile client sends as text.
    /// </summary>
    public class DictionaryData
    {
        private static DictionaryData instance = null;
        public static DictionaryData Instance
        {
            get
            {
                if (instance == null)
                    instance = new DictionaryData();
                return instance;
            }
        }

        /// <summary>
        /// value holds comma-separated entries Name[i]Value; each becomes the clause Name = Value.
        /// Empty entries, such as the one a removed Token entry leaves, are skipped.
        /// </summary>
        public List<WhereClause> GetWhereClauseByString(string value)
        {
            var whereClause = new List<WhereClause>();
            foreach (string entry in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                whereClause.Add(new WhereClause
                {
                    FieldName = entry.Substring(0, entry.IndexOf('[')),
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = entry.Substring(entry.IndexOf(']') + 1)
                });
            }
            return whereClause;
        }
    }
}
