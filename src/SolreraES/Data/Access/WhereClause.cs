namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// One condition of a WHERE clause: FieldName, compared by Operator with TargetValue.
    /// </summary>
    public class WhereClause
    {
        public string FieldName { get; set; }
        public WhereClauseOperator Operator { get; set; }
        public string TargetValue { get; set; }
    }
}
