namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// The kinds of database server the data layer talks to.
    /// </summary>
    public enum DatabaseType
    {
        SQLServer
    }
}
