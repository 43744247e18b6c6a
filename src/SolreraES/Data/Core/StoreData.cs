using SoldeVex.Mobile.Element;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Data.Core
{
    /// <summary>
    /// Runs a store: a list of LoadDataSet named by a catalogued table's StoreTable.
    /// </summary>
    public class StoreData
    {
        private static StoreData instance = null;
        public static StoreData Instance
        {
            get
            {
                if (instance == null)
                    instance = new StoreData();
                return instance;
            }
        }

        /// <summary>
        /// Calls the LoadDataSet method named storeTable with parameters[0] as its _params, the
        /// token added as a Token entry when they hold none, and gives its rows with every value
        /// as text (NULL as "").
        /// </summary>
        public IEnumerable<Dictionary<string, string>> LoadDataSource(string storeTable, object[] parameters, string token, ref string query)
        {
            string storeParams = Convert.ToString(parameters[0]);
            if (!storeParams.Contains("Token"))
                storeParams = "Token[0]" + token + "," + storeParams;
            var rows = (IEnumerable<Dictionary<string, object>>)typeof(LoadDataSet).GetMethod(storeTable)
                .Invoke(LoadDataSet.Instance, new object[] { storeParams });
            return rows.Select(row => row.ToDictionary(item => item.Key, item => Convert.ToString(item.Value))).ToList();
        }
    }
}
