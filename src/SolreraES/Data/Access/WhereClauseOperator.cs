namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// How a WhereClause compares its field with its value.
    /// </summary>
    public enum WhereClauseOperator
    {
        Equal,
        LesserThanOrEqual,
        GreaterThanOrEqual
    }
}
