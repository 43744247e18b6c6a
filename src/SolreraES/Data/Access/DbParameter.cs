namespace SoldeVex.SolreraES.Data.Access
{
    /// <summary>
    /// A named value that DbAccess binds to a placeholder of its SQL, such as @p0.
    /// </summary>
    public class DbParameter
    {
        public DbParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }
}
