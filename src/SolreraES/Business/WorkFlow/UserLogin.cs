namespace SoldeVex.SolreraES.Business.WorkFlow
{
    /// <summary>
    /// Who is signed in: the user id and the employee id behind it (blank when unknown).
    /// </summary>
    public class UserLogin
    {
        public string user_id { get; set; }
        public string emp_id { get; set; }
    }
}
