namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// A table's entry in the table catalog: its type ("01" for a plain table) and, for a store,
    /// the name of the list that serves it.
    /// </summary>
    public class TableCatalog
    {
        public string TableType { get; set; }
        public string StoreTable { get; set; }
    }
}
