using SoldeVex.SolreraES.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.SolreraES.Data.Element
{
    /// <summary>
    /// Reads the file catalog (SFILECATALOG), where stored files keep their bytes in FileData.
    /// </summary>
    public class GetData
    {
        private readonly IDatabase db = DatabaseFactory.Create();

        /// <summary>
        /// The catalog rows of the file with that name, with their bytes; null when the catalog
        /// holds no file of that name.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetDataFile(string fileName)
        {
            var whereClause = new List<WhereClause>
            {
                new WhereClause { FieldName = "FileName", Operator = WhereClauseOperator.Equal, TargetValue = fileName }
            };
            List<Dictionary<string, object>> rows = db.GetData("SFILECATALOG", whereClause).ToList();
            return rows.Count > 0 ? rows : null;
        }

        /// <summary>
        /// The highest Id of the catalog: into maxid when every Id is a number, else into
        /// maxid_alphabet. Both stay as they are when the catalog is empty.
        /// </summary>
        public void GetMaxIdFileCatalog(ref int maxid, ref string maxid_alphabet)
        {
            string errorMessage = string.Empty;
            List<string> ids = db.GetDataDictionaryByQuery("SELECT [Id] FROM [SFILECATALOG]", ref errorMessage)
                .Select(row => row["Id"].ToString()).ToList();
            if (ids.Count == 0)
                return;
            int number;
            if (ids.All(id => int.TryParse(id, out number)))
                maxid = ids.Max(id => int.Parse(id));
            else
                maxid_alphabet = ids.OrderByDescending(id => id, StringComparer.Ordinal).First();
        }
    }
}
